/*
 * Adjusts a traverse of total station setups that runs between known control. Each setup's
 * observations are reduced to one backsight and one foresight toward its neighbours. Positions and
 * azimuths are then carried leg by leg from the first station to the foresight point to get the
 * raw misclosures. The angular misclosure is distributed, and the recomputed mid misclosures are
 * spread over the unknown stations. The public path first builds a reducer from project data, and
 * the constructor hides points derived from this traverse itself. Process must run before results
 * are read, and helpers report failures through one shared failureCode field.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Geodetic.Math;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Units;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Computations related to traverse adjustments
    /// </summary>
    public class TraverseAdjustmentCalculator
    {
        /// <summary>
        /// The reducer supplies raw data lookup, coordinate entries, setup results, bearing means,
        /// unit formatting and the grid and elevation reductions that every position computation
        /// goes through; both it and traverse stay null when the constructor stops early because
        /// stations are disabled.
        /// </summary>
        private readonly BacksightReducer reducer;
        private readonly TraverseBase traverse;
        /// <summary>
        /// Set by ComputeHorizontalMisclosure when a slot reached along the traverse already had a
        /// known azimuth, either at a known position or at a setup; only then do
        /// ComputeAngleMisclosure and DistributeAngularMisclosure do any work, otherwise the
        /// angular misclosure stays NaN.
        /// </summary>
        private bool hasAngularCheck;
        /// <summary>
        /// Built by InitializeStations with Stations.Count + 2 slots: slot 0 is the backsight point
        /// with no setup, slots 1 to count are the traverse setups in order, and the last slot is
        /// the foresight point, which only gets a setup when the first and last stations observe
        /// each other.
        /// </summary>
        private StationAdjustment[] stations;
        /// <summary>
        /// Both stay NaN until InitializeStations orients the first and last stations through
        /// ComputeOrientation, and they also stay NaN when that orientation is taken from a station
        /// setup result rather than from a backsight.
        /// </summary>
        private double backsightAzimuthUsed = double.NaN;
        private double foresightAzimuthUsed = double.NaN;
        /// <summary>
        /// The raw values come from the first misclosure pass (or the last rotation pass) before
        /// any angular correction; they are estimated minus known values at the first known slot
        /// reached along the traverse.
        /// </summary>
        private double rawEastingMisclosure;
        private double rawNorthingMisclosure;
        private double rawElevationMisclosure;
        private double rawAngleMisclosure;
        private double rawHorizontalDistance;
        /// <summary>
        /// The mid values are recomputed after the angular misclosure has been distributed, and
        /// they are the amounts the positional and elevation adjustments spread over the stations.
        /// </summary>
        private double midEastingMisclosure;
        private double midNorthingMisclosure;
        private double midElevationMisclosure;
        private double midAngleMisclosure;
        /// <summary>
        /// Process copies the mid values here; AdjustHorizontalPositions and AdjustElevations set
        /// their parts to zero only when they run through a distribution, so a skipped or failed
        /// adjustment leaves the mid value in place.
        /// </summary>
        private double finalEastingMisclosure;
        private double finalNorthingMisclosure;
        private double finalElevationMisclosure;
        /// <summary>
        /// Both start Invalid, are reset to Computed by InitializeStations and are then only ever
        /// raised to a larger CoordQuality value by the quality helpers.
        /// </summary>
        private CoordQuality horizontalQuality = CoordQuality.Invalid;
        private CoordQuality elevationQuality = CoordQuality.Invalid;
        /// <summary>
        /// Read by ReduceObservations when a later candidate ranks equal to the current best on
        /// every criterion: true replaces the selection with that candidate, false adds it so all
        /// tied observations are averaged together.
        /// </summary>
        public bool UseSingleMTA = true;
        /// <summary>
        /// When true, proportional angular distribution weights the last station by its backsight
        /// leg alone, mirroring the first station, which is weighted by its foresight leg alone.
        /// </summary>
        public bool UseSymmetricalWeighting = true;
        /// <summary>
        /// When true, ComputePosition weights forward and reciprocal lengths by their MinimumRounds
        /// instead of taking their plain mean.
        /// </summary>
        public bool UseWeightedAverage;
        /// <summary>
        /// Both result dictionaries are null until Process gets past the position adjustments; they
        /// are built again on each run that gets that far.
        /// </summary>
        private Dictionary<Point, Tuple<RDTotalStation, ICoordinate>> adjustedPointPositions;
        private Dictionary<Point, ICoordinate> fixedPointPositions;
        /// <summary>
        /// Chooses which azimuth slot ComputePosition writes: false during the raw passes so
        /// RawAzimuth is filled, true for the pass after angular distribution so AdjustedAzimuth is
        /// filled.
        /// </summary>
        private bool isAdjusted;
        /// <summary>
        /// Shared by all helpers, each of which writes its own code when it fails; Process returns
        /// false at once while this is not None, so a code left by an earlier run, including one
        /// set by the adjustment steps of a run that returned true, makes later calls return false
        /// immediately.
        /// </summary>
        private TraverseAdjustmentFailureCodes failureCode;
        /// <summary>
        /// Serials of end and sight points whose coordinate entries were derived from this
        /// traverse's own stations; GetPointEntry returns null for them so they are treated as
        /// unknown.
        /// </summary>
        private List<uint> excludedPoints;
        /// <summary>
        /// Set when CanOrientByRotation holds; from then on every misclosure pass derives the first
        /// station's azimuth from the trial azimuth held in slot 0 instead of from a fixed
        /// orientation.
        /// </summary>
        private bool orientByRotation;
        /// <summary>
        /// Unit horizontal direction from the start to the end of the traverse, set only when
        /// Process reaches its end with both positions available, and read by RotateMisclosure.
        /// </summary>
        private Vector3D closingDirection = Vector3D.Invalid;

        /// <exclude/>
        internal TraverseAdjustmentCalculator(BacksightReducer reducer, TraverseBase theTraverse)
            : this(reducer, theTraverse, false)
        {
        }

        /// <summary>
        /// Creates a new traverse adjustment calculator based on the given project and traverse.
        /// Data on this is not saved to the project.
        /// </summary>
        /// <param name="project">The project that the traverse is in</param>
        /// <param name="traverse">The traverse to use in calculations</param>
        public TraverseAdjustmentCalculator(Brimeto.Vce.Core.Components.Project project, TraverseBase traverse)
            : this(CreateReducer(project, traverse), traverse, true)
        {
        }

        /// <summary>
        /// Shared constructor. When resetPointInfo is true (the public path, whose reducer was just
        /// built from the project) only the sight points are tested for exclusion; otherwise the
        /// end stations are also tested against the intermediate stations. Nothing is adjusted
        /// here; Process does that work.
        /// </summary>
        private TraverseAdjustmentCalculator(BacksightReducer reducer, TraverseBase theTraverse, bool resetPointInfo)
        {
            // A null traverse throws even on the public path, because CreateReducer returns null
            // for it without throwing.
            if (theTraverse == null)
            {
                throw new System.ArgumentException(Strings.IDS_TraverseBaseIsMargin);
            }
            // Returning here leaves reducer, traverse and excludedPoints null; Process returns
            // false at its first check, so it never reaches code that needs them.
            if (!theTraverse.StationsEnabled)
            {
                failureCode = TraverseAdjustmentFailureCodes.StationsDisabled;
                return;
            }
            if (reducer == null)
            {
                throw new System.ArgumentException(Strings.IDS_CompEngineIsNULL);
            }
            this.reducer = reducer;
            traverse = theTraverse;
            adjustedPointPositions = null;
            fixedPointPositions = null;
            // Each station is mapped to the serial of the point it occupies, with 0 when no point
            // is found, so the list keeps one entry per station and its indices match Stations.
            IRawDataAccess rawDataAccess = reducer.RawDataCache.IRawDataAccess;
            var stationPoints = new List<uint>();
            foreach (RDStationBase station in theTraverse.Stations)
            {
                Point point = rawDataAccess.FindPoint((IPointIDProvider)station);
                stationPoints.Add(point == null ? 0 : point.SerialNumber);
            }
            var endPoints = new List<uint>();
            var intermediatePoints = new List<uint>();
            // The first and last stations are end points and every other station is intermediate;
            // with exactly two stations the intermediate list is empty.
            for (int i = 0; i < stationPoints.Count; i++)
            {
                if (i == 0 || i == stationPoints.Count - 1)
                {
                    endPoints.Add(stationPoints[i]);
                }
                else
                {
                    intermediatePoints.Add(stationPoints[i]);
                }
            }
            var sightPoints = new List<uint>();
            // A backsight point that is also the last station is left out when the first station
            // observes the last station, because it then coincides with a station of this
            // traverse; the foresight check below does the same with the ends swapped.
            if (theTraverse.BackSightPoint != null)
            {
                if (stationPoints[stationPoints.Count - 1] != theTraverse.BackSightPoint.SerialNumber || !traverse.FirstStationObservesLastStation)
                {
                    sightPoints.Add(theTraverse.BackSightPoint.SerialNumber);
                }
            }
            if (theTraverse.ForeSightPoint != null)
            {
                if (stationPoints[0] != theTraverse.ForeSightPoint.SerialNumber || !traverse.LastStationObservesFirstStation)
                {
                    sightPoints.Add(theTraverse.ForeSightPoint.SerialNumber);
                }
            }
            excludedPoints = new List<uint>();
            // Derivation events are grouped by computed point serial so each candidate point's
            // events can be scanned directly.
            Dictionary<uint, List<PointDerivationEvent>> derivations = GetPointSerialToPDECollectionDictionary(reducer.Events);
            // End points are tested only against the intermediate stations, while the sight points
            // below are tested against every station, ends included.
            if (!resetPointInfo)
            {
                foreach (uint endPoint in endPoints)
                {
                    if (WasPointComputed(derivations, endPoint, intermediatePoints))
                    {
                        excludedPoints.Add(endPoint);
                    }
                }
            }
            foreach (uint sightPoint in sightPoints)
            {
                if (WasPointComputed(derivations, sightPoint, stationPoints))
                {
                    excludedPoints.Add(sightPoint);
                }
            }
        }

        /// <summary>
        /// A dictionary in which the key is a point, and the value is a tuple consisting
        /// of the station set up on that point and its adjusted position
        /// </summary>
        public Dictionary<Point, Tuple<RDTotalStation, ICoordinate>> AdjustedPointPositions => adjustedPointPositions;

        /// <summary>
        /// A dictionary in which the key is a point, and the value is the computed horizontal and/or vertical position
        /// within the traverse.
        /// </summary>
        public Dictionary<Point, ICoordinate> FixedPointPositions => fixedPointPositions;

        /// <summary>
        /// The traverse that was used to create this calculator
        /// </summary>
        public TraverseBase Traverse => traverse;

        /// <summary>
        /// The azimuth that was determined in this calculator to be used for back observations.
        /// This may or may not the be the same as <see cref="TraverseBase.BackSightAzimuth"/>, depending on the order of the orientation calculations
        /// </summary>
        public double BacksightAzimuthUsed => backsightAzimuthUsed;

        /// <summary>
        /// The azimuth that was determined in this calculator to be used for forward observations.
        /// This may or may not the be the same as <see cref="TraverseBase.ForeSightAzimuth"/>, depending on the order of the orientation calculations
        /// </summary>
        public double ForesightAzimuthUsed => foresightAzimuthUsed;

        /// <summary>
        /// The raw angular misclosure of the traverse. Positive is clockwise
        /// </summary>
        public double RawAngleMisclosure => rawAngleMisclosure;

        /// <summary>
        /// The corrected adjusted angular misclosure of the traverse.  Positive is clockwise
        /// </summary>
        public double MidAngleMisclosure => midAngleMisclosure;

        /// <summary>
        /// The final angular misclosure of the traverse.  Positive is clockwise
        /// </summary>
        public double FinalAngleMisclosure => midAngleMisclosure;

        /// <summary>
        /// The raw angular misclosure of the traverse, formatted with appropriate label (clockwise, or counterclockwise)
        /// </summary>
        public string RawAngularMisclosureFormatted => GetAngularFormatted(rawAngleMisclosure);

        /// <summary>
        /// The mid angular misclosure of the traverse, formatted with appropriate label (clockwise, or counterclockwise)
        /// </summary>
        public string MidAngularMisclosureFormatted => GetAngularFormatted(midAngleMisclosure);

        /// <summary>
        /// Negative values are formatted by their magnitude inside the counter-clockwise format
        /// string; zero and positive values are formatted plainly. For example -0.0005 is formatted
        /// as 0.0005 and then wrapped by that string.
        /// </summary>
        private string GetAngularFormatted(double value)
        {
            if (value < 0)
            {
                return string.Format(Strings.IDS_CounterClockwiseFmt, reducer.Units.Angular.Format(-value));
            }
            return reducer.Units.Angular.Format(value);
        }

        /// <summary>
        /// The raw horizontal misclosure of the traverse
        /// </summary>
        public double RawHorizontalMisclosure => System.Math.Sqrt(rawEastingMisclosure * rawEastingMisclosure + rawNorthingMisclosure * rawNorthingMisclosure);

        /// <summary>
        /// The raw easting misclosure of the traverse
        /// </summary>
        public double RawEastingMisclosure => rawEastingMisclosure;

        /// <summary>
        /// The raw northing misclosure of the traverse
        /// </summary>
        public double RawNorthingMisclosure => rawNorthingMisclosure;

        /// <summary>
        /// The raw elevation misclosure of the traverse
        /// </summary>
        public double RawElevationMisclosure => rawElevationMisclosure;

        /// <summary>
        /// The mid horizontal misclosure of the traverse
        /// </summary>
        public double MidHorizontalMisclosure => System.Math.Sqrt(midEastingMisclosure * midEastingMisclosure + midNorthingMisclosure * midNorthingMisclosure);

        /// <summary>
        /// The mid easting misclosure of the traverse
        /// </summary>
        public double MidEastingMisclosure => midEastingMisclosure;

        /// <summary>
        /// The mid northing misclosure of the traverse
        /// </summary>
        public double MidNorthingMisclosure => midNorthingMisclosure;

        /// <summary>
        /// The mid horizontal precision of the traverse
        /// </summary>
        public double MidHorizontalPrecision => RawHorizontalDistance / MidHorizontalMisclosure;

        /// <summary>
        /// The mid elevation precision of the traverse
        /// </summary>
        public double MidElevationPrecision => System.Math.Abs(RawHorizontalDistance / MidElevationMisclosure);

        /// <summary>
        /// The mid elevation misclosure of the traverse
        /// </summary>
        public double MidElevationMisclosure => midElevationMisclosure;

        /// <summary>
        /// The final horizontal misclosure of the traversed
        /// </summary>
        public double FinalHorizontalMisclosure => System.Math.Sqrt(finalEastingMisclosure * finalEastingMisclosure + finalNorthingMisclosure * finalNorthingMisclosure);


        /// <summary>
        /// The final easting misclosure of the traverse
        /// </summary>
        public double FinalEastingMisclosure => finalEastingMisclosure;

        /// <summary>
        /// The final norhting misclosure of the traverse
        /// </summary>
        public double FinalNorthingMisclosure => finalNorthingMisclosure;

        /// <summary>
        /// The final elevation misclosure of the traverse
        /// </summary>
        public double FinalElevationMisclosure => finalElevationMisclosure;

        /// <summary>
        /// The raw horizontal distance of the traverse
        /// </summary>
        public double RawHorizontalDistance => rawHorizontalDistance;

        /// <summary>
        /// The raw horizontal precision of the traverse
        /// </summary>
        public double RawHorizontalPrecision => RawHorizontalDistance / RawHorizontalMisclosure;

        /// <summary>
        /// The raw elevation precision of the traverse
        /// </summary>
        public double RawElevationPrecision => RawHorizontalDistance / RawElevationMisclosure;

        /// <summary>
        /// The horizontal quality of the processing of the traverse
        /// </summary>
        public CoordQuality HorizontalQuality => horizontalQuality;

        /// <summary>
        /// The vertical quality of the processing of the traverse
        /// </summary>
        public CoordQuality ElevationQuality => elevationQuality;

        /// <summary>
        /// If the traverse indicates that it has failed (i.e., <see cref="Process"/> returns <c>false</c>), this
        /// indicates what the cause of the failure was.
        /// </summary>
        public TraverseAdjustmentFailureCodes FailureCode => failureCode;

        /// <summary>
        /// Returns true when the point's first resultant single-station derivation from one of the
        /// listed points marks it as computed from the traverse. A derivation from any listed point
        /// other than the first counts at once. One from the first listed point counts only if the
        /// observation behind it, looked up through the concordance, was made by the traverse's
        /// first station, or if that observation cannot be resolved. Only that first matching event
        /// decides the answer, and points with no events return false.
        /// </summary>
        private bool WasPointComputed(Dictionary<uint, List<PointDerivationEvent>> pdeDictionary,
            uint point, List<uint> computedPointSerialNumbers)
        {
            if (!pdeDictionary.ContainsKey(point))
            {
                return false;
            }
            var dic = pdeDictionary[point];
            foreach (PointDerivationEvent pde in dic)
            {
                var pdeStation = pde as PointDerivedFromSingleStation;
                // Only resultant events of the single-station kind are considered; other
                // derivations never mark a point as computed.
                if (!pde.IsResultant || pdeStation == null)
                {
                    continue;
                }
                if (!computedPointSerialNumbers.Contains(pdeStation.ComputedFrom))
                {
                    continue;
                }
                // A derivation from the first listed point is checked further against the
                // traverse's first station setup; one from any other listed point is accepted
                // without that check.
                if (computedPointSerialNumbers[0] != pdeStation.ComputedFrom)
                {
                    return true;
                }
                // An observation that is not a reduced total station observation, or whose
                // concordance entry is not a generic observation, cannot be tied to a setup and is
                // treated as computed.
                RawObservation obsData = pdeStation.ObsData as ReducedTSObservation;
                if (obsData == null)
                {
                    return true;
                }
                var rdGenericObs = reducer.ActiveProject.Concordance.Lookup(obsData.ObsSerial) as RDGenericObs;
                if (rdGenericObs == null)
                {
                    return true;
                }
                // Compares station serials, not point serials, so a different setup on the same
                // point as the first station gives false.
                return ((RDStationBase)traverse.Stations[0]).SerialNumber == rdGenericObs.Station.SerialNumber;
            }
            return false;
        }

        /// <summary>
        /// Builds a reducer from the project for a calculation whose results are not stored. It
        /// filters raw data to enabled items and observations, and it builds a transformer from the
        /// project's coordinate system and settings. It seeds primary coordinate entries for the
        /// traverse's end stations and sight points, registers setup results for the first and last
        /// setups and copies every computation event. Returns null when the traverse is null or its
        /// stations are disabled, and the constructor then deals with that case.
        /// </summary>
        private static BacksightReducer CreateReducer(Brimeto.Vce.Core.Components.Project project, TraverseBase theTraverse)
        {
            if (theTraverse == null || !theTraverse.StationsEnabled)
            {
                return null;
            }
            var rawDataFilters = new IRawDataFilter[]
            {
                new EnabledFilter(),
                new ObservationFilter()
            };

            var traverses = TraverseContainer.ProvideTraverseContainer(project);
            var concordance = project.Concordance;
            var rawDataContainer = RawDataContainer.ProvideRawDataContainer(project);
            var rawDataAccess = rawDataContainer.RawDataAccess;
            var compEngine = new CompEngine(project);
            var csdContainer = CSDContainer.ProvideCSDContainer(project);
            var transformer = new Transformer(csdContainer.CSD,
                CompSettings.ProvideSettingsObject(project), ComputationDefaultSettings.ProvideObject(project), csdContainer.DatumTransGlobal2GPS, csdContainer.TerrestrialAzimuthRotation, csdContainer.ApplySeaLevelReduction);
            CompResultBlockBase.ProcessData processData = CompResultBlockBase.CreateData();
            var reducer = new BacksightReducer(transformer, compEngine,
                new FilteredRawDataAccess(rawDataAccess, (System.Collections.ICollection)rawDataFilters),
                CompEngine.CollectInputCoordinates(project, rawDataContainer), traverses, processData, project.Units);
            // The traverse's own serial, or that of the stored traverse a virtual one was copied
            // from, is found so its own results are ignored when collecting points adjusted by
            // other traverses.
            uint serial = 0;
            if (theTraverse is VirtualTraverse virtualTraverse && virtualTraverse.CopiedFrom != null)
            {
                serial = virtualTraverse.CopiedFrom.SerialNumber;
            }
            else if (theTraverse is Traverse storedTraverse)
            {
                serial = storedTraverse.SerialNumber;
            }
            var computedStations = new List<uint>();
            // Only completed traverses with results count. Office-computed results list their
            // adjusted points directly; otherwise each intermediate station is resolved through
            // the concordance to its point. The list keeps each serial once.
            foreach (Traverse otherTraverse in traverses)
            {
                if (otherTraverse.SerialNumber == serial || otherTraverse.Result == null || ((TraverseBase)otherTraverse).Status != OccupationState.Completed)
                {
                    continue;
                }
                if (otherTraverse.Result.IsOfficeComputed)
                {
                    foreach (uint adjustedPoint in otherTraverse.Result.AdjustedPoints)
                    {
                        if (!computedStations.Contains(adjustedPoint))
                        {
                            computedStations.Add(adjustedPoint);
                        }
                    }
                }
                else
                {
                    foreach (uint intStation in ((TraverseBase)otherTraverse).IntermediateStations)
                    {
                        var otherStation = (RDStationBase)concordance.Lookup(intStation);
                        Point otherStationPoint = rawDataAccess.FindPoint((IPointIDProvider)otherStation);
                        if (otherStationPoint != null && !computedStations.Contains(otherStationPoint.SerialNumber))
                        {
                            computedStations.Add(otherStationPoint.SerialNumber);
                        }
                    }
                }
            }
            // An end station is seeded only when another traverse adjusted its point or the point
            // carries no TravAdjusted coordinate; any other end point gets no primary entry from
            // this step.
            var endStationPoints = new List<Point>();
            Point firstPoint = reducer.RawDataCache.FindPoint(theTraverse.FirstStation);
            if (firstPoint != null)
            {
                if (computedStations.Contains(firstPoint.SerialNumber) || !firstPoint.Coordinates.OfType<TravAdjusted>().Any())
                {
                    endStationPoints.Add(firstPoint);
                }
            }
            Point lastPoint = reducer.RawDataCache.FindPoint(theTraverse.LastStation);
            if (lastPoint != null)
            {
                if (computedStations.Contains(lastPoint.SerialNumber) || !lastPoint.Coordinates.OfType<TravAdjusted>().Any())
                {
                    endStationPoints.Add(lastPoint);
                }
            }
            // Intermediate station points are gathered so derivations computed from them can be
            // ignored when the end stations are seeded.
            var intermediateStationPoints = new List<uint>();
            foreach (uint intStation in theTraverse.IntermediateStations)
            {
                var intermediateStation = (RDStationBase)concordance.Lookup(intStation);
                Point intermediatePoint = rawDataAccess.FindPoint((IPointIDProvider)intermediateStation);
                if (intermediatePoint != null)
                {
                    intermediateStationPoints.Add(intermediatePoint.SerialNumber);
                }
            }
            IList<ICompengineEvent> events = CompResultBlock.ProvideCompResultBlock(project).Events;
            Dictionary<uint, List<PointDerivationEvent>> pointSerialToPdeListDictionary = GetPointSerialToPDECollectionDictionary(events);
            // Points that already have an entry or have no derivation events are skipped, so a
            // point seen at both ends is added once.
            foreach (Point point in endStationPoints)
            {
                if (reducer.PrimaryEntries.ContainsKey(point.SerialNumber) || !pointSerialToPdeListDictionary.ContainsKey(point.SerialNumber))
                {
                    continue;
                }
                var data = new CoordinateComponent(point.SerialNumber, point.PointID, transformer.ITransformer, reducer.Adjuster);
                foreach (PointDerivationEvent pde in pointSerialToPdeListDictionary[point.SerialNumber])
                {
                    ResultCoordinate rs = pde.ResultCoordinate;
                    if (rs == null)
                    {
                        continue;
                    }
                    // A position derived from one of this traverse's intermediate stations is not
                    // used, so the end station is not fixed by a value that depends on this same
                    // traverse.
                    if (pde is PointDerivedFromSingleStation singleStation && intermediateStationPoints.Contains(singleStation.ComputedFrom))
                    {
                        continue;
                    }
                    if (rs.HasComponent(CoordComponentType.Horizontal))
                    {
                        Component component = rs.GetComponent(CoordComponentType.Horizontal);
                        // Only enabled components in the GRID system are taken, each with its
                        // first standard deviation; every qualifying event is fed into the same
                        // entry in event order.
                        if (component.CoordSystem == CoordSystem.GRID && component.Enabled == EnabledStatus.Enabled)
                        {
                            data.ValidateHorizontalAndNotify(component[0], component[1], component.CoordQuality, component.StdDev[0]);
                        }
                    }
                    if (rs.HasComponent(CoordComponentType.Elevation))
                    {
                        Component component2 = rs.GetComponent(CoordComponentType.Elevation);
                        if (component2.CoordSystem == CoordSystem.GRID && component2.Enabled == EnabledStatus.Enabled)
                        {
                            data.ValidateElevationAndNotify(component2[0], component2.CoordQuality, component2.StdDev[0]);
                        }
                    }
                    if (rs.HasComponent(CoordComponentType.EllipsoidHeight))
                    {
                        Component component3 = rs.GetComponent(CoordComponentType.EllipsoidHeight);
                        if (component3.CoordSystem == CoordSystem.GRID && component3.Enabled == EnabledStatus.Enabled)
                        {
                            data.ValidateEllipsHeightAndNotify(component3[0], component3.CoordQuality, component3.StdDev[0]);
                        }
                    }
                }
                // The entry is added even when no component qualified, and that also keeps
                // SetPointData from replacing it.
                reducer.PrimaryEntries.Add(point.SerialNumber, data);
            }
            // Sight points are seeded from their own stored coordinates only when they have no
            // entry yet.
            SetPointData(reducer, theTraverse.BackSightPoint);
            SetPointData(reducer, theTraverse.ForeSightPoint);
            uint firstSetupSerial = ((RDTotalStation)theTraverse.FirstStation).StationSetupSerialNumber;
            uint lastSetupSerial = ((RDTotalStation)theTraverse.LastStation).StationSetupSerialNumber;
            // Only the setup results of the first and last stations are registered, since those
            // are the only setups whose orientation InitializeStations may take from a station
            // setup.
            foreach (ICompengineEvent compengineEvent in events)
            {
                if (compengineEvent is TotalStationSetupResult tssResult)
                {
                    if (tssResult.StationSetupSerialNumber == firstSetupSerial || tssResult.StationSetupSerialNumber == lastSetupSerial)
                    {
                        reducer.AddTotalStationSetup(tssResult);
                    }
                }
            }
            // The events are copied into the reducer so the constructor can scan them through
            // reducer.Events when deciding which points to exclude.
            reducer.Events.AddRange(events);
            return reducer;
        }

        /// <summary>
        /// Adds a primary entry built from the point's stored horizontal and elevation values with
        /// their qualities, unless the reducer or point is null or an entry already exists.
        /// </summary>
        private static void SetPointData(BacksightReducer reducer, Point pt)
        {
            if (reducer == null || pt == null || reducer.PrimaryEntries.ContainsKey(pt.SerialNumber))
            {
                return;
            }
            var coordinate = new PointCoordinate(pt);
            var data = new CoordinateComponent(pt.SerialNumber, pt.PointID, reducer.Transformer.ITransformer, reducer.Adjuster);
            if (coordinate.HasHorizontal)
            {
                Component horizontal = coordinate.GetComponent(CoordComponentType.Horizontal);
                data.ValidateHorizontal(horizontal[0], horizontal[1], horizontal.CoordQuality);
            }
            if (coordinate.HasElevation)
            {
                Component elevation = coordinate.GetComponent(CoordComponentType.Elevation);
                data.ValidateElevation(elevation[0], elevation.CoordQuality);
            }
            reducer.PrimaryEntries.Add(pt.SerialNumber, data);
        }

        /// <summary>
        /// Calculates the adjustment of the traverse.
        /// </summary>
        /// <returns><c>true</c> if the processing was successful, and the attributes of this calculator are valid.
        /// <c>false</c> if errors were encountered, and the attributes of this calculator are not valid.</returns>
        public bool Process()
        {
            // Runs the whole adjustment and fills the result members; returns false without
            // throwing when a step fails, with FailureCode telling why. First the stations are set
            // up and an orientation by rotation may be solved. Then raw misclosures and the
            // traverse length are measured, the angular misclosure is distributed and the mid
            // misclosures are recomputed with isAdjusted set. Last come the position and elevation
            // adjustments, the result dictionaries and the closing direction.
            if (failureCode != TraverseAdjustmentFailureCodes.None)
            {
                return false;
            }
            if (traverse.FirstStation == null || traverse.LastStation == null || traverse.Stations == null)
            {
                return false;
            }
            // At least three stations are needed so that there is at least one intermediate
            // station to adjust.
            if (traverse.Stations.Count <= 2)
            {
                return false;
            }
            // InitializeStations fixes the known positions and end orientations and fails when
            // neither the last station nor the foresight point has a position.
            if (!InitializeStations())
            {
                return false;
            }
            isAdjusted = false;
            // When neither end station has a position or orientation, both sight points do and
            // both ends orient by backsight, the traverse is oriented by rotation: slot 0 gets a
            // trial azimuth of zero and each misclosure pass derives station 1's orientation from
            // it.
            if (CanOrientByRotation)
            {
                stations[0].Azimuth = 0.0;
                // Marking the trial azimuth as known keeps the reset at the start of each
                // misclosure pass from clearing it.
                stations[0].HasAzimuth = true;
                orientByRotation = true;
                // A code left by ComputeOrientation while the unoriented ends were being set up is
                // cleared, since this mode does not use those orientations.
                failureCode = TraverseAdjustmentFailureCodes.None;
            }
            // The first pass carries positions from station 1 to the foresight slot without any
            // angular correction and gives the raw misclosures.
            if (!ComputeHorizontalMisclosure(out rawEastingMisclosure, out rawNorthingMisclosure, out rawElevationMisclosure))
            {
                return false;
            }
            if (orientByRotation)
            {
                // Each of two passes compares the direction from the backsight point to the known
                // foresight point with the direction to its computed position. It subtracts the
                // deflection between them from the trial azimuth and recomputes. The second pass
                // reduces whatever the first leaves, since ComputePosition's reductions depend on
                // the positions it computes. For example, a computed end lying 0.02 radians off
                // the known line turns the trial azimuth by 0.02 on the first pass.
                for (int i = 0; i < 2; i++)
                {
                    SurveyCoordinate origin = stations[0].Position;
                    // stations[count + 1] is the foresight slot, the last entry of the array.
                    SurveyCoordinate computedEnd = stations[traverse.Stations.Count + 1].EstimatedPosition;
                    SurveyCoordinate knownEnd = stations[traverse.Stations.Count + 1].Position;
                    Vector3D knownDirection = new Vector3D(knownEnd.Northing4 - origin.Northing4, knownEnd.Easting4 - origin.Easting4, 0.0).Direction;
                    Vector3D computedDirection = new Vector3D(computedEnd.Northing4 - origin.Northing4, computedEnd.Easting4 - origin.Easting4, 0.0).Direction;
                    double rotation = Vector3D.DeflectionAngle(knownDirection, computedDirection);
                    stations[0].Azimuth = Angle.WholeCircle(stations[0].Azimuth - rotation);
                    if (!ComputeHorizontalMisclosure(out rawEastingMisclosure, out rawNorthingMisclosure, out rawElevationMisclosure))
                    {
                        return false;
                    }
                }
            }
            // Without an angular check the angular misclosure is NaN and this still succeeds.
            if (!ComputeAngleMisclosure(out rawAngleMisclosure))
            {
                return false;
            }
            // The length runs over the adjustment range, from the known slot before the first
            // unknown station to the known slot after the last one.
            if (!ComputeTraverseLength(out rawHorizontalDistance))
            {
                return false;
            }
            // Corrections are stored on each station's foresight observation, so the second angle
            // pass and every later position computation see the corrected angles.
            DistributeAngularMisclosure();
            if (!ComputeAngleMisclosure(out midAngleMisclosure))
            {
                return false;
            }
            // From here ComputePosition writes AdjustedAzimuth, leaving the raw azimuths from the
            // earlier passes untouched.
            isAdjusted = true;
            // Recomputed with the corrected angles; these mid misclosures are what
            // AdjustHorizontalPositions and AdjustElevations distribute.
            if (!ComputeHorizontalMisclosure(out midEastingMisclosure, out midNorthingMisclosure, out midElevationMisclosure))
            {
                return false;
            }
            finalEastingMisclosure = midEastingMisclosure;
            finalNorthingMisclosure = midNorthingMisclosure;
            finalElevationMisclosure = midElevationMisclosure;
            // Each station with a position gets a new DerivedPosition built from its estimated
            // position (or its known one) before the adjustments below change Position in place,
            // so reports keep the pre-adjustment coordinates.
            foreach (StationAdjustment station in stations)
            {
                if (station.Position == null)
                {
                    continue;
                }
                station.DerivedPosition = new SurveyCoordinate(reducer.Transformer.ITransformer);
                if (station.EstimatedPosition != null)
                {
                    station.DerivedPosition.ComputeComponentTypes(station.EstimatedPosition);
                }
                else
                {
                    station.DerivedPosition.ComputeComponentTypes(station.Position);
                }
            }
            // Failures in these two set FailureCode but do not change the true result, and they
            // leave the final misclosures equal to the mid ones.
            AdjustHorizontalPositions();
            AdjustElevations();
            adjustedPointPositions = new Dictionary<Point, Tuple<RDTotalStation, ICoordinate>>();
            fixedPointPositions = new Dictionary<Point, ICoordinate>();
            var fixedEndPoints = new List<uint>();
            // The backsight point is kept out of the results when the first station takes its
            // orientation from its own setup and has a horizontal position; the foresight point is
            // treated the same way with the last station.
            StationAdjustment endStation = stations[0];
            StationAdjustment neighbour = stations[1];
            if (endStation.Point != null && neighbour.OrientationSource == TraverseOrientationSource.StationSetup
                && neighbour.Position != null && neighbour.Position.HasHorizontal)
            {
                fixedEndPoints.Add(endStation.Point.SerialNumber);
            }
            endStation = stations[stations.Length - 1];
            neighbour = stations[stations.Length - 2];
            if (endStation.Point != null && neighbour.OrientationSource == TraverseOrientationSource.StationSetup
                && neighbour.Position != null && neighbour.Position.HasHorizontal)
            {
                fixedEndPoints.Add(endStation.Point.SerialNumber);
            }
            // Slots that kept a known position go to the fixed results and computed slots with a
            // setup go to the adjusted results; slots without a horizontal position are skipped,
            // and a point met twice keeps its first entry.
            foreach (StationAdjustment station in stations)
            {
                if (station.Position == null || !station.Position.HasHorizontal || fixedEndPoints.Contains(station.Point.SerialNumber))
                {
                    continue;
                }
                if (station.HasPosition)
                {
                    if (!fixedPointPositions.ContainsKey(station.Point))
                    {
                        fixedPointPositions.Add(station.Point, station.Position);
                    }
                }
                else if (station.Setup != null && !adjustedPointPositions.ContainsKey(station.Point))
                {
                    adjustedPointPositions.Add(station.Point, new Tuple<RDTotalStation, ICoordinate>(station.Setup, station.Position));
                }
            }
            // The closing direction runs from the first station if it is known, otherwise from the
            // backsight point, to the last station if known, otherwise to the foresight point; if
            // either has no 2D or 3D position the direction stays unset and Process still returns
            // true.
            SurveyCoordinate startPosition = stations[1].HasPosition ? stations[1].Position : stations[0].Position;
            SurveyCoordinate endPosition = stations[stations.Length - 2].HasPosition ? stations[stations.Length - 2].Position : stations[stations.Length - 1].Position;
            if (startPosition == null || (!startPosition.Is2D && !startPosition.Is3D))
            {
                return true;
            }
            if (endPosition == null || (!endPosition.Is2D && !endPosition.Is3D))
            {
                return true;
            }
            // The height part is removed before taking the direction so RotateMisclosure works in
            // the horizontal plane.
            Vector3D difference = endPosition.Position - startPosition.Position;
            difference.To2D();
            closingDirection = difference.Direction;
            return true;
        }

        /// <summary>
        /// Rotates the misclosure into the longitudinal (rotation) and transversal (first backsight) directions
        /// of the traverse.  The direction of positive is clockwise here.
        /// </summary>
        /// <param name="eastingMisclosure">The misclosure in easting</param>
        /// <param name="northingMisclosure">The misclosure in northing</param>
        /// <param name="longitudinalMisclosure">The misclosure in the longitudinal direction</param>
        /// <param name="transversalMisclosure">The misclosure in the tranversal direction</param>
        public void RotateMisclosure(double eastingMisclosure, double northingMisclosure, out double longitudinalMisclosure, out double transversalMisclosure)
        {
            // Projects the misclosure onto the closing direction for the longitudinal part and
            // onto its perpendicular for the transversal part, using the X and Y of the direction
            // Process stored. For a direction with X = 1 and Y = 0, the longitudinal value equals
            // the northing argument and the transversal value equals the easting argument; the
            // results are only meaningful once Process has set the direction.
            longitudinalMisclosure = eastingMisclosure * closingDirection.Y + northingMisclosure * closingDirection.X;
            transversalMisclosure = eastingMisclosure * closingDirection.X - northingMisclosure * closingDirection.Y;
        }

        /// <summary>
        /// The traverse station results in the format required in the Traverse Station Adjustment report
        /// </summary>
        public List<TraverseStationResult> TraverseStationResults
        {
            // Builds one report row per traverse setup, slots 1 to count, leaving out the sight
            // slots. Azimuths and lengths come from each station's foresight observation, except
            // at the last station, where the outgoing azimuth is rebuilt from the incoming
            // backsight azimuth, half a turn and the turned angle. Each row carries the
            // pre-adjustment DerivedPosition and the adjusted Position, so Process must have run
            // first.
            get
            {
                var list = new List<TraverseStationResult>();
                for (int i = 1; i < stations.Length - 1; i++)
                {
                    StationAdjustment station = stations[i];
                    bool setupHAdjusted = station.HasPosition;
                    double rawAzimuth = double.NaN;
                    double adjustedAzimuth = double.NaN;
                    double horizontalLength = double.NaN;
                    double verticalLength = double.NaN;
                    // Stations before the last take azimuths and leg lengths from their own
                    // foresight observation; the last station takes the branch below.
                    if (station.ForesightObservation != null && i < stations.Length - 2)
                    {
                        rawAzimuth = station.ForesightObservation.RawAzimuth;
                        adjustedAzimuth = station.ForesightObservation.AdjustedAzimuth;
                        horizontalLength = station.ForesightObservation.HorizontalLength;
                        verticalLength = station.ForesightObservation.VerticalLength;
                    }
                    else if (i == stations.Length - 2)
                    {
                        // At the last station the raw azimuth is the raw backsight azimuth plus
                        // half a turn plus the turned angle, minus the angular correction that the
                        // turned angle already contains. The adjusted azimuth keeps that
                        // correction, and a NaN turned angle counts as zero. For a raw backsight
                        // azimuth of 1.0, a turned angle of 2.0 and a correction of 0.001, the raw
                        // value is 1.0 + π + 2.0 - 0.001 ≈ 6.1406, with no wrap into a whole
                        // circle, and the lengths stay NaN.
                        double turnedAngle = stations[i].TurnedAngle;
                        if (double.IsNaN(turnedAngle))
                        {
                            turnedAngle = 0.0;
                        }
                        rawAzimuth = stations[i].BacksightObservation.RawAzimuth + System.Math.PI + turnedAngle - stations[i].AngularCorrection;
                        adjustedAzimuth = stations[i].BacksightObservation.AdjustedAzimuth + System.Math.PI + turnedAngle;
                    }
                    Point3D position = station.DerivedPosition.Position;
                    Point3D p;
                    // The adjusted position is reported only when the station has a horizontal
                    // position; otherwise an invalid point is passed.
                    if (station.Position != null && station.Position.HasHorizontal)
                    {
                        p = station.Position.Position;
                    }
                    else
                    {
                        p = new Point3D(Vector3D.Invalid);
                    }
                    list.Add(new TraverseStationResult(station.Setup.SerialNumber, setupHAdjusted,
                        rawAzimuth,
                        adjustedAzimuth,
                        horizontalLength,
                        verticalLength,
                        station.BacksightObservation.MeasuredLength, station.ForesightObservation.MeasuredLength,
                        station.BacksightObservation.HeightDifference, station.ForesightObservation.HeightDifference,
                        position, p));
                }
                return list;
            }
        }

        /// <summary>
        /// Points that have fixed position results from this traverse (e.g., if a GPS point partially constrained the traverse)
        /// </summary>
        public List<TraversePointResult> FixedPointResults
        {
            // Lists each fixed point whose stored value is a SurveyCoordinate with a horizontal
            // part, with its easting, northing and elevation; it reads the dictionary Process
            // builds, which is null before a run gets that far.
            get
            {
                var list = new List<TraversePointResult>();
                foreach (KeyValuePair<Point, ICoordinate> fixedPointPosition in fixedPointPositions)
                {
                    var coordinate = fixedPointPosition.Value as SurveyCoordinate;
                    if (coordinate != null && coordinate.HasHorizontal)
                    {
                        list.Add(new TraversePointResult(fixedPointPosition.Key.SerialNumber, coordinate.Easting4, coordinate.Northing4, coordinate.Elevation));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns a point serial number to point derivation events dictionary for the specified compute engine events
        /// </summary>
        /// <param name="events">A list of compute engine events</param>
        /// <returns>A dictionary in which the key is the point serial number, and the value is a list of point derivation events
        /// for that point</returns>
        private static Dictionary<uint, List<PointDerivationEvent>> GetPointSerialToPDECollectionDictionary(IList<ICompengineEvent> events)
        {
            // Groups every point derivation event by the serial of the point it computed, keeping
            // event order within each list; other event kinds are ignored and an empty event list
            // gives an empty dictionary.
            var dic = new Dictionary<uint, List<PointDerivationEvent>>();
            foreach (ICompengineEvent item in events)
            {
                if (item is PointDerivationEvent pde)
                {
                    if (!dic.ContainsKey(pde.ComputedPoint))
                    {
                        dic.Add(pde.ComputedPoint, new List<PointDerivationEvent>());
                    }
                    dic[pde.ComputedPoint].Add(pde);
                }
            }
            return dic;
        }

        /// <summary>
        /// Spreads the raw angular misclosure over the setups by writing the negated share into
        /// each station's AngularCorrection, which feeds its foresight oriented angle. Nothing
        /// happens without an angular check or when the traverse's distribution method is None or
        /// not one of the two handled here.
        /// </summary>
        private void DistributeAngularMisclosure()
        {
            if (!hasAngularCheck)
            {
                return;
            }
            if (traverse.AngularDistribution == ErrorDistributionMethod.None)
            {
                return;
            }
            int count = traverse.Stations.Count;
            bool lastObservesSecond = traverse.LastStationObservesSecondStation;
            if (traverse.AngularDistribution == ErrorDistributionMethod.Equal)
            {
                // With equal distribution each station gets the same share; when the last station
                // observes the second, station 1 takes no correction and the misclosure is split
                // over the other count - 1 stations. For 5 stations and a misclosure of 0.0005
                // radians each station gets -0.0001.
                double correctionPerPoint = rawAngleMisclosure / (lastObservesSecond ? count - 1 : count);
                for (int j = lastObservesSecond ? 2 : 1; j <= traverse.Stations.Count; j++)
                {
                    stations[j].AngularCorrection = -correctionPerPoint;
                }
                return;
            }
            if (traverse.AngularDistribution != ErrorDistributionMethod.Proportional)
            {
                return;
            }
            // Proportional weights are sums of inverse leg lengths, so short legs take more
            // correction. Station 1 is weighted by its foresight leg only, or zero when the last
            // station observes the second. The last station is weighted by its backsight leg only
            // when UseSymmetricalWeighting is set, others by both legs, and a NaN foresight length
            // adds nothing. For legs of 100 and 200 the weight is 0.01 + 0.005 = 0.015.
            double totalWeight = 0.0;
            var weights = new double[count + 1];
            for (int j = 1; j <= count; j++)
            {
                StationAdjustment station = stations[j];
                if (j == 1)
                {
                    weights[j] = lastObservesSecond ? 0.0 : 1.0 / station.ForesightObservation.HorizontalLength;
                }
                else if (j == count && UseSymmetricalWeighting)
                {
                    weights[j] = 1.0 / station.BacksightObservation.HorizontalLength;
                }
                else
                {
                    weights[j] = 1.0 / station.BacksightObservation.HorizontalLength
                        + (double.IsNaN(station.ForesightObservation.HorizontalLength) ? 0.0 : 1.0 / station.ForesightObservation.HorizontalLength);
                }
                totalWeight += weights[j];
            }
            // Each correction is the station's weight over the total, so the corrections sum to
            // minus the misclosure. For weights 0.01, 0.015 and 0.005 (total 0.03) and a
            // misclosure of 0.0003 the corrections are -0.0001, -0.00015 and -0.00005.
            for (int j = 1; j <= count; j++)
            {
                stations[j].AngularCorrection = -rawAngleMisclosure * weights[j] / totalWeight;
            }
        }

        /// <summary>
        /// Finds the run of stations to adjust: first is the first setup slot without a known
        /// position and last is one past the last such slot, so the run ends on the known slot that
        /// closes it. start is the position of the slot before first. With 5 setups where only
        /// stations 1 and 5 are known, first is 2, last is 5 and start is station 1's position.
        /// With no unknown setup it returns false, and known stations inside the run stay in it but
        /// are skipped by the adjusters.
        /// </summary>
        private bool GetAdjustmentRange(out int first, out int last, out SurveyCoordinate start)
        {
            int count = traverse.Stations.Count;
            start = null;
            first = -1;
            last = -1;
            for (int i = 1; i <= count; i++)
            {
                StationAdjustment station = stations[i];
                if (station.HasPosition)
                {
                    continue;
                }
                if (first < 0)
                {
                    // This value is replaced after the loop by the position of the preceding slot.
                    start = station.Position;
                    first = i;
                }
                last = i;
            }
            last = last + 1;
            if (first <= 0 || last <= first)
            {
                return false;
            }
            start = stations[first - 1].Position;
            return true;
        }

        /// <summary>
        /// Spreads the mid horizontal misclosure over the adjustment range. Corrections accumulate
        /// along the run, so each unknown station moves by the share of all legs up to it. The
        /// known closing slot, where the running total reaches the whole misclosure, is left
        /// unchanged. Does nothing for adjustment type None or for any type other than transit and
        /// compass.
        /// </summary>
        private void AdjustHorizontalPositions()
        {
            if (traverse.AdjustmentType == TravAdjust.None)
            {
                return;
            }
            // NaN misclosures or a failed range set a failure code and return, while Process still
            // returns true.
            if (double.IsNaN(midEastingMisclosure) || double.IsNaN(midNorthingMisclosure))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoHorizontalMisclosure;
                return;
            }
            SurveyCoordinate previous;
            int first;
            int last;
            if (!GetAdjustmentRange(out first, out last, out previous))
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorAdjustmentRange;
                return;
            }
            double northingCorrection = 0.0;
            double eastingCorrection = 0.0;
            // The transit rule distributes each coordinate's misclosure in proportion to the
            // absolute change of that same coordinate on each leg. For northing changes of 30, 10
            // and 60 and a northing misclosure of 0.05, held in midEastingMisclosure as
            // ComputeHorizontalMisclosure fills it, the running corrections are 0.015, 0.02 and
            // 0.05.
            if (traverse.AdjustmentType == TravAdjust.Transit)
            {
                double totalEasting = 0.0;
                double totalNorthing = 0.0;
                var eastingDeltas = new double[last + 1];
                var northingDeltas = new double[last + 1];
                for (int i = first; i <= last; i++)
                {
                    StationAdjustment station = stations[i];
                    northingDeltas[i] = station.Position.Northing4 - previous.Northing4;
                    eastingDeltas[i] = station.Position.Easting4 - previous.Easting4;
                    totalNorthing += System.Math.Abs(northingDeltas[i]);
                    totalEasting += System.Math.Abs(eastingDeltas[i]);
                    previous = station.Position;
                }
                for (int i = first; i <= last; i++)
                {
                    StationAdjustment station = stations[i];
                    northingCorrection += midEastingMisclosure * System.Math.Abs(northingDeltas[i]) / totalNorthing;
                    eastingCorrection += midNorthingMisclosure * System.Math.Abs(eastingDeltas[i]) / totalEasting;
                    if (station.HasPosition)
                    {
                        continue;
                    }
                    // Corrections are subtracted because the misclosure is estimated minus known;
                    // the horizontal quality is carried across the reset.
                    double northing = station.Position.Northing4 - northingCorrection;
                    double easting = station.Position.Easting4 - eastingCorrection;
                    CoordQuality quality = station.Position.HorizontalQuality;
                    station.Position.ResetHorizontal();
                    station.Position.SetHorizontal(easting, northing, quality);
                }
                // Only a completed distribution zeroes the final horizontal misclosure.
                finalNorthingMisclosure = finalEastingMisclosure = 0.0;
                return;
            }
            if (traverse.AdjustmentType != TravAdjust.Compass)
            {
                return;
            }
            // The compass rule distributes both misclosures in proportion to horizontal leg
            // length. For legs of 100, 200 and 300 and a misclosure of 0.06, the running
            // corrections are 0.01, 0.03 and 0.06, the last one falling on the known closing slot,
            // which is not moved.
            double totalLength = 0.0;
            var legLengths = new double[last + 1];
            for (int i = first; i <= last; i++)
            {
                StationAdjustment station = stations[i];
                double northingDelta = station.Position.Northing4 - previous.Northing4;
                double eastingDelta = station.Position.Easting4 - previous.Easting4;
                legLengths[i] = System.Math.Sqrt(northingDelta * northingDelta + eastingDelta * eastingDelta);
                totalLength += legLengths[i];
                previous = station.Position;
            }
            for (int i = first; i <= last; i++)
            {
                StationAdjustment station = stations[i];
                northingCorrection += midEastingMisclosure * legLengths[i] / totalLength;
                eastingCorrection += midNorthingMisclosure * legLengths[i] / totalLength;
                if (station.HasPosition)
                {
                    continue;
                }
                double northing = station.Position.Northing4 - northingCorrection;
                double easting = station.Position.Easting4 - eastingCorrection;
                CoordQuality quality = station.Position.HorizontalQuality;
                station.Position.ResetHorizontal();
                station.Position.SetHorizontal(easting, northing, quality);
            }
            finalNorthingMisclosure = finalEastingMisclosure = 0.0;
        }

        /// <summary>
        /// Spreads the mid elevation misclosure over the same adjustment range as the horizontal
        /// positions, equally or by leg length; with None or another method it does nothing, and a
        /// NaN misclosure or bad range sets a failure code without changing the result of Process.
        /// </summary>
        private void AdjustElevations()
        {
            if (traverse.ElevationDistribution == ErrorDistributionMethod.None)
            {
                return;
            }
            if (double.IsNaN(midElevationMisclosure))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoVerticalMisclosure;
                return;
            }
            SurveyCoordinate previous;
            int first;
            int last;
            if (!GetAdjustmentRange(out first, out last, out previous))
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorAdjustmentRange;
                return;
            }
            double elevationCorrection = 0.0;
            if (traverse.ElevationDistribution == ErrorDistributionMethod.Equal)
            {
                // Equal distribution gives each leg the same share and accumulates it. For a run
                // from slot 2 to slot 5 (four legs) and a misclosure of 0.04, the unknown stations
                // are lowered by 0.01, 0.02 and 0.03; the closing slot would take 0.04 but is
                // known and kept.
                double correctionPerStation = midElevationMisclosure / (last - first + 1);
                for (int i = first; i <= last; i++)
                {
                    StationAdjustment station = stations[i];
                    elevationCorrection += correctionPerStation;
                    if (!station.HasPosition)
                    {
                        double elevation = station.Position.Elevation - elevationCorrection;
                        CoordQuality quality = station.Position.ElevationQuality;
                        station.Position.ResetElevation();
                        station.Position.SetElevation(elevation, quality);
                    }
                }
                finalElevationMisclosure = 0.0;
                return;
            }
            if (traverse.ElevationDistribution != ErrorDistributionMethod.Proportional)
            {
                return;
            }
            // Proportional distribution uses horizontal leg lengths taken from Position, which
            // AdjustHorizontalPositions has already moved when it ran.
            double totalLength = 0.0;
            var legLengths = new double[last + 1];
            for (int i = first; i <= last; i++)
            {
                StationAdjustment station = stations[i];
                double northingDelta = station.Position.Northing4 - previous.Northing4;
                double eastingDelta = station.Position.Easting4 - previous.Easting4;
                legLengths[i] = System.Math.Sqrt(northingDelta * northingDelta + eastingDelta * eastingDelta);
                totalLength += legLengths[i];
                previous = station.Position;
            }
            for (int i = first; i <= last; i++)
            {
                StationAdjustment station = stations[i];
                elevationCorrection += midElevationMisclosure * legLengths[i] / totalLength;
                if (station.HasPosition)
                {
                    continue;
                }
                double elevation = station.Position.Elevation - elevationCorrection;
                CoordQuality quality = station.Position.ElevationQuality;
                station.Position.ResetElevation();
                station.Position.SetElevation(elevation, quality);
            }
            finalElevationMisclosure = 0.0;
        }

        /// <summary>
        /// Returns the reducer's coordinate entry for a point serial, or null for points in
        /// excludedPoints, so points derived from this traverse are treated as unknown.
        /// </summary>
        private CoordinateComponent GetPointEntry(uint serialNumber)
        {
            if (excludedPoints.Contains(serialNumber))
            {
                return null;
            }
            return reducer.FindPoint(serialNumber);
        }

        /// <summary>
        /// Builds the station slots and their reduced observations and takes the known positions of
        /// the first and last stations and the sight points. It orients the first and last stations
        /// and records which slots start with a known position or azimuth. Returns false with
        /// NoEndPositions when neither the last station nor the foresight point has a 2D or 3D
        /// position.
        /// </summary>
        private bool InitializeStations()
        {
            elevationQuality = CoordQuality.Computed;
            horizontalQuality = CoordQuality.Computed;
            int count = traverse.Stations.Count;
            // A first station that backsights the second station always orients by backsight,
            // whatever source the traverse states; the last station is handled the same way.
            TraverseOrientationSource firstSource = traverse.FirstStationBacksightsSecondStation
                ? TraverseOrientationSource.Backsight
                : traverse.FirstOrientationSource;
            TraverseOrientationSource lastSource = traverse.LastStationBacksightsPreviousStation
                ? TraverseOrientationSource.Backsight
                : traverse.LastOrientationSource;
            // The point array has the same slot layout as stations, with the sight points at the
            // two ends.
            var points = new Point[count + 2];
            points[0] = traverse.BackSightPoint;
            points[count + 1] = traverse.ForeSightPoint;
            var setups = new List<RDTotalStation>(traverse.Stations.OfType<RDTotalStation>());
            for (int i = 1; i <= setups.Count; i++)
            {
                points[i] = reducer.RawDataCache.FindPoint(setups[i - 1]);
            }
            stations = new StationAdjustment[points.Length];
            for (int i = 1; i <= count; i++)
            {
                // Each setup reduces its observations toward the previous and next points in the
                // array, giving its BacksightObservation and ForesightObservation.
                stations[i] = new StationAdjustment(this, setups[i - 1], points[i], points[i - 1], points[i + 1]);
            }
            // The sight points' coordinates only raise the quality when their end orients by
            // backsight.
            SurveyCoordinate backsightEntry = traverse.BackSightPoint != null ? GetPointEntry(traverse.BackSightPoint.SerialNumber) : null;
            UpdateQualityForSource(backsightEntry, firstSource);
            SurveyCoordinate foresightEntry = traverse.ForeSightPoint != null ? GetPointEntry(traverse.ForeSightPoint.SerialNumber) : null;
            UpdateQualityForSource(foresightEntry, lastSource);
            // Slot 0 has no setup and so no observations; its azimuth is the traverse's backsight
            // azimuth.
            stations[0] = new StationAdjustment(this, null, points[0], null, points[1]);
            stations[0].Azimuth = traverse.BackSightAzimuth;
            stations[0].Position = backsightEntry;
            // When the first and last stations observe each other, the foresight slot gets the
            // first setup, so the misclosure pass orients that slot and can close the angles on
            // the first station.
            if (traverse.LastStationObservesFirstStation && traverse.FirstStationObservesLastStation)
            {
                stations[count + 1] = new StationAdjustment(this, setups[0], points[count + 1], points[count], null);
            }
            else
            {
                stations[count + 1] = new StationAdjustment(this, null, points[count + 1], points[count], null);
            }
            stations[count + 1].Azimuth = traverse.ForeSightAzimuth;
            stations[count + 1].Position = foresightEntry;
            // Station 1's position is its reducer entry, which is null when the point is unknown
            // or excluded.
            stations[1].Position = GetPointEntry(points[1].SerialNumber);
            stations[1].OrientationSource = firstSource;
            // The first station's orientation comes from its setup result or from its backsight
            // observation, and the backsight azimuth actually used is kept for
            // BacksightAzimuthUsed.
            stations[1].Azimuth = ComputeOrientation(traverse.FirstStation as RDTotalStation, stations[1].Position, backsightEntry,
                traverse.BackSightPoint, stations[1].BacksightObservation, traverse.BackSightAzimuth, firstSource, out backsightAzimuthUsed);
            UpdateQuality(stations[1].Position);
            // The last station's entry may exist without a horizontal position. When the first
            // station observed the last station directly, its position is then computed from
            // station 1 through that observation, keeping the entry's label and number. This is
            // skipped when the last station orients by backsight on the first station's point.
            SurveyCoordinate lastEntry = GetPointEntry(points[count].SerialNumber);
            bool foresightIsFirstStation = lastSource == TraverseOrientationSource.Backsight
                && traverse.ForeSightPoint.PointID == traverse.FirstStation.PointID;
            if (!foresightIsFirstStation && lastEntry != null && !lastEntry.Position.Is2D && !lastEntry.Is3D
                && traverse.FirstStationObservesLastStation)
            {
                DerivedTSObservation unusedBacksight;
                DerivedTSObservation lastStationObservation;
                ReduceObservations((RDTotalStation)traverse.FirstStation, null, points[count], out unusedBacksight, out lastStationObservation);
                SurveyCoordinate computedLast = ComputePosition(stations[1], null, lastStationObservation, null, 1.0);
                if (computedLast != null)
                {
                    computedLast.PointLabel = lastEntry.PointLabel;
                    computedLast.PointNumber = lastEntry.PointNumber;
                    lastEntry = computedLast;
                }
            }
            // With a usable last position the last station is oriented toward the foresight point;
            // otherwise the foresight point itself must be known so the traverse can close on it.
            if (lastEntry != null && (lastEntry.Position.Is2D || lastEntry.Is3D))
            {
                stations[count].Position = lastEntry;
                stations[count].OrientationSource = lastSource;
                stations[count].Azimuth = ComputeOrientation(traverse.LastStation as RDTotalStation, lastEntry, foresightEntry,
                    traverse.ForeSightPoint, stations[count].ForesightObservation, traverse.ForeSightAzimuth, lastSource, out foresightAzimuthUsed);
                UpdateQuality(stations[count].Position);
            }
            else if (foresightEntry == null || (!foresightEntry.Position.Is2D && !foresightEntry.Is3D))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoEndPositions;
                return false;
            }
            // Ends oriented from a station setup take their quality from the observations and
            // observed points of that setup.
            if (firstSource == TraverseOrientationSource.StationSetup)
            {
                UpdateQualityFromSetup((RDTotalStation)traverse.FirstStation);
            }
            if (lastSource == TraverseOrientationSource.StationSetup)
            {
                UpdateQualityFromSetup((RDTotalStation)traverse.LastStation);
            }
            // HasPosition and HasAzimuth record what was known at the start; every misclosure pass
            // resets slots without them to null or NaN, so passes do not reuse each other's
            // estimates as fixed values.
            foreach (StationAdjustment station in stations)
            {
                station.HasPosition = station.Position != null && (station.Position.Position.Is2D || station.Position.Is3D);
                station.HasAzimuth = !double.IsNaN(station.Azimuth);
            }
            return true;
        }

        /// <summary>
        /// Raises the quality fields from one setup: each normal observation raises both to its
        /// converted quality. Among the GRID entries of points it observed, the one with the
        /// smallest horizontal quality value and the one with the smallest elevation quality value
        /// raise them further. Deleted observations and excluded or unknown points add no entry.
        /// </summary>
        private void UpdateQualityFromSetup(RDTotalStation setup)
        {
            SurveyCoordinate bestHorizontal = null;
            SurveyCoordinate bestElevation = null;
            foreach (RDGenericObs observation in setup.SetupItems.OfType<RDGenericObs>())
            {
                if (observation.Status == RawDataStatus.Normal)
                {
                    if (BacksightReducer.ToCoordQuality(observation.Quality) > horizontalQuality)
                    {
                        horizontalQuality = BacksightReducer.ToCoordQuality(observation.Quality);
                    }
                    if (BacksightReducer.ToCoordQuality(observation.Quality) > elevationQuality)
                    {
                        elevationQuality = BacksightReducer.ToCoordQuality(observation.Quality);
                    }
                }
                CoordinateComponent entry = null;
                Point point = observation.Status == RawDataStatus.Deleted ? null : reducer.RawDataCache.FindPoint(observation);
                if (point != null)
                {
                    entry = GetPointEntry(point.SerialNumber);
                }
                if (entry == null || entry.CoordSystem != CoordSystem.GRID)
                {
                    continue;
                }
                if (entry.HasHorizontal)
                {
                    if (bestHorizontal == null)
                    {
                        bestHorizontal = entry;
                    }
                    if (entry.HorizontalQuality < bestHorizontal.HorizontalQuality)
                    {
                        bestHorizontal = entry;
                    }
                }
                if (!entry.HasElevation)
                {
                    continue;
                }
                if (bestElevation == null)
                {
                    bestElevation = entry;
                }
                if (entry.ElevationQuality < bestElevation.ElevationQuality)
                {
                    bestElevation = entry;
                }
            }
            if (bestHorizontal != null && bestHorizontal.HasHorizontal && bestHorizontal.HorizontalQuality > horizontalQuality)
            {
                horizontalQuality = bestHorizontal.HorizontalQuality;
            }
            if (bestElevation != null && bestElevation.HasElevation && bestElevation.ElevationQuality > elevationQuality)
            {
                elevationQuality = bestElevation.ElevationQuality;
            }
        }

        /// <summary>
        /// Only an end oriented by backsight lets its sight point's coordinate affect quality.
        /// </summary>
        private void UpdateQualityForSource(SurveyCoordinate coordinate, TraverseOrientationSource source)
        {
            if (source == TraverseOrientationSource.Backsight)
            {
                UpdateQuality(coordinate);
            }
        }

        /// <summary>
        /// Each quality keeps the largest CoordQuality value seen among the coordinates passed in;
        /// a null coordinate or a missing component changes nothing.
        /// </summary>
        private void UpdateQuality(SurveyCoordinate coordinate)
        {
            if (coordinate == null)
            {
                return;
            }
            if (coordinate.HasHorizontal && coordinate.HorizontalQuality > horizontalQuality)
            {
                horizontalQuality = coordinate.HorizontalQuality;
            }
            if (coordinate.HasElevation && coordinate.ElevationQuality > elevationQuality)
            {
                elevationQuality = coordinate.ElevationQuality;
            }
        }

        /// <summary>
        /// True only when the first and last stations have neither a position nor an orientation,
        /// both sight points have positions, and the traverse states backsight as the orientation
        /// source at both ends. An end counts as oriented only when both its sight slot and its
        /// station slot have an azimuth. The stated sources are read here, not the ones
        /// InitializeStations forces from the backsight flags.
        /// </summary>
        private bool CanOrientByRotation
        {
            get
            {
                int count = traverse.Stations.Count;
                bool firstKnown = stations[1].Position != null && (stations[1].Position.Is2D || stations[1].Position.Is3D);
                bool lastKnown = stations[count].Position != null && (stations[count].Position.Is2D || stations[count].Position.Is3D);
                bool firstOriented = !double.IsNaN(stations[0].Azimuth) && !double.IsNaN(stations[1].Azimuth);
                bool lastOriented = !double.IsNaN(stations[count].Azimuth) && !double.IsNaN(stations[count + 1].Azimuth);
                bool unconstrained = !firstKnown && !lastKnown && !firstOriented && !lastOriented;
                bool endsKnown = stations[0].HasPosition && stations[count + 1].HasPosition;
                bool bothFromBacksight = Traverse.FirstOrientationSource == TraverseOrientationSource.Backsight
                    && Traverse.LastOrientationSource == TraverseOrientationSource.Backsight;
                if (!unconstrained || !endsKnown)
                {
                    return false;
                }
                return bothFromBacksight;
            }
        }

        /// <summary>
        /// Carries positions and azimuths from station 1 to the foresight slot and returns the
        /// misclosure at the first known slot along the way. Each leg uses the current station's
        /// foresight observation and the next slot's reciprocal backsight observation, and every
        /// setup reached is oriented back toward the previous station. Returns false with a failure
        /// code when station 1 cannot be oriented or positioned, an orientation fails, or no known
        /// position is reached.
        /// </summary>
        private bool ComputeHorizontalMisclosure(out double eastingMisclosure, out double northingMisclosure, out double elevationMisclosure)
        {
            int count = traverse.Stations.Count;
            eastingMisclosure = northingMisclosure = elevationMisclosure = double.NaN;
            // Slots that were not known at the start lose the positions and azimuths of a previous
            // pass, so each pass starts from the same known values.
            foreach (StationAdjustment station in stations)
            {
                if (!station.HasPosition)
                {
                    station.Position = null;
                }
                if (!station.HasAzimuth)
                {
                    station.Azimuth = double.NaN;
                }
            }
            // In rotation mode station 1's orientation is the trial azimuth at slot 0 minus the
            // oriented angle of station 1's backsight observation.
            if (orientByRotation)
            {
                stations[1].Azimuth = Angle.WholeCircle(stations[0].Azimuth - stations[1].BacksightObservation.OrientedAngle);
            }
            if (double.IsNaN(stations[1].Azimuth))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoStationOrientation;
                return false;
            }
            // An unknown first station is computed backwards from the backsight point along its
            // backsight observation; passing the backsight position as fromPosition makes
            // ComputePosition subtract the leg instead of adding it.
            if (stations[1].Position == null)
            {
                stations[1].EstimatedPosition = ComputePosition(stations[1], stations[0].Position, stations[1].BacksightObservation, null, 1.0);
                if (stations[1].EstimatedPosition != null)
                {
                    stations[1].EstimatedPosition.PointNumber = stations[1].Point.SerialNumber;
                    stations[1].EstimatedPosition.PointLabel = stations[1].Point.PointID;
                }
                stations[1].Position = stations[1].EstimatedPosition;
            }
            if (stations[1].Position == null || (!stations[1].Position.Is2D && !stations[1].Position.Is3D))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoHorizontalStationPosition;
                return false;
            }
            // The returned coordinate is not kept; the call fills the backsight observation's
            // lengths, height difference and azimuth as seen from station 1, and its vertical
            // length and height difference are then negated.
            ComputePosition(stations[1], null, stations[1].BacksightObservation, null, 1.0);
            stations[1].BacksightObservation.VerticalLength = -stations[1].BacksightObservation.VerticalLength;
            stations[1].BacksightObservation.HeightDifference = -stations[1].BacksightObservation.HeightDifference;
            // The leg from each setup to the next slot is computed from both ends' observations.
            // When the next slot is unknown its estimate becomes its position for the following
            // leg; when it is known, the first such slot gives the misclosure and later known
            // slots leave it unchanged.
            for (int i = 1; i <= count; i++)
            {
                StationAdjustment current = stations[i];
                StationAdjustment next = stations[i + 1];
                next.EstimatedPosition = ComputePosition(current, null, current.ForesightObservation, next.BacksightObservation, 1.0);
                if (next.EstimatedPosition == null)
                {
                    continue;
                }
                next.EstimatedPosition.PointLabel = next.Point.PointID;
                next.EstimatedPosition.PointNumber = next.Point.SerialNumber;
                if (next.Position != null)
                {
                    if (double.IsNaN(eastingMisclosure) && double.IsNaN(northingMisclosure))
                    {
                        // eastingMisclosure receives estimated minus known northing and
                        // northingMisclosure the easting difference, and AdjustHorizontalPositions
                        // uses them in that same pairing. For an estimate 0.02 north and 0.01 east
                        // of the known point, eastingMisclosure is 0.02 and northingMisclosure
                        // 0.01.
                        eastingMisclosure = next.EstimatedPosition.Northing4 - next.Position.Northing4;
                        northingMisclosure = next.EstimatedPosition.Easting4 - next.Position.Easting4;
                        elevationMisclosure = next.EstimatedPosition.Elevation - next.Position.Elevation;
                    }
                    // A known slot that also has an azimuth gives a check on the carried angles.
                    if (!double.IsNaN(next.Azimuth))
                    {
                        hasAngularCheck = true;
                    }
                }
                else
                {
                    next.Position = next.EstimatedPosition;
                }
                // Every slot with a setup is oriented from its estimated position back to the
                // current station through its backsight observation; a slot that already had an
                // azimuth keeps it and marks an angular check instead. A failed orientation stops
                // the pass with the code ComputeOrientation set.
                if (next.Setup != null)
                {
                    double azimuthUsed;
                    double azimuth = ComputeOrientation(next.Setup, next.EstimatedPosition, current.Position, null,
                        next.BacksightObservation, double.NaN, TraverseOrientationSource.Backsight, out azimuthUsed);
                    if (double.IsNaN(azimuth))
                    {
                        return false;
                    }
                    if (!double.IsNaN(next.Azimuth))
                    {
                        hasAngularCheck = true;
                    }
                    else
                    {
                        next.Azimuth = azimuth;
                    }
                }
            }
            // Without a known slot after station 1 there is no closure.
            bool closed = !double.IsNaN(eastingMisclosure) && !double.IsNaN(northingMisclosure);
            if (!closed)
            {
                failureCode = TraverseAdjustmentFailureCodes.NoHorizontalClosure;
            }
            return closed;
        }

        /// <summary>
        /// Carries the azimuth from station 1's foresight through each intermediate station's
        /// turned angle less half a turn. It compares the result with the azimuth implied at the
        /// last station: its orientation, less its own foresight correction when its azimuth was
        /// known, plus its backsight angle and half a turn. The difference is wrapped with
        /// Angle.HalfCircle, and because oriented angles include AngularCorrection, a run after
        /// distribution measures what is left. A carried 1.2005 against a closing 1.2000 gives
        /// 0.0005.
        /// </summary>
        private bool ComputeAngleMisclosure(out double angleMisclosure)
        {
            if (!hasAngularCheck)
            {
                angleMisclosure = double.NaN;
                return true;
            }
            StationAdjustment first = stations[1];
            double carriedAzimuth = first.Azimuth + first.ForesightObservation.OrientedAngle;
            // Only slots 2 to count - 1 add a turned angle; the first and last stations enter
            // through their own terms.
            for (int i = 2; i < traverse.Stations.Count; i++)
            {
                StationAdjustment station = stations[i];
                carriedAzimuth += station.TurnedAngle - System.Math.PI;
            }
            StationAdjustment last = stations[traverse.Stations.Count];
            double closingAzimuth = last.Azimuth - (last.HasAzimuth ? last.ForesightObservation.OrientationCorrection : 0.0)
                + last.BacksightObservation.OrientedAngle + System.Math.PI;
            angleMisclosure = Angle.HalfCircle(carriedAzimuth - closingAzimuth);
            bool valid = !double.IsNaN(angleMisclosure);
            if (!valid)
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedAngleMisclosure;
            }
            return valid;
        }

        /// <summary>
        /// Sums horizontal leg lengths over the adjustment range, each leg from the previous slot's
        /// position to the slot's estimated position, so the closing leg runs to where the traverse
        /// computed the known end rather than to the known point.
        /// </summary>
        private bool ComputeTraverseLength(out double length)
        {
            length = 0.0;
            SurveyCoordinate previous;
            int first;
            int last;
            if (!GetAdjustmentRange(out first, out last, out previous))
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorAdjustmentRange;
                return false;
            }
            for (int i = first; i <= last; i++)
            {
                StationAdjustment station = stations[i];
                double northingDelta = station.EstimatedPosition.Northing4 - previous.Northing4;
                double eastingDelta = station.EstimatedPosition.Easting4 - previous.Easting4;
                length = length + System.Math.Sqrt(northingDelta * northingDelta + eastingDelta * eastingDelta);
                previous = station.Position;
            }
            bool valid = !double.IsNaN(length);
            if (!valid)
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorLengthFailure;
            }
            return valid;
        }

        /// <summary>
        /// Returns a setup's orientation angle and, through azimuthUsed, the azimuth it relied on.
        /// With a StationSetup source the registered setup result gives the angle directly and
        /// azimuthUsed stays NaN. With a backsight source the azimuth comes from a bearing mean,
        /// overridden by an explicit azimuth when one is given, then from both coordinates, then
        /// from the explicit azimuth alone. The observed angle is then subtracted, so an azimuth of
        /// 1.0 and an oriented angle of 0.3 give 0.7.
        /// </summary>
        private double ComputeOrientation(RDTotalStation setup, SurveyCoordinate stationPosition, SurveyCoordinate backsightPosition,
            Point backsightPoint, DerivedTSObservation observation, double azimuth, TraverseOrientationSource source, out double azimuthUsed)
        {
            azimuthUsed = double.NaN;
            if (source == TraverseOrientationSource.StationSetup)
            {
                if (stationPosition == null || !stationPosition.HasHorizontal)
                {
                    failureCode = TraverseAdjustmentFailureCodes.NoStationPosition;
                    return double.NaN;
                }
                TotalStationSetupResult setupResult = reducer.GetTotalStationSetup(setup.StationSetupSerialNumber);
                if (setupResult == null || double.IsNaN(setupResult.OrientationAngle))
                {
                    failureCode = TraverseAdjustmentFailureCodes.NoStationOrientation;
                    return double.NaN;
                }
                return setupResult.OrientationAngle;
            }
            if (observation == null || double.IsNaN(observation.OrientedAngle))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoBacksightObservation;
                return double.NaN;
            }
            if (backsightPosition != null || backsightPoint != null)
            {
                // The backsight is identified by the coordinate's point number when a position is
                // given, otherwise by the point's serial.
                uint backsightSerial = backsightPosition != null ? backsightPosition.PointNumber : backsightPoint.SerialNumber;
                Point setupPoint = reducer.RawDataCache.FindPoint(setup);
                BearingMean bearingMean = reducer.GetBearingMean(setupPoint.SerialNumber, backsightSerial);
                if (bearingMean != null && !double.IsNaN(bearingMean.MeanBearing))
                {
                    azimuthUsed = reducer.Reductions.ConvertBearingToAzimuth(bearingMean.MeanBearing);
                    // An explicit azimuth replaces the bearing mean only when a bearing mean
                    // exists; without one it is used only in the fallback below, when the
                    // backsight has a horizontal position and the station does not.
                    if (!double.IsNaN(azimuth))
                    {
                        azimuthUsed = azimuth;
                    }
                }
            }
            if (double.IsNaN(azimuthUsed) && backsightPosition != null && backsightPosition.HasHorizontal)
            {
                if (stationPosition != null && stationPosition.HasHorizontal)
                {
                    double bearing = reducer.Reductions.MathBrgByCoord(stationPosition, backsightPosition);
                    azimuthUsed = reducer.Reductions.ConvertBearingToAzimuth(bearing);
                }
                else
                {
                    azimuthUsed = azimuth;
                }
            }
            // If no source gave an azimuth the NaN passes through and NoBacksightAzimuth is set.
            azimuthUsed = Angle.WholeCircle(azimuthUsed);
            double orientation = Angle.WholeCircle(azimuthUsed - observation.OrientedAngle);
            if (double.IsNaN(orientation))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoBacksightAzimuth;
            }
            return orientation;
        }

        /// <summary>
        /// Mean turned angles are grouped by their rounds, or by their orientation when they have
        /// no rounds.
        /// </summary>
        private uint GetRoundsSerial(RDMeanTurnedAngle meanTurnedAngle)
        {
            if (meanTurnedAngle.Rounds == null)
            {
                return meanTurnedAngle.Orientation.SerialNumber;
            }
            return meanTurnedAngle.Rounds.SerialNumber;
        }

        /// <summary>
        /// Reduces the normal observations of one setup to one derived observation toward the
        /// backsight point and one toward the foresight point. A first pass keeps observations that
        /// have a usable horizontal reading and target either point. It flags each orientation or
        /// rounds group with bit 1 for the backsight and bit 2 for the foresight. A second pass
        /// picks the best candidates for each direction and a third averages their readings, and an
        /// output can hold NaN values when no candidate matched.
        /// </summary>
        private void ReduceObservations(RDTotalStation setup, Point backsightPoint, Point foresightPoint,
            out DerivedTSObservation backsight, out DerivedTSObservation foresight)
        {
            backsight = foresight = null;
            var candidates = new List<Tuple<ITSObservation, bool, bool>>();
            var orientationFlags = new Dictionary<uint, int>();
            var roundsFlags = new Dictionary<uint, int>();
            RDTSOrientation currentOrientation = null;
            uint currentRounds = 0;
            foreach (RDGenericObs rDGenericObs in ((RDStationBase)setup).ObservationsSorted)
            {
                if (rDGenericObs.Status != RawDataStatus.Normal)
                {
                    continue;
                }
                var iTSObservation = rDGenericObs as ITSObservation;
                var rDTSObservation = rDGenericObs as RDTSObservation;
                var rDMeanTurnedAngle = rDGenericObs as RDMeanTurnedAngle;
                if (iTSObservation == null || (rDTSObservation == null && rDMeanTurnedAngle == null))
                {
                    continue;
                }
                bool hasReading = false;
                // An observation needs at least one normal fore reading with a horizontal circle
                // value to be a candidate.
                foreach (RDTSObservation item in iTSObservation.HorizontalAngle.HzAngleForeReadings)
                {
                    hasReading |= item.Status == RawDataStatus.Normal && !double.IsNaN(item.HzCircleReading);
                }
                if (!hasReading)
                {
                    continue;
                }
                bool toBacksight = false;
                bool toForesight = false;
                // A target matches on both point ID and the serial of the point it resolves to, so
                // a different point with the same ID is not taken.
                if (backsightPoint != null && rDGenericObs.PointID == backsightPoint.PointID && rDGenericObs.Status != RawDataStatus.Deleted
                    && reducer.RawDataCache.FindPoint(rDGenericObs).SerialNumber == backsightPoint.SerialNumber)
                {
                    toBacksight = true;
                }
                if (foresightPoint != null && rDGenericObs.PointID == foresightPoint.PointID && rDGenericObs.Status != RawDataStatus.Deleted
                    && reducer.RawDataCache.FindPoint(rDGenericObs).SerialNumber == foresightPoint.SerialNumber)
                {
                    toForesight = true;
                }
                if (!toBacksight && !toForesight)
                {
                    continue;
                }
                candidates.Add(new Tuple<ITSObservation, bool, bool>(iTSObservation, toBacksight, toForesight));
                // Flags are kept per group, and a value of 3 means the group observed both the
                // backsight and the foresight. A new rounds group starts whenever the rounds
                // serial changes, and an existing entry is reused if the same rounds appear again.
                if (rDMeanTurnedAngle != null)
                {
                    if (currentRounds == 0 || GetRoundsSerial(rDMeanTurnedAngle) != currentRounds)
                    {
                        currentRounds = GetRoundsSerial(rDMeanTurnedAngle);
                        if (!roundsFlags.ContainsKey(currentRounds))
                        {
                            roundsFlags.Add(currentRounds, 0);
                        }
                    }
                    if (toBacksight)
                    {
                        roundsFlags[currentRounds] |= 1;
                    }
                    if (toForesight)
                    {
                        roundsFlags[currentRounds] |= 2;
                    }
                }
                else
                {
                    // An orientation group starts when the orientation changes between consecutive
                    // candidates.
                    if (currentOrientation == null || rDTSObservation.Orientation.SerialNumber != currentOrientation.SerialNumber)
                    {
                        currentOrientation = rDTSObservation.Orientation;
                        orientationFlags.Add(rDTSObservation.Orientation.SerialNumber, 0);
                    }
                    if (toBacksight)
                    {
                        orientationFlags[rDTSObservation.Orientation.SerialNumber] |= 1;
                    }
                    if (toForesight)
                    {
                        orientationFlags[rDTSObservation.Orientation.SerialNumber] |= 2;
                    }
                }
            }
            var selected = new List<ITSObservation>[2];
            selected[0] = new List<ITSObservation>();
            selected[1] = new List<ITSObservation>();
            // Direction 0 selects toward the backsight and direction 1 toward the foresight.
            for (int direction = 0; direction < 2; direction++)
            {
                ITSObservation best = null;
                bool bestInBothDirections = false;
                bool bestHasDistance = false;
                bool bestIsMeanTurnedAngle = false;
                foreach (Tuple<ITSObservation, bool, bool> candidate in candidates)
                {
                    bool isToBacksight = candidate.Item2;
                    bool isToForesight = candidate.Item3;
                    if (direction == 0 && !isToBacksight)
                    {
                        continue;
                    }
                    if (direction == 1 && !isToForesight)
                    {
                        continue;
                    }
                    ITSObservation candidateObservation = candidate.Item1;
                    bool isMeanTurnedAngle;
                    bool inBothDirections;
                    if (candidateObservation is RDMeanTurnedAngle)
                    {
                        isMeanTurnedAngle = true;
                        inBothDirections = roundsFlags[GetRoundsSerial((RDMeanTurnedAngle)candidateObservation)] == 3;
                    }
                    else
                    {
                        isMeanTurnedAngle = false;
                        inBothDirections = orientationFlags[((RDTSObservation)candidateObservation).Orientation.SerialNumber] == 3;
                    }
                    bool hasDistance = !double.IsNaN(candidateObservation.SlopeDistance) && !double.IsNaN(candidateObservation.VtCircleReading)
                        && candidateObservation.ObservationUse == RDTSObservationUse.Normal;
                    // Candidates are ranked by three criteria in order: being in a group that
                    // observed both directions, having a normal slope distance with a vertical
                    // reading, and being a mean turned angle. A candidate replaces the selection
                    // when it is the first, or when it wins at the first criterion where it
                    // differs. A tie on all three leaves UseSingleMTA to choose between replacing
                    // and accumulating. For example, an angle-only candidate in a two-direction
                    // group beats an earlier one with a distance from a one-direction group.
                    bool isFirst = candidateObservation != null && best == null;
                    bool sameRank = (candidateObservation != null) == (best != null);
                    bool betterBothDirections = sameRank && inBothDirections && !bestInBothDirections;
                    sameRank &= inBothDirections == bestInBothDirections;
                    bool betterDistance = sameRank && hasDistance && !bestHasDistance;
                    sameRank &= hasDistance == bestHasDistance;
                    bool betterMeanTurnedAngle = sameRank && isMeanTurnedAngle && !bestIsMeanTurnedAngle;
                    sameRank &= isMeanTurnedAngle == bestIsMeanTurnedAngle;
                    bool replaceSingle = sameRank && UseSingleMTA;
                    bool accumulate = sameRank && !UseSingleMTA;
                    if (isFirst || betterBothDirections || betterDistance || betterMeanTurnedAngle || replaceSingle)
                    {
                        best = candidateObservation;
                        bestInBothDirections = inBothDirections;
                        bestHasDistance = hasDistance;
                        bestIsMeanTurnedAngle = isMeanTurnedAngle;
                        selected[direction].Clear();
                        selected[direction].Add(candidateObservation);
                    }
                    else if (accumulate)
                    {
                        selected[direction].Add(candidateObservation);
                    }
                }
            }
            for (int direction = 0; direction < 2; direction++)
            {
                // The readings of every selected observation are pooled; distances are averaged,
                // while target height and prism values come from the last normal reading
                // processed.
                int distanceCount = 0;
                int prismType = -1;
                double slopeDistance = 0.0;
                double edmDistance = 0.0;
                double targetHeight = double.NaN;
                double prismOffset = double.NaN;
                double prismConstant = double.NaN;
                bool isBackSight = false;
                var observationTypes = new List<RDTSObservationType>();
                var verticalReadings = new List<double>();
                var horizontalReadings = new List<RDTSObservation>();
                bool hasDistance = false;
                foreach (ITSObservation selectedObservation in selected[direction])
                {
                    hasDistance = !double.IsNaN(selectedObservation.SlopeDistance) && !double.IsNaN(selectedObservation.VtCircleReading)
                        && selectedObservation.ObservationUse == RDTSObservationUse.Normal;
                    foreach (RDTSObservation hzAngleObs in selectedObservation.HorizontalAngle.HzAngleForeReadings)
                    {
                        if (hzAngleObs.Status != RawDataStatus.Normal)
                        {
                            continue;
                        }
                        double hzCircleReading = hzAngleObs.HzCircleReading;
                        double vtCircleReading = hzAngleObs.VtCircleReading;
                        double readingDistance = hzAngleObs.SlopeDistance;
                        // Face 2 vertical readings are mirrored to 2π minus the reading so both
                        // faces average together; a Face 2 reading of 4.5 radians becomes about
                        // 1.7832.
                        if (hzAngleObs.ObservationType == RDTSObservationType.Face2)
                        {
                            vtCircleReading = 2.0 * System.Math.PI - vtCircleReading;
                        }
                        if (!double.IsNaN(hzCircleReading))
                        {
                            horizontalReadings.Add(hzAngleObs);
                        }
                        if (!double.IsNaN(vtCircleReading))
                        {
                            verticalReadings.Add(vtCircleReading);
                        }
                        if (!double.IsNaN(readingDistance))
                        {
                            slopeDistance += readingDistance;
                            edmDistance += hzAngleObs.EDMDistance;
                            distanceCount++;
                        }
                        isBackSight = hzAngleObs.IsBackSight;
                        if (!observationTypes.Contains(hzAngleObs.ObservationType))
                        {
                            observationTypes.Add(hzAngleObs.ObservationType);
                        }
                        targetHeight = ((TargetHeightObservation)(object)hzAngleObs).TargetHeight;
                        prismConstant = hzAngleObs.PrismConstant;
                        prismOffset = hzAngleObs.PrismOffset;
                        prismType = hzAngleObs.PrismType;
                    }
                }
                // The horizontal mean is taken with the setup's mean collimation error applied.
                double collimationError = reducer.ComputeMeanCollimationError(setup);
                double horizontalAngle = double.NaN;
                double verticalAngle = double.NaN;
                if (horizontalReadings.Count > 0)
                {
                    reducer.TryGetMeanHorizontalAngle(horizontalReadings, collimationError, out horizontalAngle);
                }
                if (verticalReadings.Count > 0)
                {
                    // An InvalidOperationException from the mean leaves the vertical angle NaN.
                    try
                    {
                        verticalAngle = Angle.AngleMeanValue(verticalReadings);
                    }
                    catch (System.InvalidOperationException)
                    {
                    }
                }
                // With no distance readings both distances are NaN.
                if (distanceCount > 0)
                {
                    slopeDistance /= distanceCount;
                    edmDistance /= distanceCount;
                }
                else
                {
                    edmDistance = slopeDistance = double.NaN;
                }
                // The observation type is Unknown when readings of more than one type were pooled,
                // and the use is AngleOnly when the last selected observation had no usable
                // distance; the two reading counts become MinimumRounds.
                var reduced = new DerivedTSObservation(isBackSight,
                    observationTypes.Count == 1 ? observationTypes[0] : RDTSObservationType.Unknown,
                    hasDistance ? RDTSObservationUse.Normal : RDTSObservationUse.AngleOnly,
                    prismConstant, prismOffset, prismType, targetHeight, setup, slopeDistance, edmDistance,
                    verticalAngle, horizontalAngle, distanceCount, verticalReadings.Count);
                if (direction == 0)
                {
                    backsight = reduced;
                }
                else if (direction == 1)
                {
                    foresight = reduced;
                }
            }
        }

        /// <summary>
        /// Computes the far end of a leg along the station's azimuth plus the forward observation's
        /// oriented angle, converted to a grid azimuth. Without fromPosition the leg runs from the
        /// station's position; with it the leg runs backwards from that position to compute the
        /// station itself. Lengths and heights come from the reducer's reduction of the forward and
        /// reciprocal observations, which needs the current estimate, so the loop repeats until the
        /// position settles. Lengths and azimuths are also stored on the observations, and a
        /// failure sets a code and returns null.
        /// </summary>
        private SurveyCoordinate ComputePosition(StationAdjustment station, SurveyCoordinate fromPosition,
            DerivedTSObservation forward, DerivedTSObservation reverse, double scale)
        {
            if (station == null || double.IsNaN(station.Azimuth))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoStationAzimuth;
                return null;
            }
            bool reversed = fromPosition != null;
            SurveyCoordinate origin = reversed ? fromPosition : station.Position;
            if (origin == null)
            {
                failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorPreviousStation;
                return null;
            }
            // At least one of the two observations must have an oriented angle.
            if ((forward == null || double.IsNaN(forward.OrientedAngle)) && (reverse == null || double.IsNaN(reverse.OrientedAngle)))
            {
                failureCode = TraverseAdjustmentFailureCodes.NoMeasurementsToNextPoint;
                return null;
            }
            ITransformer transformer = reducer.Transformer.ITransformer;
            double coordinateAzimuth = Angle.WholeCircle(station.Azimuth + forward.OrientedAngle);
            double gridAzimuth = transformer.CoordinateAzimuthToGridAzimuth(coordinateAzimuth);
            if (double.IsNaN(gridAzimuth))
            {
                failureCode = TraverseAdjustmentFailureCodes.CannotFindForesightAzimuth;
                return null;
            }
            var position = new SurveyCoordinate(reducer.Transformer.ITransformer);
            int iterations = 0;
            CoordComponentType componentsSet = CoordComponentType.None;
            double horizontalLength = double.NaN;
            double verticalLength = double.NaN;
            if (forward != null)
            {
                // The measured values are cleared so a reduction that produces nothing leaves NaN
                // rather than a value from an earlier pass.
                forward.MeasuredLength = forward.HeightDifference = double.NaN;
            }
            if (reverse != null)
            {
                reverse.MeasuredLength = reverse.HeightDifference = double.NaN;
            }
            while (true)
            {
                double previousNorthing = position.Northing4;
                double previousEasting = position.Easting4;
                // A direction takes part only when its MinimumRounds is above zero, meaning it has
                // at least one distance and one vertical reading.
                if (forward != null && forward.MinimumRounds > 0)
                {
                    // The first argument is always the end where the observing setup stands: for
                    // the forward observation that is the station, which in reversed mode is the
                    // new position; the reciprocal observation is made from the other end, so its
                    // order is the opposite.
                    if (reversed)
                    {
                        reducer.ComputeGridAndElevation(position, origin, forward, out forward.MeasuredLength, out forward.HeightDifference);
                    }
                    else
                    {
                        reducer.ComputeGridAndElevation(origin, position, forward, out forward.MeasuredLength, out forward.HeightDifference);
                    }
                }
                if (reverse != null && reverse.MinimumRounds > 0)
                {
                    if (reversed)
                    {
                        reducer.ComputeGridAndElevation(origin, position, reverse, out reverse.MeasuredLength, out reverse.HeightDifference);
                    }
                    else
                    {
                        reducer.ComputeGridAndElevation(position, origin, reverse, out reverse.MeasuredLength, out reverse.HeightDifference);
                    }
                }
                bool hasForward = forward != null && !double.IsNaN(forward.MeasuredLength);
                bool hasReverse = reverse != null && !double.IsNaN(reverse.MeasuredLength);
                if (hasForward && hasReverse)
                {
                    // With both directions the length is their mean, and the height difference is
                    // forward minus reverse, since the reciprocal height is measured the other
                    // way. With UseWeightedAverage and rounds of 2 and 4 the weights are 1/3 and
                    // 2/3. With equal weights, forward 1.20 and reverse -1.22 give 0.5 × 1.20 +
                    // 0.5 × 1.22 = 1.21.
                    double forwardWeight = 0.5;
                    double reverseWeight = 0.5;
                    if (UseWeightedAverage)
                    {
                        double totalRounds = forward.MinimumRounds + reverse.MinimumRounds;
                        forwardWeight = forward.MinimumRounds / totalRounds;
                        reverseWeight = reverse.MinimumRounds / totalRounds;
                    }
                    horizontalLength = forwardWeight * forward.MeasuredLength + reverseWeight * reverse.MeasuredLength;
                    verticalLength = forwardWeight * forward.HeightDifference - reverseWeight * reverse.HeightDifference;
                }
                else if (hasForward)
                {
                    horizontalLength = forward.MeasuredLength;
                    verticalLength = forward.HeightDifference;
                }
                else if (hasReverse)
                {
                    horizontalLength = reverse.MeasuredLength;
                    // A reciprocal-only height difference is negated so it runs in the forward
                    // direction.
                    verticalLength = -reverse.HeightDifference;
                }
                if (double.IsNaN(horizontalLength))
                {
                    failureCode = TraverseAdjustmentFailureCodes.ReductionToEllipsoidFailed;
                    return null;
                }
                // Every call in this class passes a scale of 1.0.
                double length = horizontalLength * scale;
                // In reversed mode the leg is subtracted from the origin, since the origin is then
                // the far end.
                double sign = reversed ? -1 : 1;
                if (position.SetHorizontal(origin.Easting4 + sign * (System.Math.Cos(gridAzimuth) * length),
                    origin.Northing4 + sign * (System.Math.Sin(gridAzimuth) * length), CoordQuality.Computed))
                {
                    componentsSet |= CoordComponentType.Horizontal;
                }
                // Elevation is set only when the origin has one and a height difference exists;
                // otherwise the vertical length is reported as NaN.
                if (origin.HasElevation && !double.IsNaN(verticalLength))
                {
                    if (position.SetElevation(origin.Elevation + sign * verticalLength, CoordQuality.Computed))
                    {
                        componentsSet |= CoordComponentType.Elevation;
                    }
                }
                else
                {
                    verticalLength = double.NaN;
                }
                iterations++;
                // The pass count is checked before the convergence test, so a fifth pass always
                // fails. The loop ends successfully only when a pass moves northing and easting by
                // no more than 0.001 from a previous pass that had values. For example, a second
                // pass that moves the point by 0.0004 ends the loop.
                if (iterations == 5)
                {
                    failureCode = TraverseAdjustmentFailureCodes.ReductionConvergenceError;
                    return null;
                }
                if (!double.IsNaN(previousNorthing) && !double.IsNaN(previousEasting)
                    && !(System.Math.Abs(previousNorthing - position.Northing4) > 0.001)
                    && !(System.Math.Abs(previousEasting - position.Easting4) > 0.001))
                {
                    break;
                }
            }
            // The final lengths and grid azimuth go into the raw or adjusted slot according to
            // isAdjusted, and the reciprocal observation receives the same leg values.
            if (forward != null)
            {
                forward.HorizontalLength = horizontalLength;
                forward.VerticalLength = verticalLength;
                if (isAdjusted)
                {
                    forward.AdjustedAzimuth = gridAzimuth;
                }
                else
                {
                    forward.RawAzimuth = gridAzimuth;
                }
            }
            if (reverse != null)
            {
                reverse.HorizontalLength = horizontalLength;
                reverse.VerticalLength = verticalLength;
                if (isAdjusted)
                {
                    reverse.AdjustedAzimuth = gridAzimuth;
                }
                else
                {
                    reverse.RawAzimuth = gridAzimuth;
                }
            }
            if (componentsSet != CoordComponentType.None)
            {
                return position;
            }
            failureCode = TraverseAdjustmentFailureCodes.UnexpectedErrorComputedPosition;
            return null;
        }

        /// <summary>
        /// A reduced observation made by ReduceObservations. Its measured values are fixed at
        /// construction, its public fields hold results written by ComputePosition, and
        /// OrientationCorrection holds the angular correction. It has no horizontal angle readings,
        /// and its quality and status always report normal.
        /// </summary>
        private class DerivedTSObservation : ITSObservation
        {
            private readonly bool isBackSight;
            private readonly RDTSObservationType observationType;
            private readonly RDTSObservationUse observationUse;
            private readonly double prismConstant;
            private readonly double prismOffset;
            private readonly double targetHeight;
            private readonly int prismType;
            private readonly RDTotalStation station;
            private readonly double slopeDistance;
            private readonly double edmDistance;
            private readonly double vtCircleReading;
            private readonly double horizontalAngle;
            private double orientationCorrection;
            private readonly int distanceCount;
            private readonly int verticalCount;
            /// <summary>
            /// The raw and adjusted azimuths are grid azimuths from ComputePosition's raw and
            /// adjusted passes. HorizontalLength and VerticalLength are the combined leg values,
            /// and MeasuredLength and HeightDifference are this observation's own reduced values.
            /// </summary>
            public double RawAzimuth;
            public double AdjustedAzimuth;
            public double HorizontalLength;
            public double VerticalLength;
            public double MeasuredLength;
            public double HeightDifference;

            public DerivedTSObservation(bool isBackSight, RDTSObservationType observationType, RDTSObservationUse observationUse,
                double prismConstant, double prismOffset, int prismType, double targetHeight, RDTotalStation station,
                double slopeDistance, double edmDistance, double vtCircleReading, double horizontalAngle, int distanceCount, int verticalCount)
            {
                this.isBackSight = isBackSight;
                this.observationType = observationType;
                this.observationUse = observationUse;
                this.prismConstant = prismConstant;
                this.prismOffset = prismOffset;
                this.prismType = prismType;
                this.targetHeight = targetHeight;
                this.station = station;
                this.slopeDistance = slopeDistance;
                this.edmDistance = edmDistance;
                this.vtCircleReading = vtCircleReading;
                this.horizontalAngle = horizontalAngle;
                orientationCorrection = 0.0;
                this.distanceCount = distanceCount;
                this.verticalCount = verticalCount;
                HorizontalLength = double.NaN;
                VerticalLength = double.NaN;
                MeasuredLength = double.NaN;
                HeightDifference = double.NaN;
            }

            public IHorizontalAngle HorizontalAngle => null;

            /// <summary>
            /// The oriented angle includes the distributed correction, so every computation that
            /// reads it sees the corrected angle once DistributeAngularMisclosure has run.
            /// </summary>
            public double OrientedAngle => horizontalAngle + orientationCorrection;

            public double OrientationCorrection
            {
                get { return orientationCorrection; }
                set { orientationCorrection = value; }
            }

            public bool IsBackSight => isBackSight;

            public RDTSObservationType ObservationType => observationType;

            public RDTSObservationUse ObservationUse => observationUse;

            public double PrismConstant => prismConstant;

            public double PrismOffset => prismOffset;

            public int PrismType => prismType;

            public ObservationQuality Quality => ObservationQuality.Normal;

            public double SlopeDistance => slopeDistance;

            public double EdmDistance => edmDistance;

            public RawDataStatus Status => RawDataStatus.Normal;

            public RDTotalStation TSStation => station;

            public double TargetHeight => targetHeight;

            public double VtCircleReading => vtCircleReading;

            /// <summary>
            /// The smaller of the vertical and distance reading counts: with 3 distances and 2
            /// vertical readings it is 2. It is zero when either kind is missing, which keeps the
            /// observation out of the grid reduction in ComputePosition.
            /// </summary>
            public int MinimumRounds => System.Math.Min(verticalCount, distanceCount);
        }

        /// <summary>
        /// Working state of one slot in the station array. Slots with a setup reduce their
        /// observations toward their neighbours when constructed, and the sight slots normally have
        /// neither setup nor observations. Position is the working coordinate that passes and
        /// adjustments overwrite, EstimatedPosition is what the preceding leg computed, and
        /// DerivedPosition is the pre-adjustment coordinate kept for reports.
        /// </summary>
        private class StationAdjustment
        {
            private readonly TraverseAdjustmentCalculator owner;
            public readonly RDTotalStation Setup;
            public readonly Point Point;
            public readonly DerivedTSObservation BacksightObservation;
            public readonly DerivedTSObservation ForesightObservation;
            /// <summary>
            /// HasPosition and HasAzimuth are set once by InitializeStations and mark the values
            /// that every pass keeps.
            /// </summary>
            public bool HasPosition;
            public bool HasAzimuth;
            public SurveyCoordinate EstimatedPosition;
            public SurveyCoordinate Position;
            public SurveyCoordinate DerivedPosition;
            public double Azimuth;
            public TraverseOrientationSource OrientationSource;

            public StationAdjustment(TraverseAdjustmentCalculator owner, RDTotalStation setup, Point point, Point backsightPoint, Point foresightPoint)
            {
                this.owner = owner;
                Setup = setup;
                Point = point;
                if (setup != null)
                {
                    // The neighbouring points passed in decide which observations count as
                    // backsight and which as foresight.
                    this.owner.ReduceObservations(Setup, backsightPoint, foresightPoint, out BacksightObservation, out ForesightObservation);
                }
                else
                {
                    BacksightObservation = ForesightObservation = null;
                }
                AngularCorrection = 0.0;
                EstimatedPosition = null;
                Position = null;
                DerivedPosition = null;
                Azimuth = double.NaN;
                OrientationSource = TraverseOrientationSource.Backsight;
                HasAzimuth = HasPosition = false;
            }

            /// <summary>
            /// The correction lives on the foresight observation, so it reaches OrientedAngle
            /// directly; without a foresight observation it reads NaN and writes are ignored.
            /// </summary>
            public double AngularCorrection
            {
                get
                {
                    if (ForesightObservation != null)
                    {
                        return ForesightObservation.OrientationCorrection;
                    }
                    return double.NaN;
                }
                set
                {
                    if (ForesightObservation != null)
                    {
                        ForesightObservation.OrientationCorrection = value;
                    }
                }
            }

            /// <summary>
            /// Angle turned from the backsight to the foresight, wrapped into a whole circle and
            /// including any angular correction; it is NaN without a setup or when either angle is
            /// NaN. For a backsight angle of 0.5 and a foresight angle of 3.6 it is 3.1.
            /// </summary>
            public double TurnedAngle
            {
                get
                {
                    if (Setup == null)
                    {
                        return double.NaN;
                    }
                    if (double.IsNaN(BacksightObservation.OrientedAngle) || double.IsNaN(ForesightObservation.OrientedAngle))
                    {
                        return double.NaN;
                    }
                    return Angle.WholeCircle(ForesightObservation.OrientedAngle - BacksightObservation.OrientedAngle);
                }
            }
        }
	}
}
