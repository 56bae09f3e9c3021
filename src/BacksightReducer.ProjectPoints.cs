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
    /// Finds, for each project point, the position components not yet derived, then tries to derive
    /// them from the point's stored coordinates plus any recomputed result, recording one
    /// derivation event per source coordinate used.
    /// </summary>
    private void DeriveProjectPoints(ProgressState state, double total, Project project)
    {
        Point point;
        Hashtable datesToCoordComponentTypes = new Hashtable();
        // Derivation events grouped by point serial number; each group is cast to an ArrayList of
        // PointDerivationEvent below.
        Hashtable hashtable = PointDerivationEvent.RemovePDEOverhead(this.Events);
        foreach (Point point2 in PointCollection.ProvidePointCollection(project))
        {
            if (hashtable[point2.SerialNumber] == null)
            {
                // A point with no derivation events asks for the full set of grid and local height
                // components.
                datesToCoordComponentTypes[point2] = CoordType.GridNEEHlocal.CoordComponentTypes;
            }
            else
            {
                CoordComponentType none = CoordComponentType.None;
                CoordComponentType type2 = CoordComponentType.None;
                PointDerivationEvent event2;
                IEnumerator enumerator2 = ((ArrayList)hashtable[point2.SerialNumber]).GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    event2 = (PointDerivationEvent)enumerator2.Current;
                    // Only resultant events count as already covered: a derivation that added
                    // nothing to the point leaves its components to the stored coordinates.
                    if (event2.IsResultant)
                    {
                        none |= event2.ComputedComponents;
                    }
                }
                if ((CoordComponentType.Gps & none) == CoordComponentType.None)
                {
                    type2 |= CoordComponentType.Gps;
                }
                if ((CoordComponentType.GpsEllipsHeight & none) == CoordComponentType.None)
                {
                    type2 |= CoordComponentType.GpsEllipsHeight;
                }
                if ((CoordComponentType.GpsHeight & none) == CoordComponentType.None)
                {
                    type2 |= CoordComponentType.GpsHeight;
                }
                // A point whose horizontal, elevation and ellipsoid height are all covered is left
                // out of the second pass entirely.
                if (type2 != CoordComponentType.None)
                {
                    datesToCoordComponentTypes[point2] = type2;
                }
            }
        }
        // Progress advances once per point collected above, not once per project point.
        using (ProgressLoop loop = new ProgressLoop(state, total, datesToCoordComponentTypes.Count))
        {
            foreach (DictionaryEntry entry in datesToCoordComponentTypes)
            {
                CoordComponentType[] types;
                Hashtable hashtable2;
                ICoordinate coordinate;
                CoordinateCollection coordinates;
                Recomputed incoming;
                SurveyCoordinate builder;
                point = (Point)entry.Key;
                loop.Move();
                CoordComponentType value = (CoordComponentType)entry.Value;
                // The combined flag value is split into single component types so the position
                // request can ask for each one separately.
                types = Component.SplitCombinedComponentType(value);
                hashtable2 = new Hashtable();
                incoming = (Recomputed)this.ComputationResults.ComputedPoints[point.SerialNumber];
                coordinates = (CoordinateCollection)point.Coordinates.Clone();
                // Any stored recomputed coordinate is dropped and replaced by the current
                // computation result, so a point never carries two recomputed sources.
                coordinates = CoordinateCollection.Exclude(coordinates, typeof(Recomputed));
                if (incoming != null)
                {
                    coordinates.Add(incoming);
                }
                // On success the hashtable is filled with component type to source coordinate; a
                // null entry means no source supplied that component.
                if (new CoordinateManager(coordinates, this.Transformer.ITransformer).GetPosition(new CoordType(CoordSystem.Geo, types), hashtable2) != null)
                {
                    ArrayList list = new ArrayList();
                    foreach (DictionaryEntry entry2 in hashtable2)
                    {
                        coordinate = (ICoordinate)entry2.Value;
                        if (coordinate == null)
                        {
                            continue;
                        }
                        // Stored coordinates are gathered once each, since one coordinate can
                        // supply several components and should yield a single event.
                        if (coordinate.GetType() != typeof(Recomputed))
                        {
                            if (!list.Contains(coordinate))
                            {
                                list.Add(coordinate);
                            }
                        }
                        else if (((CoordComponentType) entry2.Key) == CoordComponentType.Gps)
                        {
                            // The returned event is not used here, so a recomputed horizontal
                            // component changes no event.
                            this.FindFirstResultWithComponent((ArrayList) hashtable[point.SerialNumber], CoordComponentType.Gps);
                        }
                        else
                        {
                            PointDerivationEvent event3;
                            // A recomputed elevation is credited to the first result already
                            // carrying ellipsoid height, and the reverse below, so the paired
                            // height component is marked as derived on an existing event instead
                            // of adding a new one.
                            if (((CoordComponentType) entry2.Key) == CoordComponentType.GpsHeight)
                            {
                                event3 = this.FindFirstResultWithComponent((ArrayList) hashtable[point.SerialNumber], CoordComponentType.GpsEllipsHeight);
                                if (event3 != null)
                                {
                                    event3.ComputedComponents |= CoordComponentType.GpsHeight;
                                }
                            }
                            if (((CoordComponentType) entry2.Key) == CoordComponentType.GpsEllipsHeight)
                            {
                                event3 = this.FindFirstResultWithComponent((ArrayList) hashtable[point.SerialNumber], CoordComponentType.GpsHeight);
                                if (event3 != null)
                                {
                                    event3.ComputedComponents |= CoordComponentType.GpsEllipsHeight;
                                }
                            }
                        }
                    }
                    foreach (ICoordinate coordinate2 in list)
                    {
                        builder = new SurveyCoordinate(this.Transformer.ITransformer);
                        // A coordinate that cannot be converted to local produces no event and no
                        // quality report.
                        ICoordinate coordinate3 = this.ConvertToLocalCoordinate(coordinate2, point.SerialNumber);
                        if (coordinate3 != null)
                        {
                            this.ReportComponentQuality(coordinate3, builder, point.SerialNumber, point.PointID);
                            CoordComponentType components = CoordComponentType.None;
                            // Gathers every component this coordinate supplied, e.g. Gps and
                            // GpsHeight from one coordinate give Gps | GpsHeight.
                            IDictionaryEnumerator enumerator4 = hashtable2.GetEnumerator();
                            while (enumerator4.MoveNext())
                            {
                                DictionaryEntry entry3 = (DictionaryEntry) enumerator4.Current;
                                if (coordinate2.Equals(entry3.Value))
                                {
                                    components |= (CoordComponentType) entry3.Key;
                                }
                            }
                            CoordEntityBase projectCoordinate = this.FindEntityByCoordinate(point.SerialNumber, coordinate2);
                            if (projectCoordinate != null)
                            {
                                // A matching project coordinate that is disabled records nothing,
                                // and the ID and plain coordinate branches are not tried for it.
                                if (projectCoordinate.Status != EnabledStatus.Disabled)
                                {
                                    this.AddEvent(new PointDerivedFromProjectCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, projectCoordinate, true));
                                }
                            }
                            else if (coordinate2 is IIDCoordinate)
                            {
                                this.AddEvent(new PointDerivedFromIDCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, (IIDCoordinate) coordinate2, true));
                            }
                            else
                            {
                                this.AddEvent(new PointDerivedFromCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, RawDataStatus.Unset, coordinate2.CoordSystem, true));
                            }
                        }
                    }
                }
                else
                {
                    // No position could be found, so earlier matched results are promoted to
                    // resultant and used to compute the point.
                    ArrayList list3 = (ArrayList) hashtable[point.SerialNumber];
                    if (list3 != null)
                    {
                        foreach (PointDerivationEvent event2 in list3)
                        {
                            if ((!event2.IsResultant) && (event2.Status == RawDataStatus.Match))
                            {
                                // The flag is set before the lookup, so the event stays resultant
                                // even if the loop stops at the break below.
                                event2.IsResultant = true;
                                CoordinateComponent builder2 = this.FindPoint(point.SerialNumber);
                                if (builder2 == null)
                                {
                                    break;
                                }
                                SurveyCoordinate b = new SurveyCoordinate(this.Transformer.ITransformer);
                                ResultCoordinate resultCoordinate = event2.ResultCoordinate;
                                // Horizontal values are copied only from geographic results;
                                // elevation and ellipsoid height are copied whatever the
                                // coordinate system.
                                if (resultCoordinate.HasHorizontal && (resultCoordinate.CoordSystem == CoordSystem.Geo))
                                {
                                    Component component = resultCoordinate.GetComponent(CoordComponentType.Gps);
                                    b.SetHorizontal(component[0], component[1], component.CoordQuality, component.MaxStdDev);
                                }
                                if (resultCoordinate.HasElevation)
                                {
                                    Component component2 = resultCoordinate.GetComponent(CoordComponentType.GpsHeight);
                                    b.SetElevation(component2[0], component2.CoordQuality, component2.StdDev[0]);
                                }
                                if (resultCoordinate.HasEllipsHeight)
                                {
                                    Component component3 = resultCoordinate.GetComponent(CoordComponentType.GpsEllipsHeight);
                                    b.SetEllipsHeight(component3[0], component3.CoordQuality, component3.StdDev[0]);
                                }
                                // The point is recomputed only when the built coordinate yields at
                                // least one component type.
                                if (builder2.ComputeComponentTypes(b) != CoordComponentType.None)
                                {
                                    NotComputedPointError error = null;
                                    foreach (ICompengineEvent event3 in this.ComputationResults.Events)
                                    {
                                        // Only the first not-computed error for this point is
                                        // removed, so a later computation is not reported as
                                        // failed.
                                        if ((event3 is NotComputedPointError) && (((EventBelongsToEntities) event3).SerialNumber == point.SerialNumber))
                                        {
                                            error = event3 as NotComputedPointError;
                                            break;
                                        }
                                    }
                                    if (error != null)
                                    {
                                        this.ComputationResults.Events.Remove(error);
                                    }
                                    Dictionary<uint, CoordinateComponent> resultCoordinates = new Dictionary<uint, CoordinateComponent>();
                                    resultCoordinates.Add(point.SerialNumber, builder2);
                                    // Computes just this one point through the shared path used
                                    // for all points.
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
    /// Adds an event for each enabled snap-in coordinate of a derived point that no earlier event
    /// already references by serial number, so repeated runs do not duplicate events.
    /// </summary>
    private void DeriveFromProjectCoordinates(ProgressState state, double total, Project project)
    {
        Hashtable hashtable = PointDerivationEvent.RemovePDEOverhead(this.Events);
        using (ProgressLoop loop = new ProgressLoop(state, total, hashtable.Count))
        {
            foreach (DictionaryEntry entry in hashtable)
            {
                loop.Move();
                foreach (CoordEntityBase base2 in this.compEngine.GetSnapInsForPoint((uint) entry.Key))
                {
                    bool flag = false;
                    foreach (PointDerivationEvent event2 in (ArrayList) entry.Value)
                    {
                        if ((event2 is PointDerivedFromProjectCoordinate) && (((PointDerivedFromProjectCoordinate) event2).CoordEntitySerial == base2.SerialNumber))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag && (base2.Status != EnabledStatus.Disabled))
                    {
                        // A fallback coordinate is skipped when hidden, or when the point already
                        // has a recomputed result that supersedes it.
                        if (base2.Coordinate is Fallback)
                        {
                            if (!base2.IsVisible || (this.ComputationResults.ComputedPoints[(uint) entry.Key] is Recomputed))
                            {
                                continue;
                            }
                        }
                        SurveyCoordinate builder = new SurveyCoordinate(this.Transformer.ITransformer);
                        ICoordinate incoming = this.ConvertToLocalCoordinate(base2.Coordinate, (uint) entry.Key);
                        if (incoming != null)
                        {
                            // Assumes every serial in the event table resolves to a Point in the
                            // project concordance; any other lookup result would fail the cast.
                            CoordComponentType components = this.ReportComponentQuality(incoming, builder, (uint) entry.Key, ((Point) project.Concordance.Lookup((uint) entry.Key)).PointID);
                            // The last argument is false here, while events from stored
                            // coordinates in the first pass pass true.
                            this.AddEvent(new PointDerivedFromProjectCoordinate(builder.PointNumber, builder.BuildCoordinate(), components, base2, false));
                        }
                    }
                }
            }
        }
    }

    public void RecomputeAll()
    {
        Hashtable datesToCoordComponentTypes = PointDerivationEvent.RemovePDEOverhead(this.Events);
        // A null progress loop means tolerances are checked without progress reporting.
        this.CheckPointTolerances(datesToCoordComponentTypes, null);
    }

    private void RecomputeWithProgress(ProgressState state, double total)
    {
        Hashtable hashtable = PointDerivationEvent.RemovePDEOverhead(this.Events);
        // Progress advances once per point that has derivation events.
        using (ProgressLoop loop = new ProgressLoop(state, total, hashtable.Count))
        {
            this.CheckPointTolerances(hashtable, loop);
        }
    }
}
