/*
 * Computes a total station's setup (station position, orientation and, when asked, scale) from its
 * backsight observations and records the outcome on a BacksightReducer. ComputeSetup is the entry
 * point: it does nothing when the setup serial already has a result, sends resection and
 * selected-orientation setups to an iterative resection and collected setups to an iterative
 * planar Helmert fit, and stores a failure record when either solver returns false. Each solver
 * gathers the setup's observations, including those inside mean turned angles, and reduces them
 * again on every pass against the latest station estimate. It then merges the horizontal solution
 * with a separately computed station elevation mean and builds a Local2D result coordinate.
 * Orientation, scale, point error, residuals and reduced observations are attached before the
 * result is added to the reducer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.RawData;
using Brimeto.Geodetic.Math;


/// <summary>
/// Holds only static members; it derives from CoordinateAveraging but calls those helpers
/// (AreClose, the quality helpers, ComputeMeanAndQuality) through the class name.
/// </summary>
internal class TotalStationSetupCalculator : CoordinateAveraging
{
    /// <summary>
    /// Returns true only when a new setup result was computed and added to the reducer during this
    /// call. A setup that already has a result returns false without recomputing. A setup type
    /// other than the three handled returns false without a failure record.
    /// </summary>
    internal static bool ComputeSetup(BacksightReducer reducer, CoordinateComponent stationCoordinate, RDTotalStation station)
    {
        //See if we have instrument setup results
        TotalStationSetupResult setupResult = reducer.GetTotalStationSetup(station.StationSetup.SerialNumber);

        // Results are keyed by the setup's serial number, so a setup that already has a result is
        // not computed again.
        if (setupResult == null)
        {
            // SelectedOrientation shares the resection path; ComputeHelmertSetup itself returns
            // false for that type.
            if (station.SetupType == SetupType.Resection || station.SetupType == SetupType.SelectedOrientation)
            {
                // On failure, control falls through to the failure record added below.
                if (ComputeResection(reducer, stationCoordinate, station))
                {
                    return true;
                }
            }
            else if (station.SetupType == SetupType.CollectedSetup)
            {
                if (ComputeHelmertSetup(reducer, stationCoordinate, station))
                {
                    return true;
                }
            }
            else
            {
                // Unsupported setup types leave no entry on the reducer.
                return false;
            }

            //Set the calculation result to fail since we did not get valid results
            reducer.AddTotalStationSetup(new TotalStationSetupFailure_ResectionComps(station.StationSetup.SerialNumber));
        }

        // Also reached after a failure has been recorded.
        return false;
    }

    /// <summary>
    /// Solves the station by an iterative resection. Each pass reduces every active backsight
    /// against the previous station estimate held in nez, feeds distances, angles and their
    /// standard deviations to a fresh SurveyControllerResection, and solves. Passes repeat until
    /// the solution stops moving. A backsight without a usable Local2D definition, a solver
    /// exception or an unsolved pass makes the whole method return false.
    /// </summary>
    private static bool ComputeResection(BacksightReducer reducer, CoordinateComponent stationCoordinate, RDTotalStation station)
    {
        // Tolerance for the convergence test; it is loosened to 0.0001 for very large coordinates.
        double convergence = 0.00001;

        // Current station estimate. It is empty on the first pass and reseeded from each solution,
        // so ComputeGridAndElevation reduces each backsight relative to the latest position.
        SurveyCoordinate nez = new SurveyCoordinate(reducer.Transformer.ITransformer);

        //Get the list of observations
        IList<RawDataBase> setupItems = station.SetupItems;

        //Gather the observations predominantly for working with later
        List<RDTSObservation> resectionObs = new List<RDTSObservation>();

        // Plain observations are taken directly, and mean turned angles contribute each of their
        // member observations; other raw data items are ignored.
        foreach (RawDataBase item in setupItems)
        {
            if (item is RDTSObservation)
            {
                resectionObs.Add(item as RDTSObservation);
            }
            if (item is RDMeanTurnedAngle)
            {
                foreach (RDTSObservation obs in (item as RDMeanTurnedAngle).Observations)
                {
                    resectionObs.Add(obs);
                }
            }
        }

        // Pass budget. The counter is decremented after each solved pass and the method fails when
        // it reaches zero, so a hundredth pass returns false before its convergence test.
        int nIterCount = 100;

        bool isSouthGridAxis = reducer.Transformer.ITransformer.IsSouthGridAxis;
        bool isWestGridAxis = reducer.Transformer.ITransformer.IsWestGridAxis;
        // The axes count as swapped when exactly one grid axis is reversed: south-only or
        // west-only gives true, while both or neither gives false.
        bool isXYSwapped = (isSouthGridAxis != isWestGridAxis);

        SurveyControllerResection resection = null;
        List<ObservationEntry> usedTotalSurveyControllerObservations = null;

        double defInstCenterErr;
        double defTargCenterErr;
        // With AlwaysUseDefaultCenteringErrors set, the instrument's own centering values are
        // ignored.
        if (reducer.DefaultSettings.TotalStationDefaultErrors.AlwaysUseDefaultCenteringErrors == true)
        {
            defInstCenterErr = reducer.DefaultSettings.TotalStationDefaultErrors.InstrumentCenteringError;
            defTargCenterErr = reducer.DefaultSettings.TotalStationDefaultErrors.TargetCenteringError;
        }
        else
        {
            defInstCenterErr = station.Instrument.CenteringError;
            defTargCenterErr = station.Instrument.TargetCenteringError;

            // A missing instrument centering error becomes zero, and a missing target centering
            // error then copies the instrument value, so a NaN instrument value with a NaN target
            // value both end as 0.0.
            if (double.IsNaN(defInstCenterErr))
            {
                defInstCenterErr = 0.0;
            }

            if (double.IsNaN(defTargCenterErr))
            {
                defTargCenterErr = defInstCenterErr;
            }
        }

        // Each pass rebuilds the resection from scratch; only the station estimate in nez carries
        // from one pass to the next.
        do
        {
            //Set the initial estimation
            if (resection != null)
            {
                // The horizontal seed is set only when both components are numbers; a NaN solution
                // component leaves the earlier seed in place.
                if (!double.IsNaN(resection.Northing))
                {
                    if (!double.IsNaN(resection.Easting))
                    {
                        nez.SetHorizontal(resection.Northing, resection.Easting, CoordQuality.Preliminary, 0f);
                    }
                }
                // The elevation seed is independent of the horizontal one.
                if (!double.IsNaN(resection.Elevation))
                {
                    nez.SetElevation(resection.Elevation, CoordQuality.Preliminary, 0f);
                }
            }

            // Reset on each pass so the list holds only the entries of the final solved pass; it
            // later supplies the coordinate qualities and the reduced observations.
            usedTotalSurveyControllerObservations = new List<ObservationEntry>();

            // Centering errors, the scale choice, the reducer's reduction settings and the
            // swapped-axis flag configure each new solver identically on every pass.
            resection = new SurveyControllerResection(
                defInstCenterErr,
                defTargCenterErr,
                (station.ScaleType == ScaleType.FactoredScale),
                station.ScaleFactor,
                reducer.Reductions,
                isXYSwapped);

            // Only active backsights take part; foresights and inactive observations are skipped.
            foreach (RDTSObservation rdItem in resectionObs)
            {
                if (rdItem.IsBackSight == true && rdItem.Status == RawDataStatus.ActiveViewRawData)
                {
                    CoordinateComponent backsightDefinition = null;
                    // The raw observation is resolved to its point through the raw data cache,
                    // then to the reducer's coordinate for that point's serial number.
                    Point point = reducer.RawDataCache.FindPoint(rdItem);
                    if (point != null)
                    {
                        backsightDefinition = reducer.FindPoint(point.SerialNumber);
                    }

                    //Without a usable backsight definition the resection cannot be computed
                    if (backsightDefinition == null || backsightDefinition.CoordSystem != CoordSystem.Local2D || backsightDefinition.IsHorizontalKnown == false && backsightDefinition.HasVertical == false)
                    {
                        // && binds tighter than ||, so a Local2D point is rejected only when it
                        // has neither a known horizontal position nor a vertical component. A
                        // single unusable backsight fails the whole setup.
                        return false;
                    }

                    //Get the backsight values from this point
                    double backsightNorth;
                    double backsightEast;
                    // backsightNorth is used below as the horizontal distance (AddHzDistance and
                    // the 30.0 floor) and backsightEast as the vertical distance (AddVtDistance).
                    // Either may be NaN, which drops the matching observation.
                    reducer.ComputeGridAndElevation(nez, backsightDefinition, rdItem, out backsightNorth, out backsightEast);

                    //Check which parts of the measurement are used
                    bool useHorizontal = (rdItem.ObservationUse == RDTSObservationUse.DataCollection || rdItem.ObservationUse == RDTSObservationUse.HorizontalOnly);
                    // DataCollection enables both parts; HorizontalOnly and VerticalOnly each
                    // enable one.
                    bool useVertical = (rdItem.ObservationUse == RDTSObservationUse.DataCollection || rdItem.ObservationUse == RDTSObservationUse.VerticalOnly);

                    //Determine critcal values (Standard Deviations, etc)

                    //See if we have a valid vertical angle precision to work with.
                    double verticalAngleSdev = station.Instrument.VerticaCircleReadingPrecision;
                    // A missing or near-zero (below 1e-06) vertical precision falls back to the
                    // default.
                    if (double.IsNaN(verticalAngleSdev) || verticalAngleSdev < 1e-06)
                    {
                        verticalAngleSdev = reducer.DefaultSettings.TotalStationDefaultErrors.VerticalAngleSdev;
                    }
                    
                    //Caclulate horizontal distance standard deviation
                    double calculatedHorizontalDistanceSdev = double.NaN;
                    // No distance standard deviation is computed when the reduction gave no
                    // horizontal distance or the horizontal part is unused; it then stays NaN.
                    if (!double.IsNaN(backsightNorth))
                    {
                        if (useHorizontal == true)
                        {
                            ProportionalError obsSlopeDistanceSdev = station.Instrument.EDMPrecision;
                            // The EDM precision counts as absent when it is null, or when its
                            // offset is below 1e-06 and its scale is also below 0.001. One usable
                            // term is enough to keep it.
                            if (obsSlopeDistanceSdev == null || (obsSlopeDistanceSdev.Offset < 1e-06 && obsSlopeDistanceSdev.Scale < 0.001))
                            {
                                obsSlopeDistanceSdev = reducer.DefaultSettings.TotalStationDefaultErrors.SlopeDistanceSdev;
                            }

                            // Converts the slope distance precision into a horizontal distance
                            // standard deviation, using the vertical circle reading and its
                            // precision.
                            calculatedHorizontalDistanceSdev = reducer.Reductions.CalculateHorizontalDistanceStandardDeviation(
                                rdItem.SlopeDistance, obsSlopeDistanceSdev, rdItem.VtCircleReading, verticalAngleSdev, 0, 0);
                        }
                    }

                    //Work with the Hz Circle Precision
                    double horizontalAngleSdev = station.Instrument.HorizontalCircleReadingPrecision;
                    // The default applies only when the horizontal part is used; otherwise the
                    // value stays NaN, and no horizontal angle is added below in that case.
                    if (double.IsNaN(horizontalAngleSdev))
                    {
                        if (useHorizontal == true)
                        {
                            horizontalAngleSdev = reducer.DefaultSettings.TotalStationDefaultErrors.HorizontalCircleReadingSdev;
                        }
                    }

                    //Fill in the backsight
                    resection.AddStation(backsightDefinition.PointNumber, backsightDefinition.Easting4, backsightDefinition.Northing4, backsightDefinition.Elevation);

                    if (!double.IsNaN(backsightNorth))
                    {
                        if (useHorizontal == true)
                        {
                            // The standard deviation computed above is always set when this branch
                            // runs, since both rest on the same two conditions.
                            resection.AddHzDistance(backsightDefinition.PointNumber, rdItem.SerialNumber, backsightNorth, calculatedHorizontalDistanceSdev);
                        }
                    }

                    //Weight of the vertical observation
                    double baseVerticalAngleWeight = System.Math.Sqrt(verticalAngleSdev * verticalAngleSdev + 2.5e-09);

                    // baseVerticalAngleWeight adds a fixed 2.5e-09 variance to the vertical
                    // precision, which gives a floor of 5e-05. For a precision of 1e-05 it is
                    // sqrt(1e-10 + 2.5e-09) ≈ 5.1e-05.
                    if (useVertical == true)
                    {
                        // A reduced vertical distance is preferred when both distances are known;
                        // otherwise the raw vertical circle reading is used as an angle.
                        if (!double.IsNaN(backsightEast) && !double.IsNaN(backsightNorth))
                        {
                            double distanceDolter = backsightNorth;
                            // Short sights are floored at 30.0 before the angular precision is
                            // scaled into a distance precision. A horizontal distance of 12 gives
                            // 30 × 5.1e-05 ≈ 0.0015, and one of 100 gives about 0.0051.
                            if (distanceDolter <= 30.0)
                            {
                                distanceDolter = 30.0;
                            }

                            resection.AddVtDistance(backsightDefinition.PointNumber, rdItem.SerialNumber, backsightEast, distanceDolter * baseVerticalAngleWeight);
                        }
                        else
                        {
                            if (!double.IsNaN(rdItem.VtCircleReading))
                            {
                                double vtReading = rdItem.VtCircleReading;

                                if (rdItem.ObservationType == RDTSObservationType.Reverse)
                                {
                                    // Face-two zenith readings are mirrored to face one: 4.8
                                    // becomes 2π − 4.8 ≈ 1.483.
                                    vtReading = System.Math.PI * 2 - vtReading;
                                }

                                // Instrument and target heights, refraction and curvature are
                                // passed with the angle so the resection can reduce it itself.
                                resection.AddVtAngle(backsightDefinition.PointNumber, rdItem.SerialNumber, vtReading, baseVerticalAngleWeight, station.InstrumentHeight, rdItem.TargetHeight, station.RefractionCoefficient, station.ApplyCurvature);
                            }
                        }
                    }

                    //Reduce the horizontal circle reading
                    double backsightEasting = double.NaN;
                    // backsightEasting holds the reduced horizontal circle reading, not an
                    // easting. It stays NaN when the horizontal part is unused, and it is stored
                    // as the entry's initial value.
                    if (!double.IsNaN(rdItem.HzCircleReading))
                    {
                        if (useHorizontal == true)
                        {
                            backsightEasting = rdItem.HzCircleReading;
                            if (rdItem.ObservationType == RDTSObservationType.Reverse)
                            {
                                // Face-two horizontal readings are turned by half a circle and
                                // normalised with Angle.WholeCircle, so 1.0 becomes about 4.142.
                                backsightEasting = Angle.WholeCircle(backsightEasting + System.Math.PI);
                            }

                            resection.AddHzAngle(backsightDefinition.PointNumber, rdItem.SerialNumber, backsightEasting, horizontalAngleSdev);
                        }
                    }

                    // The entry is recorded for every accepted backsight, even when none of its
                    // parts were added to the resection.
                    usedTotalSurveyControllerObservations.Add(new ObservationEntry(rdItem, backsightDefinition, backsightEasting, backsightNorth, backsightEast, rdItem.Quality));
                }
            }

            bool resectSolveRslt = false;

            try
            {
                // A thrown InvalidOperationException is treated like an unsolved pass.
                resectSolveRslt = resection.Compute();
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }

            if (resectSolveRslt == false)
            {
                return false;
            }

            // This check runs once, on the eleventh pass (the counter reads 90 before its
            // decrement). It loosens the tolerance tenfold when the seed's easting or northing
            // exceeds 10,000,000 in magnitude.
            if (nIterCount == 90 && System.Math.Max(System.Math.Abs(nez.Easting4), System.Math.Abs(nez.Northing4)) > 10000000.0)
            {
                convergence = 0.0001;
            }

            nIterCount--;
            if (nIterCount <= 0)
            {
                return false;
            }
        }
        while (!CoordinateAveraging.AreClose(resection.Northing, nez.Easting4, convergence) || !CoordinateAveraging.AreClose(resection.Easting, nez.Northing4, convergence) || !CoordinateAveraging.AreClose(resection.Elevation, nez.Elevation, convergence));

        // A solution is kept when it has a horizontal position or an elevation; a horizontal part
        // with one NaN component counts as missing.
        if ((double.IsNaN(resection.Northing) || double.IsNaN(resection.Easting)) && double.IsNaN(resection.Elevation))
        {
            return false;
        }

        //Compute the entire ResultCoordinate
        CoordQuality cq = CoordQuality.Preliminary;
        CoordQuality cq2 = CoordQuality.Preliminary;
        
        // ct collects the components computed for the result coordinate, while ct2 collects those
        // the station coordinate actually accepted; ct2 decides below which set is reported.
        CoordComponentType ct = 0;
        CoordComponentType ct2 = 0;
        
        if (double.IsNaN(resection.Northing) == false)
        {
            if (double.IsNaN(resection.Easting) == false)
            {
                ct = (ct | CoordComponentType.Horizontal);

                // Horizontal quality is the worst planar quality among the entries of the final
                // pass.
                cq = CoordinateAveraging.GetWorstPlanarQuality(usedTotalSurveyControllerObservations);

                // A false return from SetHorizontal keeps Horizontal out of ct2, but not out of
                // ct.
                if (stationCoordinate.SetHorizontal(resection.Northing, resection.Easting, cq, 0f) == true)
                {
                    ct2 = (ct2 | CoordComponentType.Horizontal);
                }
            }
        }

        global::ObservationEntry.StationMeasurement gridProjSettings;
        // Computes a separate station elevation mean and its quality; that mean competes with the
        // resection elevation below.
        global::ObservationEntry.ComputeStationMean(reducer, stationCoordinate, station, out gridProjSettings);

        double designElevation = double.NaN;
        if (double.IsNaN(gridProjSettings.MeanValue) == false)
        {
            designElevation = gridProjSettings.MeanValue;
            // A true return from CheckElevation counts as an accepted elevation.
            if (stationCoordinate.CheckElevation(gridProjSettings.MeanValue, gridProjSettings.Quality, 0f) == true)
            {
                ct2 = (ct2 | CoordComponentType.Elevation);
            }

            cq2 = gridProjSettings.Quality;
            ct = (ct | CoordComponentType.Elevation);
        }

        if (double.IsNaN(resection.Elevation) == false)
        {
            CoordQuality elvQuality = CoordinateAveraging.GetWorstHeightQuality(usedTotalSurveyControllerObservations);

            // The resection elevation replaces the mean as design elevation when its quality value
            // compares lower or there is no mean. In either case it is still offered to the
            // station coordinate below.
            if (elvQuality < gridProjSettings.Quality || double.IsNaN(gridProjSettings.MeanValue) == true)
            {
                designElevation = resection.Elevation;
                cq2 = elvQuality;
                ct = (ct | CoordComponentType.Elevation);
            }

            if (stationCoordinate.SetElevation(resection.Elevation, elvQuality, 0f) == true)
            {
                ct2 = (ct2 | CoordComponentType.Elevation);
            }
        }

        // The result is keyed by the setup serial number and the station point number, and
        // labelled with the setup type name.
        TotalStationSetupResult adjustmentResult = new TotalStationSetupResult(station.StationSetup.SerialNumber, stationCoordinate.PointNumber, station.SetupType.ToString());

        //Build the coordinate
        if (ct2 > 0)
        {
            // When any component was accepted, the result reports the accepted set (ct2) with
            // true; the else branch reports the computed set (ct) with false.
            ResultCoordinate resultCoordinate = null;
            if ((ct2 & CoordComponentType.Elevation) > 0)
            {
                // Only an accepted elevation with ellipsoidal height enabled adds the Control flag
                // and carries over the station's ellipsoidal height; the other builds leave it
                // NaN.
                if (stationCoordinate.EllipsHeightEnabled)
                {
                    resultCoordinate = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                        new CoordType(CoordSystem.Local2D, (ct | CoordComponentType.Control)),
                        resection.Northing,
                        resection.Easting,
                        cq,
                        EnabledStatus.Disabled,
                        designElevation,
                        cq2,
                        EnabledStatus.Disabled,
                        stationCoordinate.EllipsHeight,
                        stationCoordinate.EllipsHeightQuality,
                        EnabledStatus.Disabled);
                }
                else
                {
                    resultCoordinate = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                        new CoordType(CoordSystem.Local2D, ct),
                        resection.Northing,
                        resection.Easting,
                        cq,
                        EnabledStatus.Disabled,
                        designElevation,
                        cq2,
                        EnabledStatus.Disabled,
                        Double.NaN,
                        CoordQuality.Preliminary,
                        EnabledStatus.Enabled);
                }
            }
            else
            {
                resultCoordinate = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                    new CoordType(CoordSystem.Local2D, ct),
                    resection.Northing,
                    resection.Easting,
                    cq,
                    EnabledStatus.Disabled,
                    designElevation,
                    cq2,
                    EnabledStatus.Disabled,
                    Double.NaN,
                    CoordQuality.Preliminary,
                    EnabledStatus.Enabled);
            }

            adjustmentResult.SetPointDerivationInfo(stationCoordinate.PointNumber, resultCoordinate, ct2, RawDataStatus.ActiveViewRawData, true);
        }
        else
        {
            ResultCoordinate resultCoordinate = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                new CoordType(CoordSystem.Local2D, ct),
                resection.Northing,
                resection.Easting,
                cq,
                EnabledStatus.Disabled,
                designElevation,
                cq2,
                EnabledStatus.Disabled,
                Double.NaN,
                CoordQuality.Preliminary,
                EnabledStatus.Enabled);
            
            adjustmentResult.SetPointDerivationInfo(stationCoordinate.PointNumber, resultCoordinate, ct, RawDataStatus.ActiveViewRawData, false);
        }

        //Add in the Overall Scale Factor for this adjustment
        if (station.ScaleType == ScaleType.FactoredScale)
        {
            // The scale factor and its standard deviation are reported only for factored-scale
            // setups, the same condition that was passed to the resection's constructor.
            adjustmentResult.SetComputedHorizontalScaleFactor(resection.ScaleFactorHorizontalDistance, resection.ScaleFactorHorizontalDistanceSdev);
        }

        //Convert the resection orientation to a grid azimuth
        adjustmentResult.OrientationAngle = reducer.Transformer.ITransformer.CoordinateAzimuthToGridAzimuth(resection.Orientation);
        // The standard deviation is copied as is, while the orientation above was converted from a
        // coordinate azimuth to a grid azimuth.
        adjustmentResult.OrientationAngleSdev = resection.OrientationSdev;

        //Fill in the derived station values
        double nSdev;
        double eSdev;
        double rSdev;
        resection.ResectionPointStandardDeviations(out nSdev, out eSdev, out rSdev);

        //Fill in the point error of the station
        SymmetricMatrix resectSurveyPointError = null;
        // The point error is a 2×2 matrix with nSdev² and eSdev² on the diagonal and zero
        // covariance; it stays null when nSdev is NaN. rSdev is passed alongside as the second
        // argument.
        if (double.IsNaN(nSdev) == false)
        {
            resectSurveyPointError = new SymmetricMatrix(2);
            resectSurveyPointError.SetAllElementsTo(0d);
            resectSurveyPointError[0, 0] = nSdev * nSdev;
            resectSurveyPointError[1, 1] = eSdev * eSdev;
        }
        adjustmentResult.SetPointError(resectSurveyPointError, rSdev);

        //Add in the residuals
        foreach (RDTSObservation rectRdTsObs in resectionObs)
        {
            double hzDistResidual;
            double vtDistResidual;
            double hzAngResidual;
            double vtAngResidual;
            double pointError;
            double orientationSpecular;
            double stationResidual;
            // Every gathered observation is queried, including foresights and inactive ones; only
            // those for which Residual returns true get an entry.
            if (resection.Residual(rectRdTsObs.SerialNumber, out hzDistResidual, out vtDistResidual, out hzAngResidual, out vtAngResidual, out pointError, out orientationSpecular, out stationResidual) == true)
            {
                adjustmentResult.AddResidual(rectRdTsObs.SerialNumber, hzDistResidual, vtDistResidual, hzAngResidual, stationResidual, orientationSpecular);
            }
        }

        //Add in the Reduced TotalStation Observations
        foreach (ObservationEntry dataItem in usedTotalSurveyControllerObservations)
        {
            // The reduced direction is the grid orientation plus the stored circle reading, so an
            // orientation of 0.5 and a reading of 1.2 give 1.7. Entries whose reading stayed NaN
            // give NaN.
            ReducedTSObservation reducedObs = new ReducedTSObservation(
                dataItem.RawObservation, 
                (adjustmentResult.OrientationAngle + dataItem.InitialValue), 
                dataItem.StandardError, 
                dataItem.ReferenceHeight);

            adjustmentResult.AddReducedTSObservation(reducedObs);
        }

        // Added only after the result is complete; each earlier failure path returns before
        // anything is stored.
        reducer.AddTotalStationSetup(adjustmentResult);

        return true;
    }

    /// <summary>
    /// Solves a collected setup as a planar Helmert fit. Each pass pairs the backsights' known
    /// coordinates with their measured direction and horizontal distance, solves for the instrument
    /// centre, rotation and optional scale, and averages the station elevation from the used
    /// entries. Passes stop after five passes, when the centre moves by at most 0.0001, or when the
    /// centre is NaN.
    /// </summary>
    private static bool ComputeHelmertSetup(BacksightReducer reducer, CoordinateComponent stationCoordinate, RDTotalStation station)
    {
        // Current station estimate, reseeded from each pass's centre and mean elevation for the
        // next reduction.
        SurveyCoordinate vrm = new SurveyCoordinate(reducer.Transformer.ITransformer);

        List<ObservationEntry> trdUsedTotalSurveyControllerPoints = null;


        double meanElevation = double.NaN;
        double meanElevationSdev = double.NaN;
        CoordQuality elevationQuality = CoordQuality.Preliminary;
        CoordQuality usedQp = CoordQuality.Preliminary;
        int itLoopIter = 0;
        // Starts above the 0.0001 threshold so the test cannot end the loop before a change is
        // measured. A pass that cannot measure a change keeps the previous value.
        double positionChange = 1.0;
        HelmertTransformation helmert = null;

        //Get the setup items from the RDTS
        IList<RawDataBase> trdSetupItems = station.SetupItems;

        //Get the local observations
        List<RDTSObservation> hcSspRdTsObsItms = new List<RDTSObservation>();

        // Gathered the same way as for the resection, with mean turned angles flattened into their
        // observations.
        foreach (RawDataBase item in trdSetupItems)
        {
            if (item is RDTSObservation)
            {
                hcSspRdTsObsItms.Add(item as RDTSObservation);
            }

            if (item is RDMeanTurnedAngle)
            {
                foreach (RDTSObservation obs in (item as RDMeanTurnedAngle).Observations)
                {
                    hcSspRdTsObsItms.Add(obs);
                }
            }
        }

        //Setup the orientation
        switch (station.SetupType)
        {
            // Selected-orientation setups are not solved here.
            case SetupType.SelectedOrientation:
                return false;


            case SetupType.CollectedSetup:

                //Do the adjusting loop.
                do
                {
                    // From the second pass on, the estimate is reseeded; the horizontal part is
                    // set only when both centre components are numbers.
                    if (helmert != null)
                    {
                        if (!double.IsNaN(helmert.Center_X))
                        {
                            if (!double.IsNaN(helmert.Center_Y))
                            {
                                vrm.SetHorizontal(helmert.Center_X, helmert.Center_Y, CoordQuality.Preliminary, 0f);
                            }
                        }

                        // meanElevation comes from the previous pass's mean over its used entries.
                        if (!double.IsNaN(meanElevation))
                        {
                            vrm.SetElevation(meanElevation, CoordQuality.Preliminary, 0f);
                        }
                    }

                    trdUsedTotalSurveyControllerPoints = new List<ObservationEntry>();

                    helmert = new HelmertTransformation();

                    foreach (RDTSObservation trdTsObs in hcSspRdTsObsItms)
                    {
                        //Only back sights are added to the adjustment
                        if (!trdTsObs.IsBackSight)
                        {
                            continue;
                        }

                        if (trdTsObs.Status != RawDataStatus.ActiveViewRawData)
                        {
                            continue;
                        }

                        //Get the backsight definition
                        CoordinateComponent backsightDefinitionRecord = null;
                        Point backsightPoint = reducer.RawDataCache.FindPoint(trdTsObs);
                        if (backsightPoint != null)
                        {
                            backsightDefinitionRecord = reducer.FindPoint(backsightPoint.SerialNumber);
                        }

                        //Without a usable backsight definition the setup cannot be computed
                        if (backsightDefinitionRecord == null || backsightDefinitionRecord.CoordSystem != CoordSystem.Local2D || backsightDefinitionRecord.IsHorizontalKnown == false)
                        {
                            // Stricter than the resection: the point must be Local2D with a known
                            // horizontal position, because the fit is planar. A single unusable
                            // backsight fails the whole setup.
                            return false;
                        }

                        //Get the backsight values from this point
                        double backsightNorth;
                        double backsightEast;
                        // As in the resection, backsightNorth is the horizontal distance paired
                        // with the direction, and backsightEast feeds only the vertical test
                        // below.
                        reducer.ComputeGridAndElevation(vrm, backsightDefinitionRecord, trdTsObs, out backsightNorth, out backsightEast);

                        // someTest1 marks horizontal use and someTest2 marks vertical use;
                        // DataCollection sets both.
                        bool someTest1 = (trdTsObs.ObservationUse == RDTSObservationUse.DataCollection || trdTsObs.ObservationUse == RDTSObservationUse.HorizontalOnly);
                        bool someTest2 = (trdTsObs.ObservationUse == RDTSObservationUse.DataCollection || trdTsObs.ObservationUse == RDTSObservationUse.VerticalOnly);

                        double hzReading = trdTsObs.HzCircleReading;
                        // Face-two directions are turned by half a circle so that all pairs share
                        // face-one directions.
                        if (trdTsObs.ObservationType == RDTSObservationType.Reverse)
                        {
                            hzReading = Angle.WholeCircle(hzReading + System.Math.PI);
                        }

                        // Each backsight gets one entry, holding the reduced direction as its
                        // initial value; the flag keeps it from being listed twice when both parts
                        // qualify.
                        ObservationEntry rslt = new ObservationEntry(trdTsObs, backsightDefinitionRecord, hzReading, backsightNorth, backsightEast, trdTsObs.Quality);
                        bool alreadyAdded = false;

                        //Add in the vertical observations
                        if (someTest2 == true)
                        {
                            // A vertical part qualifies the entry for the elevation mean but adds
                            // nothing to the Helmert fit.
                            if (!double.IsNaN(backsightEast))
                            {
                                if (!double.IsNaN(trdTsObs.VtCircleReading))
                                {
                                    trdUsedTotalSurveyControllerPoints.Add(rslt);
                                    alreadyAdded = true;
                                }
                            }
                        }

                        //Add in the horizontal observations
                        if (someTest1 == true)
                        {
                            if (!double.IsNaN(backsightNorth))
                            {
                                if (!double.IsNaN(hzReading))
                                {
                                    if (alreadyAdded == false)
                                    {
                                        trdUsedTotalSurveyControllerPoints.Add(rslt);
                                    }

                                    // Each common point pairs the grid coordinates (easting,
                                    // northing) with the polar measurement (direction, horizontal
                                    // distance) under the observation's serial number. That serial
                                    // number later finds the entry again for the residuals.
                                    helmert.AddCommonPointPlanar(trdTsObs.SerialNumber, backsightDefinitionRecord.Easting4, backsightDefinitionRecord.Northing4, hzReading, backsightNorth);
                                }
                            }
                        }
                    }

                    bool solveResult = false;
                    try
                    {
                        // Scale is estimated only for factored-scale setups; the setup's scale
                        // factor is passed as well.
                        solveResult = helmert.Compute(station.ScaleType == ScaleType.FactoredScale, station.ScaleFactor);
                    }
                    catch (System.InvalidOperationException)
                    {
                        return false;
                    }

                    if (solveResult == false)
                    {
                        return false;
                    }

                    //Get the mean elevation of the station
                    CoordinateAveraging.ComputeMeanAndQuality(trdUsedTotalSurveyControllerPoints, out meanElevation, out meanElevationSdev, out elevationQuality);

                    //Compute the "difference" between the HelmertTransform Center and the resulting setup position, asuuming we know an x/y position
                    if (vrm.IsHorizontalKnown == true)
                    {
                        // Only the horizontal distance between the seed and the new centre is
                        // measured. A shift of 0.003 and 0.004 gives 0.005, which is still above
                        // 0.0001, so another pass runs if fewer than five have run. Without a
                        // known seed, the previous value stays.
                        if (!double.IsNaN(helmert.Center_Y))
                        {
                            if (!double.IsNaN(helmert.Center_X))
                            {
                                positionChange = System.Math.Sqrt((vrm.Easting4 - helmert.Center_X) * (vrm.Easting4 - helmert.Center_X) + (vrm.Northing4 - helmert.Center_Y) * (vrm.Northing4 - helmert.Center_Y));
                            }
                        }
                    }

                    // The loop ends without failure after five passes even if the centre is still
                    // moving; the last pass's solution is used.
                    itLoopIter++;
                } while ((!double.IsNaN(helmert.Center_Y)) && (!double.IsNaN(helmert.Center_X)) && itLoopIter < 5 && positionChange > 0.0001);


                //Fill in the coordinates
                if ((double.IsNaN(helmert.Center_X) == false && double.IsNaN(helmert.Center_Y) == false) || (double.IsNaN(meanElevation) == false))
                {
                    // Same scheme as the resection: coordType1 lists the computed components, and
                    // coordType2 lists those the station coordinate accepted.
                    CoordComponentType coordType1 = 0;
                    CoordComponentType coordType2 = 0;

                    if ((double.IsNaN(helmert.Center_X) == false) && (double.IsNaN(helmert.Center_Y) == false))
                    {
                        // Horizontal quality is the worst planar quality among the entries of the
                        // final pass.
                        usedQp = CoordinateAveraging.GetWorstPlanarQuality(trdUsedTotalSurveyControllerPoints);
                        coordType1 = (coordType1 | CoordComponentType.Horizontal);

                        if (stationCoordinate.SetHorizontal(helmert.Center_X, helmert.Center_Y, usedQp, 0f) == true)
                        {
                            coordType2 = (coordType2 | CoordComponentType.Horizontal);
                        }
                    }

                    global::ObservationEntry.StationMeasurement gridProjSettings;
                    global::ObservationEntry.ComputeStationMean(reducer, stationCoordinate, station, out gridProjSettings);

                    double designElevation = double.NaN;
                    // The station elevation mean competes with the Helmert mean elevation, just as
                    // it competes with the resection elevation.
                    if (!double.IsNaN(gridProjSettings.MeanValue) == true)
                    {
                        designElevation = gridProjSettings.MeanValue;
                        if (stationCoordinate.CheckElevation(gridProjSettings.MeanValue, gridProjSettings.Quality, 0f) == true)
                        {
                            coordType2 = (coordType2 | CoordComponentType.Elevation);
                        }

                        elevationQuality = gridProjSettings.Quality;
                        coordType1 = (coordType1 | CoordComponentType.Elevation);
                    }

                    if (!double.IsNaN(meanElevation))
                    {
                        CoordQuality converQuality = CoordinateAveraging.GetWorstHeightQuality(trdUsedTotalSurveyControllerPoints);

                        // The Helmert mean becomes the design elevation when its quality value
                        // compares lower than the station mean's, or when there is no station
                        // mean.
                        if (converQuality < gridProjSettings.Quality || double.IsNaN(gridProjSettings.MeanValue))
                        {
                            designElevation = meanElevation;
                            elevationQuality = converQuality;
                            coordType1 = (coordType1 | CoordComponentType.Elevation);
                        }

                        if (stationCoordinate.SetElevation(meanElevation, converQuality, 0f) == true)
                        {
                            coordType2 = (coordType2 | CoordComponentType.Elevation);
                        }
                    }


                    TotalStationSetupResult hwUsdAdjRslt = new TotalStationSetupResult(station.StationSetup.SerialNumber, stationCoordinate.PointNumber, station.SetupType.ToString());
                    if (coordType2 > 0)
                    {
                        ResultCoordinate coord1 = null;

                        if ((coordType2 & CoordComponentType.Elevation) > 0)
                        {
                            // Only an accepted elevation with ellipsoidal height enabled carries
                            // over the Control flag and the station's ellipsoidal height.
                            if (stationCoordinate.EllipsHeightEnabled == true)
                            {
                                coord1 = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                                    new CoordType(CoordSystem.Local2D, (coordType1 | CoordComponentType.Control)),
                                    helmert.Center_X,
                                    helmert.Center_Y,
                                    usedQp,
                                    EnabledStatus.Disabled,
                                    designElevation,
                                    elevationQuality,
                                    EnabledStatus.Disabled,
                                    stationCoordinate.EllipsHeight,
                                    stationCoordinate.EllipsHeightQuality,
                                    EnabledStatus.Disabled);
                            }
                            else
                            {
                                coord1 = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                                    new CoordType(CoordSystem.Local2D, coordType1),
                                    helmert.Center_X,
                                    helmert.Center_Y,
                                    usedQp,
                                    EnabledStatus.Disabled,
                                    designElevation,
                                    elevationQuality,
                                    EnabledStatus.Disabled,
                                    double.NaN,
                                    CoordQuality.Preliminary,
                                    EnabledStatus.Enabled);
                            }

                            hwUsdAdjRslt.SetPointDerivationInfo(stationCoordinate.PointNumber, coord1, coordType2, RawDataStatus.ActiveViewRawData, true);
                        }
                        else
                        {
                            coord1 = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                                new CoordType(CoordSystem.Local2D, coordType1),
                                helmert.Center_X,
                                helmert.Center_Y,
                                usedQp,
                                EnabledStatus.Disabled,
                                designElevation,
                                elevationQuality,
                                EnabledStatus.Disabled,
                                double.NaN,
                                CoordQuality.Preliminary,
                                EnabledStatus.Enabled);

                            hwUsdAdjRslt.SetPointDerivationInfo(stationCoordinate.PointNumber, coord1, coordType2, RawDataStatus.ActiveViewRawData, true);
                        }
                    }
                    else
                    {
                        ResultCoordinate coord2 = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(
                            new CoordType(CoordSystem.Local2D, coordType1),
                            helmert.Center_X,
                            helmert.Center_Y,
                            usedQp,
                            EnabledStatus.Disabled,
                            designElevation,
                            elevationQuality,
                            EnabledStatus.Disabled,
                            double.NaN,
                            CoordQuality.Preliminary,
                            EnabledStatus.Enabled);

                        // No component was accepted, so the computed set is reported with false.
                        hwUsdAdjRslt.SetPointDerivationInfo(stationCoordinate.PointNumber, coord2, coordType1, RawDataStatus.ActiveViewRawData, false);
                    }

                    //Add in the Overall Scale Factor for this setup
                    if (station.ScaleType == ScaleType.FactoredScale)
                    {
                        hwUsdAdjRslt.SetComputedHorizontalScaleFactor(helmert.ScaleFactor, helmert.ScaleFactorSdev);
                    }

                    // The Helmert rotation is converted from a coordinate azimuth to a grid
                    // azimuth.
                    hwUsdAdjRslt.OrientationAngle = reducer.Transformer.ITransformer.CoordinateAzimuthToGridAzimuth(helmert.Rotation);

                    //Fill in the derived setup values
                    station.OrientationAngle = hwUsdAdjRslt.OrientationAngle;

                    // The grid orientation has also been written back onto the station passed in,
                    // which the resection path does not do.
                    hwUsdAdjRslt.OrientationAngleSdev = helmert.RotationSdev;

                    //Fill in the point error of the Setup Point
                    SymmetricMatrix objPosPrecisionValue = null;
                    // The single instrument point standard error supplies both diagonal variances,
                    // so 0.002 gives 4e-06 in each. The elevation standard deviation from the mean
                    // is passed with it.
                    if (double.IsNaN(helmert.StdError_InsrumentPoint) == false)
                    {
                        objPosPrecisionValue = new SymmetricMatrix(2);
                        objPosPrecisionValue.SetAllElementsTo(0d);
                        objPosPrecisionValue[0, 0] = helmert.StdError_InsrumentPoint * helmert.StdError_InsrumentPoint;
                        objPosPrecisionValue[1, 1] = objPosPrecisionValue[0, 0];
                    }
                    hwUsdAdjRslt.SetPointError(objPosPrecisionValue, meanElevationSdev);

                    //Add in the residuals
                    foreach (uint dbTieID in helmert.PointPairIDs)
                    {
                        double skippedValue;
                        double xResidual;
                        double yResidual;
                        // The first two outputs are discarded into the same variable; only the x
                        // and y residuals are kept.
                        helmert.GetResult(dbTieID, out skippedValue, out skippedValue, out xResidual, out yResidual);
                        ObservationEntry resPt = null;
                        
                        // Matched by serial number. Each pair ID was added in the final pass
                        // together with an entry for the same observation, and this lookup relies
                        // on that.
                        foreach (ObservationEntry rslt in trdUsedTotalSurveyControllerPoints)
                        {
                            if (rslt.RawObservation.SerialNumber == dbTieID)
                            {
                                resPt = rslt;
                                break;
                            }
                        }

                        // The x and y residuals fill the first two residual slots, the entry's own
                        // Residual fills the third, and the last two are NaN.
                        hwUsdAdjRslt.AddResidual(dbTieID, xResidual, yResidual, resPt.Residual, double.NaN, double.NaN);
                    }

                    //Add in the reduced TotalStation observations
                    foreach (ObservationEntry rslt in trdUsedTotalSurveyControllerPoints)
                    {
                        // Reduced direction = grid orientation + stored face-one reading, as in
                        // the resection.
                        hwUsdAdjRslt.AddReducedTSObservation(new ReducedTSObservation(rslt.RawObservation, hwUsdAdjRslt.OrientationAngle + rslt.InitialValue, rslt.StandardError, rslt.ReferenceHeight));
                    }

                    // Added only on this success path; on any failure, ComputeSetup records the
                    // failure instead.
                    reducer.AddTotalStationSetup(hwUsdAdjRslt);

                    return true;
                }

                // The fit produced neither a centre nor a mean elevation.
                return false;



            // Other types, including Resection, are not handled here.
            default:
                break;
        }

        return false;
    }
}
