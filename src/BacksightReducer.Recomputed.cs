/*
 * Turns a point's derivation events into a recomputed coordinate and drives the whole reduction as
 * a stage machine. SelectRecomputed checks the resultant events and hands the point to
 * RecomputeFromTransform when all of them are GPS-derived, or to RecomputeWithTraverse otherwise.
 * Both methods offer the components they read to Adjuster and return null when nothing usable is
 * left. RunComputation gathers stations and compute requests, then loops on the Stage field: stage
 * 1 sweeps the quality thresholds, and the other stages run raw-data passes until Stage reaches
 * 14. After the loop it publishes station setup events and computes the primary entries, then the
 * secondary ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal partial class BacksightReducer
{
    /// <summary>
    /// Returns null when events is null or none of its events is resultant. Non-resultant events
    /// are ignored when choosing the path. For example, one resultant GPS event plus one resultant
    /// non-GPS event sends the point to RecomputeWithTraverse.
    /// </summary>
    private Brimeto.Vce.Coordinates.Recomputed SelectRecomputed(CoordinateComponent point, System.Collections.IList events)
    {
        bool allGpsDerived = false;
        bool hasResultant = false;
        if (events != null)
        {
            // The flag starts true so that it stays true only if no resultant event clears it.
            allGpsDerived = true;
            foreach (Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent pointDerivationEvent in events)
            {
                if (pointDerivationEvent.IsResultant)
                {
                    hasResultant = true;
                    if (!pointDerivationEvent.IsGPSDerived)
                    {
                        allGpsDerived = false;
                    }
                }
            }
        }
        if (!hasResultant)
        {
            return null;
        }
        if (allGpsDerived)
        {
            return this.RecomputeFromTransform(point, events);
        }
        return this.RecomputeWithTraverse(point, events);
    }

    /// <summary>
    /// Recomputes a point by transforming it into WGS84 spatial coordinates with centimetre
    /// horizontal and GPS-height error components. It returns null when the point has neither a
    /// known horizontal position nor a known ellipsoid height, when the transform is out of bounds,
    /// or when Adjuster accepts neither component.
    /// </summary>
    private Brimeto.Vce.Coordinates.Recomputed RecomputeFromTransform(CoordinateComponent point, System.Collections.IList events)
    {
        if (!point.IsHorizontalKnown && !point.EllipsHeightKnown)
        {
            return null;
        }
        Brimeto.Vce.Coordinates.ICoordinate transformed;
        try
        {
            transformed = this.Transformer.ITransformer.Transform(point.BuildFullCoordinate(), new Brimeto.Vce.Coordinates.CoordType(Brimeto.Vce.Coordinates.CoordSystem.GPS_SpatialWGS84, Brimeto.Vce.Coordinates.CoordComponentType.CentimetersHorzErr | Brimeto.Vce.Coordinates.CoordComponentType.CentimetersGPSHtErr));
        }
        catch (Brimeto.Vce.Coordinates.CoordinateSystemDefinition.OutOfBoundsException)
        {
            return null;
        }
        // Both error components must come back from the transform, because each one is read below
        // without a further check.
        if (transformed == null || !transformed.HasComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersHorzErr) || !transformed.HasComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersGPSHtErr))
        {
            return null;
        }
        // NaN marks a value that Adjuster did not accept. Accepted components overwrite it, so a
        // rejected horizontal still leaves a usable height.
        double firstAxis = double.NaN;
        double secondAxis = double.NaN;
        double height = double.NaN;
        Brimeto.Vce.Coordinates.Component horizontal = transformed.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersHorzErr);
        Brimeto.Vce.Coordinates.Component ellipsHeight = transformed.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersGPSHtErr);
        if (this.Adjuster.SetComponent(point.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.GPS_SpatialWGS84, horizontal))
        {
            firstAxis = horizontal[0];
            secondAxis = horizontal[1];
        }
        if (this.Adjuster.SetComponent(point.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.GPS_SpatialWGS84, ellipsHeight))
        {
            height = ellipsHeight[0];
        }
        if (double.IsNaN(firstAxis) && double.IsNaN(secondAxis) && double.IsNaN(height))
        {
            return null;
        }
        // Elevation is always NaN on this path. Its quality is copied from the source point, while
        // the other two qualities come from the transformed components.
        return new Brimeto.Vce.Coordinates.Recomputed(Brimeto.Vce.Coordinates.CoordSystem.GPS_SpatialWGS84, firstAxis, secondAxis, horizontal.CoordQuality, double.NaN, point.ElevationQuality, height, ellipsHeight.CoordQuality);
    }

    /// <summary>
    /// Recomputes a point in local grid north/east centimetres from its own components. Each
    /// component that Adjuster rejects is reset before any value is read. A resultant
    /// traverse-adjustment event makes the result a TravAdjusted instead of a Recomputed.
    /// </summary>
    private Brimeto.Vce.Coordinates.Recomputed RecomputeWithTraverse(CoordinateComponent point, System.Collections.IList events)
    {
        if (!point.IsHorizontalKnown && !point.HasElevation)
        {
            return null;
        }
        // Work continues on the clone, so resetting a component below leaves point itself
        // unchanged. The cast throws if Clone does not return a SurveyCoordinate.
        SurveyCoordinate coordinate = (SurveyCoordinate)point.Clone();
        if (coordinate.HasHorizontal)
        {
            // Horizontal, elevation and ellipsoid height are each offered to Adjuster on their
            // own, so a rejected horizontal does not discard an accepted elevation.
            if (!this.Adjuster.SetComponent(coordinate.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.LocalGridNorthEast_cm, coordinate.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersHorzErr)))
            {
                coordinate.ResetHorizontal();
            }
        }
        if (coordinate.HasElevation)
        {
            if (!this.Adjuster.SetComponent(coordinate.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.LocalGridNorthEast_cm, coordinate.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersVertErr)))
            {
                coordinate.ResetElevation();
            }
        }
        if (coordinate.EllipsHeightKnown)
        {
            if (!this.Adjuster.SetComponent(coordinate.PointNumber, Brimeto.Vce.Coordinates.CoordSystem.LocalGridNorthEast_cm, coordinate.GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.CentimetersGPSHtErr)))
            {
                coordinate.ResetEllipsHeight();
            }
        }
        // A height is taken only when its component is known and its Enabled flag is false;
        // otherwise it stays NaN.
        double ellipsHeight = double.NaN;
        double elevation = double.NaN;
        if (coordinate.HasElevation)
        {
            if (!coordinate.ElevationEnabled)
            {
                elevation = coordinate.Elevation;
            }
        }
        if (coordinate.EllipsHeightKnown)
        {
            if (!coordinate.EllipsHeightEnabled)
            {
                ellipsHeight = coordinate.EllipsHeight;
            }
        }
        // Returns null when no value survived: both grid axes are NaN and neither height was
        // taken.
        if (double.IsNaN(coordinate.Northing4) && double.IsNaN(coordinate.Easting4) && double.IsNaN(elevation) && double.IsNaN(ellipsHeight))
        {
            return null;
        }
        bool traverseAdjusted = false;
        if (events != null)
        {
            foreach (Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent derivationEvent in events)
            {
                if (derivationEvent.IsResultant)
                {
                    // Only a resultant traverse-adjustment event counts. The first one found ends
                    // the scan.
                    if (!(derivationEvent is Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedByTraverseAdjustment))
                    {
                        continue;
                    }
                    traverseAdjusted = true;
                    break;
                }
            }
        }
        if (traverseAdjusted)
        {
            // TravAdjusted takes easting before northing and has no ellipsoid height, so that
            // value is dropped on this path.
            return new Brimeto.Vce.Coordinates.TravAdjusted(coordinate.Easting4, coordinate.Northing4, coordinate.HorizontalQuality, elevation, coordinate.ElevationQuality);
        }
        return new Brimeto.Vce.Coordinates.Recomputed(coordinate.CoordSystem, coordinate.Easting4, coordinate.Northing4, coordinate.HorizontalQuality, elevation, coordinate.ElevationQuality, ellipsHeight, coordinate.EllipsHeightQuality);
    }

    /// <summary>
    /// Returns the first snap-in of the given entity whose coordinate equals the argument, or null
    /// if none matches. The comparison calls Equals on the argument, not on each entity's
    /// coordinate.
    /// </summary>
    private Brimeto.Vce.Coordinates.CoordEntityBase FindEntityByCoordinate(uint entityId, Brimeto.Vce.Coordinates.ICoordinate coordinate)
    {
        if (entityId == 0)
        {
            throw new System.ArgumentException("Entity ID cannot be 0");
        }
        if (coordinate == null)
        {
            throw new System.ArgumentNullException("Coordiante cannot be null");
        }
        Brimeto.Vce.Coordinates.CoordEntityBase found = null;
        System.Collections.IEnumerable snapIns =
            this.compEngine.GetSnapInsForPoint(entityId);
        foreach (Brimeto.Vce.Coordinates.CoordEntityBase entity in snapIns)
        {
            if (coordinate.Equals(entity.Coordinate))
            {
                found = entity;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// The whole computation: the stage loop, then the steps that follow it.
    /// </summary>
    internal void ExecuteComputation()
    {
        this.RunComputation();
        this.Run(this.ActiveProject);
    }

    /// <summary>
    /// Prepares the stations, observed stations and compute requests, then runs the stage loop
    /// until Stage is 14. qualityIndex, retried and photoStationsPending are declared outside the
    /// loop, so their values carry over each time stage 1 is re-entered.
    /// </summary>
    internal void RunComputation()
    {
        this.CollectTraverseStations();
        this.LoadObservedStations((Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics)1);
        this.ApplyComputeRequests((Brimeto.SCS900.Data.VclData.RawDataCache.FilterCharacteristics)1);
        bool retried = false;
        int qualityIndex = 0;
        // currentQuality is updated with qualityIndex throughout the loop, so other methods can
        // read the threshold in use.
        this.currentQuality = this.QualityThresholds[qualityIndex];
        int restartCount = 0;
        bool photoStationsPending = true;
        System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents> primaryPoints = null;
        // The loop always begins with the quality sweep in stage 1.
        this.Stage = (ErrorCodes)1;
        while (this.Stage != (ErrorCodes)14)
        {
            switch (this.Stage)
            {
                case (ErrorCodes)1:
                    {
                        int changedCount = 0;
                        // changedCount keeps growing across the thresholds tried in one visit to
                        // stage 1, so changes made at an earlier threshold still count at a later
                        // one.
                        while (this.Stage == (ErrorCodes)1)
                        {
                            System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents> secondaryPoints;
                            // When the split succeeds, the points are applied at the current
                            // threshold. Thresholds whose integer value exceeds 3000 first try the
                            // pass with the true flag, and the pass with the false flag runs only
                            // if that one changed nothing.
                            if (this.SplitPointsByQuality(this.QualityThresholds[qualityIndex], out primaryPoints, out secondaryPoints))
                            {
                                int highQualityChanges = 0;
                                if ((int)this.QualityThresholds[qualityIndex] > 3000)
                                {
                                    highQualityChanges = this.ApplyPointChanges(primaryPoints, secondaryPoints, true, retried);
                                    changedCount += highQualityChanges;
                                }
                                if (highQualityChanges == 0)
                                {
                                    changedCount += this.ApplyPointChanges(primaryPoints, secondaryPoints, false, retried);
                                }
                                // Any change at a threshold above 3000 leaves the sweep at once
                                // for processing in stage 0. Below that value, a change moves on
                                // to the next threshold.
                                if (changedCount > 0)
                                {
                                    if ((int)this.QualityThresholds[qualityIndex] > 3000)
                                    {
                                        this.Stage = (ErrorCodes)0;
                                        break;
                                    }
                                    this.currentQuality = this.QualityThresholds[++qualityIndex];
                                }
                                else if (qualityIndex == this.QualityThresholds.Length - 1)
                                {
                                    // The first time the last threshold yields nothing, the sweep
                                    // restarts from index 0 and retried is set. The second time,
                                    // it ends the run if processing has already run once. For
                                    // example, with restartCount 0 it goes to stage 0, and with
                                    // restartCount 1 it goes to stage 14.
                                    if (retried)
                                    {
                                        this.Stage = restartCount != 0 ? (ErrorCodes)14 : (ErrorCodes)0;
                                        break;
                                    }
                                    this.currentQuality = this.QualityThresholds[qualityIndex = 0];
                                    retried = true;
                                }
                                else
                                {
                                    this.currentQuality = this.QualityThresholds[++qualityIndex];
                                }
                            }
                            else
                            {
                                // When the split fails at the last threshold, the stage depends
                                // only on restartCount. Before the last threshold, accumulated
                                // changes above 3000 still send the loop to processing.
                                if (qualityIndex == this.QualityThresholds.Length - 1)
                                {
                                    this.Stage = restartCount == 0 ? (ErrorCodes)0 : (ErrorCodes)14;
                                    break;
                                }
                                if ((int)this.QualityThresholds[qualityIndex] > 3000 && changedCount > 0)
                                {
                                    this.Stage = (ErrorCodes)0;
                                    break;
                                }
                                this.currentQuality = this.QualityThresholds[++qualityIndex];
                            }
                        }
                        break;
                    }
                case (ErrorCodes)0:
                    // restartCount counts visits to stage 0. The sweep uses it to tell a first
                    // pass from a later one.
                    restartCount++;
                    // Counts are refreshed here, so the CountsChanged checks in stages 8 to 12
                    // only see changes made since this restart.
                    this.ObservationIndex.RefreshCounts();
                    this.Stage = (ErrorCodes)2;
                    break;
                case (ErrorCodes)2:
                    this.Stage = (ErrorCodes)4;
                    break;
                case (ErrorCodes)4:
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)9;
                    break;
                case (ErrorCodes)9:
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)5;
                    break;
                case (ErrorCodes)5:
                    // Runs once per computation, and only while the current threshold is
                    // Automaticdone. Each camera photo station whose point is among the primary
                    // points of the last split is applied by itself, with an empty secondary set.
                    if (photoStationsPending && this.QualityThresholds[qualityIndex] == Brimeto.Vce.Coordinates.CoordQuality.Automaticdone)
                    {
                        System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents> photoPoints = new System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents>();
                        System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents> emptyPoints = new System.Collections.Generic.Dictionary<uint, BacksightReducer.PointComponents>();
                        System.Collections.Generic.List<BacksightReducer.RawDataEntry> entries = this.StationPointPairs;
                        foreach (BacksightReducer.RawDataEntry entry in entries)
                        {
                            Brimeto.Vce.Data.RawData.RDPhotoStation photoStation = entry.Station as Brimeto.Vce.Data.RawData.RDPhotoStation;
                            if (photoStation != null && photoStation.InstrumentType == Brimeto.Vce.Data.RawData.RDPhotoStation.PhotoInstrumentType.Camera)
                            {
                                Brimeto.Vce.Coordinates.Point stationPoint = this.RawDataCache.IRawDataAccess.FindPoint((Brimeto.Vce.Data.RawData.IPointIDProvider)entry.Station);
                                if (stationPoint != null)
                                {
                                    if (primaryPoints.ContainsKey(stationPoint.SerialNumber))
                                    {
                                        // The dictionary is cleared before each add, so each call
                                        // applies exactly one station point.
                                        photoPoints.Clear();
                                        photoPoints.Add(stationPoint.SerialNumber, primaryPoints[stationPoint.SerialNumber]);
                                        this.ApplyPointChanges(photoPoints, emptyPoints, false, retried);
                                    }
                                }
                            }
                        }
                        photoStationsPending = false;
                    }
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)3;
                    break;
                case (ErrorCodes)3:
                    // A successful traverse adjustment sends the loop back to the quality sweep.
                    // Otherwise processing goes on with stage 6.
                    this.Stage = this.AdjustTraverses() ? (ErrorCodes)1 : (ErrorCodes)6;
                    break;
                case (ErrorCodes)6:
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)7;
                    break;
                case (ErrorCodes)7:
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)8;
                    break;
                case (ErrorCodes)8:
                    this.ProcessRawData(this.Stage);
                    this.Stage = (ErrorCodes)10;
                    // Stages 8, 10, 11 and 12 all go back to stage 0 when the observation counts
                    // changed, so new observations pass through the whole chain again.
                    if (this.ObservationIndex.CountsChanged)
                    {
                        this.Stage = (ErrorCodes)0;
                    }
                    break;
                case (ErrorCodes)10:
                    this.Stage = (ErrorCodes)11;
                    if (this.ObservationIndex.CountsChanged)
                    {
                        this.Stage = (ErrorCodes)0;
                    }
                    break;
                case (ErrorCodes)11:
                    this.DeriveTrajectoryPoints();
                    this.Stage = (ErrorCodes)12;
                    if (this.ObservationIndex.CountsChanged)
                    {
                        this.Stage = (ErrorCodes)0;
                    }
                    break;
                case (ErrorCodes)12:
                    if (this.ObservationIndex.CountsChanged)
                    {
                        this.Stage = (ErrorCodes)0;
                        break;
                    }
                    // Occupied points are processed only when the counts are stable. The loop then
                    // returns to the quality sweep.
                    ObservedPointProcessor processor = new ObservedPointProcessor();
                    processor.ProcessOccupiedPoints(this);
                    this.Stage = (ErrorCodes)1;
                    break;
                default:
                    // Any other stage value ends the loop.
                    this.Stage = (ErrorCodes)14;
                    break;
            }
        }
        // For each list of station setup results, the results that are also events are published.
        // When the list holds a total-station setup, the ones that are errors are held back.
        foreach (System.Collections.Generic.List<Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult> results in this.stationResults.Values)
        {
            bool hasTotalStation = false;
            foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult in results)
            {
                if (setupResult is Brimeto.Vce.Data.Results.ComputationEngine.TotalStationSetupResult)
                {
                    hasTotalStation = true;
                    break;
                }
            }
            foreach (Brimeto.Vce.Data.Results.ComputationEngine.IStationSetupResult setupResult in results)
            {
                if (setupResult is Brimeto.Vce.Data.Results.ComputationEngine.ICompengineEvent)
                {
                    if (!hasTotalStation || !(setupResult is Brimeto.Vce.Data.Results.ComputationEngine.IError))
                    {
                        this.AddEvent((Brimeto.Vce.Data.Results.ComputationEngine.ICompengineEvent)setupResult);
                    }
                }
            }
        }
        // Primary entries are computed before secondary ones, then progress is reported as
        // complete.
        this.ComputeAllPoints(this.PrimaryEntries);
        this.ComputeAllPoints(this.SecondaryEntries);
        this.ComputeProgress(100);
    }
}
