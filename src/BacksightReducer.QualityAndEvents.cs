/*
 * Grades survey quality and records computation events for the backsight reducer. Coordinate
 * qualities are integer grades where a larger value is worse, so the "max" helpers keep the poorer
 * grade, and the conversion helpers map between coordinate grades and observation quality bands.
 * Tilt checks and low-quality-base checks scan raw data or derivation events and report findings
 * through AddEvent. AddEvent needs InitializeEvents to have run first, because that method creates
 * the event list and the per-point derivation dictionary that AddEvent writes to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal partial class BacksightReducer
{
    /// <summary>
    /// Coordinate quality grades in ascending order, from best (Excellent) to worst (Unknown),
    /// because every comparison below treats a larger number as worse quality.
    /// </summary>
    private const int CoordQualityExcellent = 3000;
    private const int CoordQualityGood = 4000;
    private const int CoordQualityFair = 5000;
    private const int CoordQualityMedium = 6000;
    private const int CoordQualityPoor = 7000;
    private const int CoordQualityUnknown = 9000;

    /// <summary>
    /// Adds one TiltOrientation event for each uncompensated raw record whose tilt reaches the
    /// threshold in the computation settings, so one point can get several events.
    /// </summary>
    private void AddTiltOrientations()
    {
        double threshold = (double)this.CompSettings.GetParameter(XorCharTransform.Transform("", 63202));
        RawDataContainer container = RawDataContainer.ProvideRawDataContainer(this.compEngine.Project);
        foreach (uint pointId in container.AllPoints)
        {
            foreach (RawDataBase rawDataBase in container.GetData(pointId))
            {
                // Only records that carry a point ID and can compute tilt are checked, and records
                // that are already tilt-compensated are skipped.
                if (!(rawDataBase is IPointIDProvider))
                {
                    continue;
                }
                ICalculateTiltData tiltData = rawDataBase as ICalculateTiltData;
                if (tiltData == null || tiltData.IsTiltCompensated)
                {
                    continue;
                }
                double x;
                double tilt, pitch, roll;
                // Only the tilt output is used. The other three outputs are computed but ignored.
                tiltData.CalculateTiltData(out x, out tilt, out pitch, out roll);
                // Only tilts at or above the threshold are reported
                if (tilt < threshold)
                {
                    continue;
                }
                this.AddEvent(new TiltOrientation(tilt, pointId, this.Units));
            }
        }
    }

    /// <summary>
    /// Finds base stations used by resultant, GPS-derived, single-station derivations and reports
    /// each poor one as a LowQualityBase event, at most once per station.
    /// </summary>
    private void FlagLowQualityPoints(ProgressState state, double weight, Project project)
    {
        Hashtable stations = new Hashtable();
        Hashtable computedPoints = new Hashtable();
        Hashtable eventsByPoint = PointDerivationEvent.RemovePDEOverhead(this.Events);
        // The progress loop advances once per point entry in the first pass only. The station
        // checks that follow do not move it.
        using (ProgressLoop progress = new ProgressLoop(state, weight, eventsByPoint.Count))
        {
            foreach (DictionaryEntry entry in eventsByPoint)
            {
                foreach (PointDerivationEvent pointDerivationEvent in (ArrayList)entry.Value)
                {
                    if (pointDerivationEvent.IsResultant && pointDerivationEvent is PointDerivedFromSingleStation && pointDerivationEvent.IsGPSDerived)
                    {
                        // The Hashtables act as sets: repeated stations or points just overwrite
                        // the same key.
                        stations[((PointDerivedFromSingleStation)pointDerivationEvent).ComputedFrom] = true;
                        computedPoints[pointDerivationEvent.ComputedPoint] = true;
                    }
                }
                progress.Move();
            }

            foreach (uint station in stations.Keys)
            {
                // A station that was itself computed in this run is not checked.
                if (computedPoints.ContainsKey(station))
                {
                    continue;
                }
                CoordinateComponent coordinate = this.FindPoint(station);
                if (coordinate == null)
                {
                    // Every base station must exist as a coordinate, so a missing one stops the
                    // reduction.
                    throw new Exception(XorCharTransform.Transform("", 62125));
                }
                // Horizontal fails above Good (4000). Elevation and ellipsoid height fail above
                // Fair (5000), and only when that component is not enabled.
                if (coordinate.HasHorizontal && (int)coordinate.HorizontalQuality > CoordQualityGood)
                {
                    this.AddEvent(new LowQualityBase(station));
                    continue;
                }
                if (coordinate.HasElevation && !coordinate.ElevationEnabled && (int)coordinate.ElevationQuality > CoordQualityFair)
                {
                    this.AddEvent(new LowQualityBase(station));
                    continue;
                }
                if (coordinate.HasEllipsHeight && !coordinate.EllipsHeightEnabled && (int)coordinate.EllipsHeightQuality > CoordQualityFair)
                {
                    this.AddEvent(new LowQualityBase(station));
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as one of the components in the combined type has a larger grade value
    /// in first than in second. A component type that matches none of the three cases adds nothing.
    /// </summary>
    private static bool HasBetterComponent(SurveyCoordinate first, SurveyCoordinate second, CoordComponentType componentType)
    {
        CoordComponentType[] components = Component.SplitCombinedComponentType(componentType);
        foreach (CoordComponentType component in components)
        {
            if (component == CoordComponentType.Horiz && first.HorizontalQuality > second.HorizontalQuality)
            {
                return true;
            }
            if (component == CoordComponentType.Vert && first.ElevationQuality > second.ElevationQuality)
            {
                return true;
            }
            if (component == CoordComponentType.Height && first.EllipsHeightQuality > second.EllipsHeightQuality)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the larger grade value, which is the poorer quality. On a tie it returns the first
    /// argument.
    /// </summary>
    internal static CoordQuality MaxCoordQuality(CoordQuality coordQual, CoordQuality coordQual2)
    {
        if (coordQual >= coordQual2)
        {
            return coordQual;
        }
        return coordQual2;
    }

    internal static ObservationQuality MaxObservationQuality(ObservationQuality measQual1, ObservationQuality measQual2)
    {
        if (measQual1 >= measQual2)
        {
            return measQual1;
        }
        return measQual2;
    }

    /// <summary>
    /// Caps a coordinate grade by observation quality. For example, coordinate 3000 with Good gives
    /// 4000, while coordinate 6000 with Good stays 6000. Bad or any other value gives Unknown
    /// (9000) whatever the coordinate grade.
    /// </summary>
    internal static CoordQuality CombineQuality(CoordQuality coordQual, ObservationQuality quality)
    {
        switch (quality)
        {
            case ObservationQuality.Good:
            case ObservationQuality.NotUsedInComputation:
                return MaxCoordQuality(coordQual, (CoordQuality)CoordQualityGood);
            case ObservationQuality.Medium:
                return MaxCoordQuality(coordQual, (CoordQuality)CoordQualityMedium);
            case ObservationQuality.Bad:
            default:
                return (CoordQuality)CoordQualityUnknown;
        }
    }

    /// <summary>
    /// Gives the inverse of ToObservationQuality at each band's grade: Good maps to 3000,
    /// NotUsedInComputation to 4000 and Medium to 6000, and these map back to the same observation
    /// quality.
    /// </summary>
    internal static CoordQuality ToCoordQuality(ObservationQuality quality)
    {
        switch (quality)
        {
            case ObservationQuality.Good:
                return (CoordQuality)CoordQualityExcellent;
            case ObservationQuality.Medium:
                return (CoordQuality)CoordQualityMedium;
            case ObservationQuality.NotUsedInComputation:
                return (CoordQuality)CoordQualityGood;
            default:
                return (CoordQuality)CoordQualityUnknown;
        }
    }

    /// <summary>
    /// Returns the largest grade value among the components for Horiz or Vert. An empty collection,
    /// or all grades zero, gives Unknown.
    /// </summary>
    internal static CoordQuality GetComponentQuality(ICollection<CoordinateComponent> components, CoordComponentType componentType)
    {
        CoordQuality bestQuality = 0;
        foreach (CoordinateComponent component in components)
        {
            switch (componentType)
            {
                case CoordComponentType.Horiz:
                    if (component.HorizontalQuality > bestQuality)
                    {
                        bestQuality = component.HorizontalQuality;
                    }
                    break;
                case CoordComponentType.Vert:
                    if (component.ElevationQuality > bestQuality)
                    {
                        bestQuality = component.ElevationQuality;
                    }
                    break;
                default:
                    // Only Horiz and Vert are supported. This throws only when the collection has
                    // at least one component.
                    throw new ApplicationException(XorCharTransform.Transform("", 60167));
            }
        }
        if (bestQuality != 0)
        {
            return bestQuality;
        }
        return (CoordQuality)CoordQualityUnknown;
    }

    /// <summary>
    /// Bands grades into observation quality: up to 3000 is Good, up to 5000 is
    /// NotUsedInComputation, up to 7000 is Medium, and anything above is Bad. For example, 4500
    /// gives NotUsedInComputation.
    /// </summary>
    internal static ObservationQuality ToObservationQuality(CoordQuality quality)
    {
        if ((int)quality <= CoordQualityExcellent)
        {
            return ObservationQuality.Good;
        }
        if ((int)quality <= CoordQualityFair)
        {
            return ObservationQuality.NotUsedInComputation;
        }
        if ((int)quality <= CoordQualityPoor)
        {
            return ObservationQuality.Medium;
        }
        return ObservationQuality.Bad;
    }

    /// <summary>
    /// Appends every event to the result list. Point derivation events are also indexed by computed
    /// point.
    /// </summary>
    internal void AddEvent(ICompengineEvent compengineEvent)
    {
        PointDerivationEvent pointDerivationEvent = compengineEvent as PointDerivationEvent;
        if (pointDerivationEvent != null)
        {
            // Point zero cannot be a dictionary key for derivations, so an event without a
            // computed point throws.
            if (pointDerivationEvent.ComputedPoint == 0u)
            {
                throw new Exception(XorCharTransform.Transform("", 60509));
            }
            List<PointDerivationEvent> pointEvents;
            if (!this.DerivationEventsByPoint.TryGetValue(pointDerivationEvent.ComputedPoint, out pointEvents))
            {
                pointEvents = new List<PointDerivationEvent>();
                pointEvents.Add(pointDerivationEvent);
                this.DerivationEventsByPoint.Add(pointDerivationEvent.ComputedPoint, pointEvents);
            }
            else
            {
                if (pointDerivationEvent.IsResultant)
                {
                    // A resultant event takes over the components it computes from earlier events
                    foreach (PointDerivationEvent existing in pointEvents)
                    {
                        // Clears the shared bits on each earlier event for the same point. For
                        // example, an earlier Horiz|Vert event followed by a resultant Vert event
                        // leaves the earlier one with Horiz. The first event for a point never
                        // triggers this.
                        if ((existing.ComputedComponents & pointDerivationEvent.ComputedComponents) != 0)
                        {
                            existing.ComputedComponents = existing.ComputedComponents & ~pointDerivationEvent.ComputedComponents;
                        }
                    }
                }
                pointEvents.Add(pointDerivationEvent);
            }
        }
        this.ComputationResults.Events.Add(compengineEvent);
    }

    /// <summary>
    /// Must run before AddEvent, because it replaces both collections and drops any events recorded
    /// earlier.
    /// </summary>
    internal void InitializeEvents()
    {
        this.ComputationResults.Events = new List<ICompengineEvent>();
        this.DerivationEventsByPoint = new Dictionary<uint, List<PointDerivationEvent>>();
    }

    /// <summary>
    /// Builds derivation text for each point derivation event in Events, starting from an empty
    /// string, and ignores all other event types.
    /// </summary>
    private void ProcessPendingEvents()
    {
        foreach (ICompengineEvent compengineEvent in this.Events)
        {
            PointDerivationEvent pde = compengineEvent as PointDerivationEvent;
            if (pde != null)
            {
                this.BuildDerivationText(pde, string.Empty);
            }
        }
    }
}
