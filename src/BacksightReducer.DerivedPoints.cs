/*
 * Computes derived points as simple means of their referenced points and defines the small helper
 * types that the backsight reduction uses. ComputeDerivedPoints walks the project's average-point
 * collection and averages the enabled references of each one, horizontal and vertical parts
 * separately. The references come from points already held by the reducer, or else from the
 * project concordance. It records the mean and each contributing reference as computation events.
 * Output points whose derived components change are then recomputed in one ComputeWithEvents call.
 * BoundsCalculator counts fixed plan, height and ellipsoid-height stations, RawDataEntry pairs a
 * station with its point, and PointAccumulator holds the running means, qualities and events for a
 * sideshot calculation method.
 */
using CompactFrameworkFakeUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Optical;
using Brimeto.Geodetic.Reductions;
using Brimeto.SCS900.Resources;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.COGO;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.Results.Features;
using Brimeto.Vce.Data.SCS;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.ForeignCad.OEM;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Interfaces.ForeignCad;
using Brimeto.Vce.Units;
using Brimeto.WinCE;

using Brimeto.SCS900.Data.VclData;

    internal partial class BacksightReducer
    {
        /// <summary>
        /// Starting quality for both running maxima in ComputeDerivedPoints. A reference only
        /// changes the result when its quality value is larger, so the mean's quality is the
        /// largest of this value and the qualities of all references that have the component.
        /// </summary>
        private const CoordQuality AverageInitialQuality = (CoordQuality)4000;

        /// <summary>
        /// Returns true only when at least one output point was recomputed. Output points listed in
        /// PrimaryEntries are skipped, but a point is still created for any output serial that is
        /// unknown to FindPoint and to both entry tables.
        /// </summary>
        internal bool ComputeDerivedPoints()
        {
            Dictionary<uint, CoordinateComponent> updatedPoints = new Dictionary<uint, CoordinateComponent>();
            List<ICompengineEvent> events = new List<ICompengineEvent>();
            AveragePointCollection averagePoints = AveragePointCollection.ProvideAveragePointCollection((IProject)this.compEngine.Project);
            IConcordanceAccess concordance = this.compEngine.Project.Concordance;
            // The enumerator is walked by hand so that the finally block can dispose it if it
            // turns out to be disposable.
            IEnumerator enumerator = averagePoints.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    AveragePoint averagePoint = (AveragePoint)enumerator.Current;
                    uint serialNumber = averagePoint.OutputPoint.SerialNumber;
                    CoordinateComponent point = this.FindPoint(serialNumber);
                    // A new component is built and registered only when the serial is unknown in
                    // every place. This keeps an existing point or an entry-table point from being
                    // duplicated.
                    if (point == null && !this.SecondaryEntries.ContainsKey(serialNumber) && !this.PrimaryEntries.ContainsKey(serialNumber))
                    {
                        point = new CoordinateComponent(serialNumber, this.compEngine.GetDefaultLabel(serialNumber), this.Transformer.ITransformer, this.PointStore);
                        this.RegisterUpdatedPoint(point);
                    }
                    if (this.PrimaryEntries.ContainsKey(serialNumber))
                    {
                        continue;
                    }
                    // Per average point: the references dictionary keys each reference serial to
                    // the coordinate it contributed, so a reference with both components is
                    // recorded once. The sums, counts and variances are kept separately for the
                    // horizontal and vertical parts.
                    Dictionary<uint, ResultCoordinate> references = new Dictionary<uint, ResultCoordinate>();
                    double[] horizontalSum = new double[2];
                    double elevationSum = 0.0;
                    float horizontalVariance = 0f;
                    float elevationVariance = 0f;
                    int horizontalCount = 0;
                    int elevationCount = 0;
                    CoordComponentType componentTypes = 0;
                    CoordQuality horizontalQuality = AverageInitialQuality;
                    CoordQuality elevationQuality = AverageInitialQuality;
                    foreach (uint referenceSerial in averagePoint.GetEnabledReferencedPointsSerial())
                    {
                        CoordinateComponent reference = this.FindPoint(referenceSerial);
                        if (reference != null)
                        {
                            if (reference.HasComponent(CoordComponentType.Horizontal))
                            {
                                // Keeps the largest horizontal quality value among the references
                                // seen so far.
                                if (reference.HorizontalQuality > horizontalQuality)
                                {
                                    horizontalQuality = reference.HorizontalQuality;
                                }
                                double[] position = reference.GetPosition(new CoordComponentType[]
                                {
                                    CoordComponentType.Horizontal
                                });
                                horizontalSum[0] += position[0];
                                horizontalSum[1] += position[1];
                                // Squares of the standard deviations are summed here and later
                                // scaled by 1/n² to give the standard deviation of the mean.
                                horizontalVariance += reference.HorizontalStdDev * reference.HorizontalStdDev;
                                horizontalCount++;
                                // The first component that a reference supplies records its
                                // coordinate, and the vertical branch below then finds the key
                                // already present.
                                if (!references.ContainsKey(referenceSerial))
                                {
                                    references.Add(referenceSerial, reference.BuildCoordinate());
                                }
                            }
                            if (reference.HasComponent(CoordComponentType.Vertical))
                            {
                                if (reference.ElevationQuality > elevationQuality)
                                {
                                    elevationQuality = reference.ElevationQuality;
                                }
                                double[] verticalPosition = reference.GetPosition(new CoordComponentType[]
                                {
                                    CoordComponentType.Vertical
                                });
                                elevationSum += verticalPosition[0];
                                elevationVariance += reference.ElevationStdDev * reference.ElevationStdDev;
                                elevationCount++;
                                if (!references.ContainsKey(referenceSerial))
                                {
                                    references.Add(referenceSerial, reference.BuildCoordinate());
                                }
                            }
                        }
                        else
                        {
                            // A reference unknown to the reducer is read from the concordance. Any
                            // Recomputed coordinates are removed from the stored point first, so
                            // GetPosition returns a coordinate of another kind.
                            Brimeto.Vce.Coordinates.Point storedPoint = (Brimeto.Vce.Coordinates.Point)concordance[referenceSerial];
                            storedPoint.RemoveCoordinatesByType(typeof(Recomputed));
                            ICoordinate coordinate;
                            CoordQuality storedHorizontalQuality;
                            CoordQuality storedElevationQuality;
                            CoordQuality storedEllipsHeightQuality;
                            storedPoint.GetPosition(out coordinate, out storedHorizontalQuality, out storedElevationQuality, out storedEllipsHeightQuality);
                            ResultCoordinate resultCoordinate = coordinate as ResultCoordinate;
                            if (resultCoordinate != null)
                            {
                                Point3D storedPosition = resultCoordinate.Position;
                                if (resultCoordinate.HasHorizontal)
                                {
                                    if (storedHorizontalQuality > horizontalQuality)
                                    {
                                        horizontalQuality = storedHorizontalQuality;
                                    }
                                    // Stored Y goes into the first horizontal sum and X into the
                                    // second. Stored references raise the count but add nothing to
                                    // the variance sums, so they lower the averaged standard
                                    // deviation.
                                    horizontalSum[0] += storedPosition.Y;
                                    horizontalSum[1] += storedPosition.X;
                                    horizontalCount++;
                                    if (!references.ContainsKey(referenceSerial))
                                    {
                                        references.Add(referenceSerial, resultCoordinate);
                                    }
                                }
                                if (resultCoordinate.HasElevation)
                                {
                                    if (storedElevationQuality > elevationQuality)
                                    {
                                        elevationQuality = storedElevationQuality;
                                    }
                                    elevationSum += storedPosition.Z;
                                    elevationCount++;
                                    if (!references.ContainsKey(referenceSerial))
                                    {
                                        references.Add(referenceSerial, resultCoordinate);
                                    }
                                }
                            }
                        }
                    }
                    // A NaN in either sum drops the horizontal component entirely, even when other
                    // references were valid.
                    if (horizontalCount > 0)
                    {
                        if (!double.IsNaN(horizontalSum[0]))
                        {
                            if (!double.IsNaN(horizontalSum[1]))
                            {
                                double horizontalFactor = 1.0 / (double)horizontalCount;
                                horizontalSum[0] *= horizontalFactor;
                                horizontalSum[1] *= horizontalFactor;
                                // Example: two references with standard deviations 0.03 and 0.04
                                // give a variance sum of 0.0025. Times (1/2)² this is 0.000625,
                                // and the square root gives 0.025.
                                horizontalVariance = (float)Math.Sqrt((double)(horizontalVariance * horizontalFactor * horizontalFactor));
                                componentTypes |= CoordComponentType.Horizontal;
                            }
                        }
                    }
                    if (elevationCount > 0)
                    {
                        if (!double.IsNaN(elevationSum))
                        {
                            double elevationFactor = 1.0 / (double)elevationCount;
                            elevationSum *= elevationFactor;
                            elevationVariance = (float)Math.Sqrt((double)(elevationVariance * elevationFactor * elevationFactor));
                            componentTypes |= CoordComponentType.Vertical;
                        }
                    }
                    // Only the components that survived the count and NaN checks are set on the
                    // mean coordinate.
                    SurveyCoordinate mean = new SurveyCoordinate(this.transformer.ITransformer);
                    if ((componentTypes & CoordComponentType.Horizontal) != 0)
                    {
                        mean.SetHorizontal(horizontalSum[0], horizontalSum[1], horizontalQuality, horizontalVariance);
                    }
                    if ((componentTypes & CoordComponentType.Vertical) != 0)
                    {
                        mean.SetElevation(elevationSum, elevationQuality, elevationVariance);
                    }
                    // A nonzero result means the mean changes components of the output point. That
                    // point is then queued for recomputation with its event, and the event is
                    // flagged true.
                    CoordComponentType derivedTypes = point.ComputeComponentTypes(mean);
                    if (derivedTypes != 0)
                    {
                        PointDerivedFromSimpleMean meanEvent = new PointDerivedFromSimpleMean(point.PointNumber, mean.BuildCoordinate(), derivedTypes, new List<uint>(references.Keys), true);
                        this.AddEvent(meanEvent);
                        updatedPoints.Add(point.PointNumber, point);
                        events.Add(meanEvent);
                    }
                    else if (componentTypes != 0)
                    {
                        PointDerivedFromSimpleMean meanEvent = new PointDerivedFromSimpleMean(point.PointNumber, mean.BuildCoordinate(), componentTypes, new List<uint>(references.Keys), false);
                        this.AddEvent(meanEvent);
                    }
                    // One PointDerivedFromPoint event is logged per contributing reference, with
                    // the components that reference's coordinate carries.
                    foreach (uint referenceSerial in references.Keys)
                    {
                        ResultCoordinate referenceCoordinate = references[referenceSerial];
                        this.AddEvent(new PointDerivedFromPoint(point.PointNumber, referenceCoordinate, referenceCoordinate.CoordComponentTypesCombined, RawDataStatus.kEmpty, referenceSerial, false));
                    }
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            // All queued points are recomputed together with their mean events after the loop, not
            // one at a time inside it.
            if (updatedPoints.Count > 0)
            {
                this.ComputeWithEvents(updatedPoints, events);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An observation qualifies only if it is not a backsight, its status is kEmpty and its
        /// horizontal circle reading is a number.
        /// </summary>
        private static bool IsValidObservation(RDTSObservation observation)
        {
            return !observation.IsBackSight && observation.Status == RawDataStatus.kEmpty && !double.IsNaN(observation.HzCircleReading);
        }

        /// <summary>
        /// Counts stations by kind of fixed coordinate. The cached counts from RefreshCounts can be
        /// compared with a fresh count to tell whether a computation pass changed which stations
        /// are fixed.
        /// </summary>
        private sealed class BoundsCalculator
        {
            internal BoundsCalculator(Dictionary<uint, CoordinateComponent> points)
            {
                // Keeps the dictionary's live Values view, not a copy, so later counts see points
                // added to or changed in that dictionary.
                this.stations = points.Values;
                this.RefreshCounts();
            }

            /// <summary>
            /// A plan station has a known horizontal position. A height station has an elevation
            /// that is not enabled, and a vertical station has a known ellipsoid height that is not
            /// enabled. One point can add to all three counts, and an empty collection gives zero
            /// for each.
            /// </summary>
            internal static void CountStations(ICollection points, out int planCount, out int heightCount, out int verticalCount)
            {
                planCount = (heightCount = (verticalCount = 0));
                IEnumerator enumerator = points.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        CoordinateComponent point = (CoordinateComponent)enumerator.Current;
                        if (point.IsHorizontalKnown)
                        {
                            planCount++;
                        }
                        if (point.HasElevation && !point.ElevationEnabled)
                        {
                            heightCount++;
                        }
                        if (point.EllipsHeightKnown && !point.EllipsHeightEnabled)
                        {
                            verticalCount++;
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            /// <summary>
            /// Stores the current counts as the baseline that AllCountsZero and CountsChanged
            /// compare against.
            /// </summary>
            internal void RefreshCounts()
            {
                BacksightReducer.BoundsCalculator.CountStations(this.stations, out this.planCount, out this.heightCount, out this.verticalCount);
            }

            internal bool AllCountsZero
            {
                get
                {
                    // Reads only the cached counts, so it reflects the last RefreshCounts call,
                    // not the current state of the stations.
                    return this.planCount == 0 && this.heightCount == 0 && this.verticalCount == 0;
                }
            }

            internal bool CountsChanged
            {
                get
                {
                    // Recounts without updating the cache, so this returns true again on every
                    // read until RefreshCounts is called.
                    ICollection collection = this.stations;
                    int currentPlanCount;
                    int currentHeightCount;
                    int currentVerticalCount;
                    BacksightReducer.BoundsCalculator.CountStations(collection, out currentPlanCount, out currentHeightCount, out currentVerticalCount);
                    return currentPlanCount != this.planCount || currentHeightCount != this.heightCount || currentVerticalCount != this.verticalCount;
                }
            }

            /// <summary>
            /// Recounts on every read and returns the current plan count, ignoring the cached
            /// value.
            /// </summary>
            internal int FirstCount
            {
                get
                {
                    int currentPlanCount;
                    int currentHeightCount;
                    int currentVerticalCount;
                    BacksightReducer.BoundsCalculator.CountStations(this.stations, out currentPlanCount, out currentHeightCount, out currentVerticalCount);
                    return currentPlanCount;
                }
            }

            private ICollection stations;

            private int planCount;

            private int heightCount;

            private int verticalCount;
        }

        /// <summary>
        /// Read-only pairing of a raw-data station with the coordinate component it belongs to.
        /// Both references are fixed at construction.
        /// </summary>
        internal class RawDataEntry
        {
            public RawDataEntry(RDStationBase station, CoordinateComponent point)
            {
                this.station = station;
                this.point = point;
            }

            public RDStationBase Station
            {
                get
                {
                    return this.station;
                }
            }

            public CoordinateComponent Point
            {
                get
                {
                    return this.point;
                }
            }

            private RDStationBase station;

            private CoordinateComponent point;
        }

        /// <summary>
        /// Plain field holder: two coordinates, the component types taken from each, and a quality.
        /// </summary>
        private class PointComponents
        {
            public ICoordinate firstCoordinate;

            public ICoordinate secondCoordinate;

            public List<CoordComponentType> firstComponents;

            public List<CoordComponentType> secondComponents;

            public CoordQuality quality;
        }

        private partial class PointAccumulator
        {
            /// <summary>
            /// Quality given to the running elevation, ellipsoid-height and combined accumulators
            /// on Reset. It differs from the unset value below, which is used for the best-quality
            /// fields.
            /// </summary>
            private const CoordQuality AccumulatorResetQuality = (CoordQuality)9000;

            private const CoordQuality AccumulatorUnsetQuality = (CoordQuality)9001;

            /// <summary>
            /// The lists are created once here and only cleared afterwards. Reset must run after
            /// they exist, because it clears them.
            /// </summary>
            public PointAccumulator(SideshotCalculationMethod method)
            {
                this.calculationMethod = method;
                this.derivations = new List<DerivationRecord>();
                this.elevationEvents = new List<ICompengineEvent>();
                this.ellipsHeightEvents = new List<ICompengineEvent>();
                this.combinedEvents = new List<ICompengineEvent>();
                this.Reset();
            }

            public bool IsAdjustedMethod
            {
                get
                {
                    // True for HorizontalAndVertical and InverseAndHorizontalAndVertical, so the
                    // combined method counts as both adjusted and weighted.
                    return this.calculationMethod == SideshotCalculationMethod.HorizontalAndVertical || this.calculationMethod == SideshotCalculationMethod.InverseAndHorizontalAndVertical;
                }
            }

            public bool IsWeightedMethod
            {
                get
                {
                    // True for Inverse and InverseAndHorizontalAndVertical.
                    return this.calculationMethod == SideshotCalculationMethod.Inverse || this.calculationMethod == SideshotCalculationMethod.InverseAndHorizontalAndVertical;
                }
            }

            /// <summary>
            /// Returns the accumulator to its freshly constructed state. It clears the flag and
            /// derivations, sets every variance type to kPPM, empties all three event lists,
            /// rebuilds the three means and sets the best qualities to the unset value.
            /// </summary>
            public void Reset()
            {
                this.flagged = false;
                this.derivations.Clear();
                this.horizontalVariance = VarianceType.kPPM;
                this.elevationVarianceType = VarianceType.kPPM;
                this.combinedVariance = VarianceType.kPPM;
                this.ResetHorizontal(AccumulatorResetQuality);
                this.ResetCombined(AccumulatorResetQuality);
                this.ResetVertical(AccumulatorResetQuality);
                this.bestHorizontalQuality = AccumulatorUnsetQuality;
                this.bestElevationQuality = AccumulatorUnsetQuality;
                this.bestEllipsHeightQuality = AccumulatorUnsetQuality;
            }

            /// <summary>
            /// Despite its name, this clears the elevation events, sets the elevation quality and
            /// starts a new one-dimensional elevation mean.
            /// </summary>
            private void ResetHorizontal(CoordQuality quality)
            {
                this.elevationEvents.Clear();
                this.elevationQuality = quality;
                this.elevationMean = new WeightedMean(1);
            }

            /// <summary>
            /// Clears the ellipsoid-height events, sets their quality and starts a new
            /// one-dimensional mean.
            /// </summary>
            private void ResetVertical(CoordQuality quality)
            {
                this.ellipsHeightEvents.Clear();
                this.ellipsHeightQuality = quality;
                this.ellipsHeightMean = new WeightedMean(1);
            }

            /// <summary>
            /// The combined mean is two-dimensional, unlike the one-dimensional elevation and
            /// ellipsoid-height means.
            /// </summary>
            private void ResetCombined(CoordQuality quality)
            {
                this.combinedEvents.Clear();
                this.combinedQuality = quality;
                this.combinedMean = new WeightedMean(2);
            }

            private bool flagged;

            private SideshotCalculationMethod calculationMethod;

            private List<DerivationRecord> derivations;

            /// <summary>
            /// Variance type for the horizontal part. Unlike the fields below, it has no matching
            /// mean or event list in this class.
            /// </summary>
            private VarianceType horizontalVariance;

            private VarianceType elevationVarianceType;

            private VarianceType combinedVariance;

            /// <summary>
            /// Events behind the current elevation mean, cleared together with it by
            /// ResetHorizontal.
            /// </summary>
            private List<ICompengineEvent> elevationEvents;

            private List<ICompengineEvent> ellipsHeightEvents;

            private List<ICompengineEvent> combinedEvents;

            private WeightedMean elevationMean;

            private WeightedMean ellipsHeightMean;

            private WeightedMean combinedMean;

            private CoordQuality elevationQuality;

            private CoordQuality ellipsHeightQuality;

            private CoordQuality combinedQuality;

            /// <summary>
            /// The best-quality fields start at the unset value after every Reset and are held
            /// apart from the running qualities above.
            /// </summary>
            private CoordQuality bestElevationQuality;

            private CoordQuality bestEllipsHeightQuality;

            private CoordQuality bestHorizontalQuality;
        }
    }
