/*
 * Turns a project's point coordinates and the computation results into point-derivation events,
 * and re-checks tolerances over those events. Each method first regroups this.Events through
 * PointDerivationEvent.RemovePDEOverhead into a table keyed by point serial number, whose values
 * are lists of derivation events. DeriveProjectPoints works out which GPS components each project
 * point still lacks from its resultant events. It then asks a CoordinateManager which coordinates
 * can supply them, and either adds events for stored coordinates or promotes matching events and
 * recomputes the point. DeriveFromProjectCoordinates adds events for snap-in coordinates not yet
 * referenced, and RecomputeAll and RecomputeWithProgress hand the grouped events to
 * CheckPointTolerances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Core.Components;
using Brimeto.SCS900.Data.VclData;

internal partial class BacksightReducer
{
    /// <summary>
    /// Runs in two passes. The first maps each project Point to the CoordComponentType flags it
    /// still needs; the second, driven by a ProgressLoop sized to that map, finds sources for those
    /// flags and records events. Events added in the second pass are created with their last
    /// argument true.
    /// </summary>
    private void DeriveProjectPoints(ProgressState state, double total, Project project)
    {
        Point point;
        // Keyed by Point objects, not serial numbers. A point whose three GPS components are all
        // covered is never added, so it costs no progress step.
        Hashtable datesToCoordComponentTypes = new Hashtable();
        Hashtable eventsByPoint = PointDerivationEvent.RemovePDEOverhead(this.Events);
        foreach (Point projectPoint in PointCollection.ProvidePointCollection(project))
        {
            // Hashtable returns null for a missing key, so a point with no derivation events at
            // all lands here.
            if (eventsByPoint[projectPoint.SerialNumber] == null)
            {
                // A point with no events needs every component of the local grid type.
                datesToCoordComponentTypes[projectPoint] = CoordType.GridNEEHlocal.CoordComponentTypes;
            }
            else
            {
                CoordComponentType coveredComponents = CoordComponentType.None;
                CoordComponentType missingComponents = CoordComponentType.None;
                PointDerivationEvent derivationEvent;
                IEnumerator enumerator2 = ((ArrayList)eventsByPoint[projectPoint.SerialNumber]).GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    derivationEvent = (PointDerivationEvent)enumerator2.Current;
                    // Only resultant events count as already covered: a derivation that added
                    // nothing to the point leaves its components to the stored coordinates.
                    if (derivationEvent.IsResultant)
                    {
                        coveredComponents |= derivationEvent.ComputedComponents;
                    }
                }
                // Example: resultant events covering Gps and GpsHeight leave missingComponents as
                // GpsEllipsHeight alone; covering all three leaves None, and the point is skipped
                // at the check below.
                if ((CoordComponentType.Gps & coveredComponents) == CoordComponentType.None)
                {
                    missingComponents |= CoordComponentType.Gps;
                }
                if ((CoordComponentType.GpsEllipsHeight & coveredComponents) == CoordComponentType.None)
                {
                    missingComponents |= CoordComponentType.GpsEllipsHeight;
                }
                if ((CoordComponentType.GpsHeight & coveredComponents) == CoordComponentType.None)
                {
                    missingComponents |= CoordComponentType.GpsHeight;
                }
                if (missingComponents != CoordComponentType.None)
                {
                    datesToCoordComponentTypes[projectPoint] = missingComponents;
                }
            }
        }
        using (ProgressLoop loop = new ProgressLoop(state, total, datesToCoordComponentTypes.Count))
        {
            foreach (DictionaryEntry entry in datesToCoordComponentTypes)
            {
                CoordComponentType[] types;
                Hashtable sources;
                ICoordinate coordinate;
                CoordinateCollection coordinates;
                Recomputed incoming;
                SurveyCoordinate builder;
                point = (Point)entry.Key;
                // Advances once per entry before any work, so entries that end up producing no
                // event still count toward progress.
                loop.Move();
                CoordComponentType value = (CoordComponentType)entry.Value;
                // SplitCombinedComponentType breaks the combined flags into the array of
                // individual types requested from the manager below.
                types = Component.SplitCombinedComponentType(value);
                sources = new Hashtable();
                incoming = (Recomputed)this.ComputationResults.ComputedPoints[point.SerialNumber];
                // Exclude and Add act on the Clone result rather than on point.Coordinates.
                // Recomputed entries are dropped, and only the current computation result for this
                // serial, if any, is put back.
                coordinates = (CoordinateCollection)point.Coordinates.Clone();
                coordinates = CoordinateCollection.Exclude(coordinates, typeof(Recomputed));
                if (incoming != null)
                {
                    coordinates.Add(incoming);
                }
                // GetPosition asks for a Geo position built from the missing types and fills
                // sources with each component type mapped to the coordinate that supplied it. A
                // null result sends the point to the promotion branch below.
                if (new CoordinateManager(coordinates, this.Transformer.ITransformer).GetPosition(new CoordType(CoordSystem.Geo, types), sources) != null)
                {
                    // Holds distinct stored coordinates: a coordinate that supplies several
                    // components is listed once, so it yields one event.
                    ArrayList storedCoordinates = new ArrayList();
                    foreach (DictionaryEntry sourceEntry in sources)
                    {
                        coordinate = (ICoordinate)sourceEntry.Value;
                        if (coordinate == null)
                        {
                            continue;
                        }
                        // The exact-type test means only Recomputed itself, not a type derived
                        // from it, counts as the computed result here.
                        if (coordinate.GetType() != typeof(Recomputed))
                        {
                            if (!storedCoordinates.Contains(coordinate))
                            {
                                storedCoordinates.Add(coordinate);
                            }
                        }
                        else if (((CoordComponentType) sourceEntry.Key) == CoordComponentType.Gps)
                        {
                            this.FindFirstResultWithComponent((ArrayList) eventsByPoint[point.SerialNumber], CoordComponentType.Gps);
                        }
                        else
                        {
                            // When the computed result supplied one GPS height, the event found
                            // carrying the other height type is credited with this one too, so
                            // both heights stay with a single event.
                            PointDerivationEvent pairedEvent;
                            if (((CoordComponentType) sourceEntry.Key) == CoordComponentType.GpsHeight)
                            {
                                pairedEvent = this.FindFirstResultWithComponent((ArrayList) eventsByPoint[point.SerialNumber], CoordComponentType.GpsEllipsHeight);
                                if (pairedEvent != null)
                                {
                                    pairedEvent.ComputedComponents |= CoordComponentType.GpsHeight;
                                }
                            }
                            if (((CoordComponentType) sourceEntry.Key) == CoordComponentType.GpsEllipsHeight)
                            {
                                pairedEvent = this.FindFirstResultWithComponent((ArrayList) eventsByPoint[point.SerialNumber], CoordComponentType.GpsHeight);
                                if (pairedEvent != null)
                                {
                                    pairedEvent.ComputedComponents |= CoordComponentType.GpsEllipsHeight;
                                }
                            }
                        }
                    }
                    foreach (ICoordinate storedCoordinate in storedCoordinates)
                    {
                        builder = new SurveyCoordinate(this.Transformer.ITransformer);
                        ICoordinate localCoordinate = this.ConvertToLocalCoordinate(storedCoordinate, point.SerialNumber);
                        if (localCoordinate != null)
                        {
                            this.ReportComponentQuality(localCoordinate, builder, point.SerialNumber, point.PointID);
                            // Collects every component this coordinate supplied. Example: sources
                            // mapping Gps and GpsHeight to the same coordinate and GpsEllipsHeight
                            // to the Recomputed result gives Gps | GpsHeight for that coordinate.
                            CoordComponentType components = CoordComponentType.None;
                            IDictionaryEnumerator enumerator4 = sources.GetEnumerator();
                            while (enumerator4.MoveNext())
                            {
                                DictionaryEntry sourceEntry = (DictionaryEntry) enumerator4.Current;
                                if (storedCoordinate.Equals(sourceEntry.Value))
                                {
                                    components |= (CoordComponentType) sourceEntry.Key;
                                }
                            }
                            // The event kind follows the source: a project coordinate entity
                            // first, then an ID coordinate, otherwise a plain coordinate with
                            // status Unset and the coordinate's own system.
                            CoordEntityBase projectCoordinate = this.FindEntityByCoordinate(point.SerialNumber, storedCoordinate);
                            if (projectCoordinate != null)
                            {
                                // A disabled project coordinate produces no event at all; it does
                                // not fall through to the other two kinds.
                                if (projectCoordinate.Status != EnabledStatus.Disabled)
                                {
                                    this.AddEvent(new PointDerivedFromProjectCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, projectCoordinate, true));
                                }
                            }
                            else if (storedCoordinate is IIDCoordinate)
                            {
                                this.AddEvent(new PointDerivedFromIDCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, (IIDCoordinate) storedCoordinate, true));
                            }
                            else
                            {
                                this.AddEvent(new PointDerivedFromCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, RawDataStatus.Unset, storedCoordinate.CoordSystem, true));
                            }
                        }
                    }
                }
                else
                {
                    // No position could be formed, so matched but not yet resultant events for the
                    // point are promoted instead.
                    ArrayList pointEvents = (ArrayList) eventsByPoint[point.SerialNumber];
                    if (pointEvents != null)
                    {
                        foreach (PointDerivationEvent derivationEvent in pointEvents)
                        {
                            if ((!derivationEvent.IsResultant) && (derivationEvent.Status == RawDataStatus.Match))
                            {
                                // The flag is set before FindPoint. If no point component is
                                // found, the loop stops, leaving this event resultant and any
                                // later events untouched.
                                derivationEvent.IsResultant = true;
                                CoordinateComponent pointComponent = this.FindPoint(point.SerialNumber);
                                if (pointComponent == null)
                                {
                                    break;
                                }
                                SurveyCoordinate derived = new SurveyCoordinate(this.Transformer.ITransformer);
                                ResultCoordinate resultCoordinate = derivationEvent.ResultCoordinate;
                                // Horizontal values are taken only from a Geo result, while both
                                // heights are taken whatever the system.
                                if (resultCoordinate.HasHorizontal && (resultCoordinate.CoordSystem == CoordSystem.Geo))
                                {
                                    Component horizontal = resultCoordinate.GetComponent(CoordComponentType.Gps);
                                    derived.SetHorizontal(horizontal[0], horizontal[1], horizontal.CoordQuality, horizontal.MaxStdDev);
                                }
                                if (resultCoordinate.HasElevation)
                                {
                                    Component elevation = resultCoordinate.GetComponent(CoordComponentType.GpsHeight);
                                    derived.SetElevation(elevation[0], elevation.CoordQuality, elevation.StdDev[0]);
                                }
                                if (resultCoordinate.HasEllipsHeight)
                                {
                                    Component ellipsHeight = resultCoordinate.GetComponent(CoordComponentType.GpsEllipsHeight);
                                    derived.SetEllipsHeight(ellipsHeight[0], ellipsHeight.CoordQuality, ellipsHeight.StdDev[0]);
                                }
                                // The point is recomputed only when the point component reports
                                // computable types from the rebuilt coordinate.
                                if (pointComponent.ComputeComponentTypes(derived) != CoordComponentType.None)
                                {
                                    NotComputedPointError error = null;
                                    // Only the first NotComputedPointError for this serial is
                                    // removed before recomputing.
                                    foreach (ICompengineEvent existingEvent in this.ComputationResults.Events)
                                    {
                                        if ((existingEvent is NotComputedPointError) && (((EventBelongsToEntities) existingEvent).SerialNumber == point.SerialNumber))
                                        {
                                            error = existingEvent as NotComputedPointError;
                                            break;
                                        }
                                    }
                                    if (error != null)
                                    {
                                        this.ComputationResults.Events.Remove(error);
                                    }
                                    // A single-entry dictionary limits ComputeAllPoints to this
                                    // one point.
                                    Dictionary<uint, CoordinateComponent> resultCoordinates = new Dictionary<uint, CoordinateComponent>();
                                    resultCoordinates.Add(point.SerialNumber, pointComponent);
                                    this.ComputeAllPoints(resultCoordinates);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each point serial that has events, adds a PointDerivedFromProjectCoordinate event for
    /// every enabled snap-in coordinate not already referenced by that point's events. It passes
    /// false as the last argument where DeriveProjectPoints passes true.
    /// </summary>
    private void DeriveFromProjectCoordinates(ProgressState state, double total, Project project)
    {
        Hashtable eventsByPoint = PointDerivationEvent.RemovePDEOverhead(this.Events);
        using (ProgressLoop loop = new ProgressLoop(state, total, eventsByPoint.Count))
        {
            foreach (DictionaryEntry entry in eventsByPoint)
            {
                loop.Move();
                // Each coordinate entity returned for this serial is checked and handled on its
                // own.
                foreach (CoordEntityBase snapIn in this.compEngine.GetSnapInsForPoint((uint) entry.Key))
                {
                    // Scans the point's events for one already tied to this snap-in's serial, so
                    // the same snap-in never gets a second event here.
                    bool alreadyReferenced = false;
                    foreach (PointDerivationEvent derivationEvent in (ArrayList) entry.Value)
                    {
                        if ((derivationEvent is PointDerivedFromProjectCoordinate) && (((PointDerivedFromProjectCoordinate) derivationEvent).CoordEntitySerial == snapIn.SerialNumber))
                        {
                            alreadyReferenced = true;
                            break;
                        }
                    }
                    if (!alreadyReferenced && (snapIn.Status != EnabledStatus.Disabled))
                    {
                        // Fallback coordinates are used only when visible and when the point's
                        // computed result is not Recomputed.
                        if (snapIn.Coordinate is Fallback)
                        {
                            if (!snapIn.IsVisible || (this.ComputationResults.ComputedPoints[(uint) entry.Key] is Recomputed))
                            {
                                continue;
                            }
                        }
                        SurveyCoordinate builder = new SurveyCoordinate(this.Transformer.ITransformer);
                        // A null conversion skips the snap-in without adding an event.
                        ICoordinate incoming = this.ConvertToLocalCoordinate(snapIn.Coordinate, (uint) entry.Key);
                        if (incoming != null)
                        {
                            // The point ID comes from the project's concordance lookup of the
                            // serial, cast to Point. ReportComponentQuality fills builder and
                            // returns the component flags used for the event.
                            CoordComponentType components = this.ReportComponentQuality(incoming, builder, (uint) entry.Key, ((Point) project.Concordance.Lookup((uint) entry.Key)).PointID);
                            this.AddEvent(new PointDerivedFromProjectCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, snapIn, false));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-groups the events and checks tolerances with no progress loop, passing null where
    /// RecomputeWithProgress passes its loop.
    /// </summary>
    public void RecomputeAll()
    {
        Hashtable datesToCoordComponentTypes = PointDerivationEvent.RemovePDEOverhead(this.Events);
        this.CheckPointTolerances(datesToCoordComponentTypes, null);
    }

    /// <summary>
    /// Runs the same check as RecomputeAll, but inside a ProgressLoop sized to the number of
    /// grouped point serials.
    /// </summary>
    private void RecomputeWithProgress(ProgressState state, double total)
    {
        Hashtable eventsByPoint = PointDerivationEvent.RemovePDEOverhead(this.Events);
        using (ProgressLoop loop = new ProgressLoop(state, total, eventsByPoint.Count))
        {
            this.CheckPointTolerances(eventsByPoint, loop);
        }
    }
}
