/*
 * Works out a total station's orientation angle, and optionally its horizontal scale factor, from
 * its backsight observations, and stores either a setup result or a failure record with the
 * BacksightReducer. The two public checks accept different sets of setup types and both hand off
 * to ComputeTSSetupBacksight. For each usable backsight, that method finds a grid azimuth to the
 * target, either from both reduced coordinates or from recorded azimuths and cached bearing means,
 * and subtracts the circle reading to get one orientation angle. These angles are combined in an
 * inverse-variance weighted mean, with observations whose status is not Normal used only when no
 * Normal ones exist. The mean then fills in missing observation azimuths, scale, residuals and
 * backsight azimuths before the result is stored.
 */
using System;
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Math = System.Math;

internal class StationOrientation
{
    // this controls how much the setup point can help the solution
    private const float nodeSetupMetricErrorAs2dDistance = 0.0f;

    /// <summary>
    /// Only fixed-common-orientation and backsight setups are computed here; any other type returns
    /// false and records nothing.
    /// </summary>
    public static bool IsSetupTypeTwoValid(BacksightReducer pDataExtractor, CoordinateComponent pReducedData, RDTotalStation pTS)
    {
        if (pTS.SetupType == SetupType.STSetupFixedCommonOrientation || pTS.SetupType == SetupType.STSetupBacksight)
        {
            return ComputeTSSetupBacksight(pDataExtractor, pReducedData, pTS);
        }
        return false;
    }

    /// <summary>
    /// Backsight setups pass this check and IsSetupTypeTwoValid. Whichever runs second finds the
    /// stored entry for the same serial and returns false.
    /// </summary>
    public static bool IsSetupTypeOneValid(BacksightReducer pDataExtractor, CoordinateComponent pReducedData, RDTotalStation pTS)
    {
        if (pTS.SetupType == SetupType.STSetupCoordinate || pTS.SetupType == SetupType.STSetupBacksight || pTS.SetupType == SetupType.STSetupFixedForwardOrientation)
        {
            return ComputeTSSetupBacksight(pDataExtractor, pReducedData, pTS);
        }
        return false;
    }

    /// <summary>
    /// Computes orientation and horizontal scale for a total station raw data
    /// </summary>
    private static bool ComputeTSSetupBacksight(BacksightReducer pDataExtractor, CoordinateComponent pReducedData, RDTotalStation pTS)
    {
        // Anything already stored under this station serial ends the computation, so each station
        // is reduced at most once.
        var existingResults = pDataExtractor.GetTotalStationSetup(pTS.StationSetup.SerialNumber);
        if (existingResults != null)
        {
            return false;
        }

        var coordSystem = pReducedData.CoordSystem;
        // Both a state-plane system and a known horizontal position are required, because every
        // coordinate-based azimuth and distance below starts from this station.
        if ((coordSystem != CoordSystem.STATEPLANE) || (!pReducedData.IsHorizontalKnown))
        {
            pDataExtractor.AddTotalStationSetup(new TotalStationSetupFailure_NoGridCoordKnownForStation(pTS.StationSetup.SerialNumber));
            return false;
        }

        TotalStationSetupResult tsSetupResult = null;

        // May create tsSetupResult through the ref parameter; if it is still null, one is built
        // after the mean is computed.
        ObservationEntry.DeriveStationPoints(pDataExtractor, pReducedData, pTS, ref tsSetupResult, nodeSetupMetricErrorAs2dDistance);
        var setupItems = pTS.SetupItems;

        var listOfOrientationAngles = new List<double>();
        var listOfFallbackOrientationAngles = new List<double>();
        // One-dimensional mean: each entry is a single orientation angle weighted by a 1x1
        // variance.
        var orientationWeightedMean = new WeightedMean(1, true);
        var fallbackWeightedMean = new WeightedMean(1, true);
        var measurements = new List<BacksightRecord>();
        var scaleCorrections = new List<double>();
        var listOfScaleFactors = new List<double>();


        // if we dont like our error values, substitute in more appropriate ones
        var errorVector = pTS.Instrument.EDMPrecision;
        // EDM precision is replaced when it is missing, when both terms are effectively zero
        // (offset under 1e-6 and scale under 0.001), or when the settings force defaults. It is
        // used only to weight the scale factor.
        if (errorVector == null || (errorVector.Offset < 0.000001 && errorVector.Scale < 0.001) ||
            pDataExtractor.DefaultSettings.TotalStationDefaultErrors.AlwaysUseDefaultMeasurementErrors)
            errorVector = pDataExtractor.DefaultSettings.TotalStationDefaultErrors.SlopeDistanceSdev;
        
        // centering errors
        double instrumentCenteringError = pTS.Instrument.CenteringError;
        // NaN means no centering error was supplied, so the default is used. The same applies to
        // the target below.
        if (double.IsNaN(instrumentCenteringError) || pDataExtractor.DefaultSettings.TotalStationDefaultErrors.AlwaysUseDefaultCenteringErrors)
            instrumentCenteringError = pDataExtractor.DefaultSettings.TotalStationDefaultErrors.InstrumentCenteringError;
        double targetCenteringError = pTS.Instrument.TargetCenteringError;
        if (double.IsNaN(targetCenteringError) || pDataExtractor.DefaultSettings.TotalStationDefaultErrors.AlwaysUseDefaultCenteringErrors)
            targetCenteringError = pDataExtractor.DefaultSettings.TotalStationDefaultErrors.TargetCenteringError;
        
        // get all TS observations
        List<RDTSObservation> observations = new List<RDTSObservation>();
        // Flattens the setup: plain observations are taken directly and a mean turned angle
        // contributes each of its child observations.
        foreach (RawDataBase item in setupItems)
        {
            if (item is RDTSObservation)
            {
                observations.Add(item as RDTSObservation);
            }
            
            if (item is RDMeanTurnedAngle)
            {
                foreach (RDTSObservation obsvn in ((RDMeanTurnedAngle) item).Observations)
                {
                    observations.Add(obsvn);
                }
            }
            
        }

        // convert observations to horizontal angle
        foreach (RDTSObservation backsightObsvn in observations)
        {
            var hzAngle = backsightObsvn.HzCircleReading;
            if (backsightObsvn.ObservationType == RDTSObservationType.ReverseFace)
            {
                // A reverse-face circle reading is half a turn from the face-left one, so π is
                // added. For example, 3.5 rad becomes about 6.64 rad. The value is not wrapped
                // back into 0..2π.
                hzAngle += System.Math.PI;
            }
            
            // Rejected observations are skipped entirely. Any other non-Normal status is still
            // reduced, but goes to the fallback mean.
            if (backsightObsvn.IsBackSight && backsightObsvn.Status != RawDataStatus.Rejected)
            {
                // only use backsight observations
                if (!double.IsNaN(hzAngle))
                {
                    double mathBearing = double.NaN;
                    double arcDistribution = double.NaN;
                    double horizontalDistance = double.NaN;

                    // Resolves the target point first from the raw data cache, then as a reduced
                    // coordinate by its serial.
                    Point backsightPoint = pDataExtractor.RawDataCache.FindPoint(backsightObsvn);
                    CoordinateComponent backsightReducedPoint = null;
                    if (backsightPoint != null)
                    {
                        backsightReducedPoint = pDataExtractor.FindPoint(backsightPoint.SerialNumber);
                    }

                    if (backsightReducedPoint != null && backsightReducedPoint.CoordSystem == CoordSystem.STATEPLANE &&
                        backsightReducedPoint.IsHorizontalKnown)
                    {
                        // Bearing from station to target is turned into an azimuth and then into a
                        // grid azimuth.
                        mathBearing =
                            pDataExtractor.Reductions.ConvertBearingToAzimuth(
                                pDataExtractor.Reductions.MathBrgByCoord(pReducedData.BuildFullCoordinate(), backsightReducedPoint.BuildFullCoordinate()));
                        mathBearing = pDataExtractor.Transformer.ITransformer.CoordinateAzimuthToGridAzimuth(mathBearing);

                        pDataExtractor.ComputeGridAndElevation(pReducedData, backsightReducedPoint, backsightObsvn, out horizontalDistance, out arcDistribution);

                        if (!double.IsNaN(horizontalDistance))
                        {
                            // scaleCorrections gets the reduced measured distance and
                            // listOfScaleFactors gets the coordinate distance. Both are appended
                            // together, so index i in each list refers to the same backsight.
                            scaleCorrections.Add(horizontalDistance);

                            double[] distances = new double[2];
                            // Plain 2D grid difference. For example, dE 60 and dN 80 gives a
                            // distance of 100.
                            distances[0] = backsightReducedPoint.Easting4 - pReducedData.Easting4;
                            distances[1] = backsightReducedPoint.Northing4 - pReducedData.Northing4;
                            var theDistance = new Vector(distances);
                            listOfScaleFactors.Add(theDistance.Distance);
                        }
                    }
                    else // back to the original method, if we cant use our more accurate space data
                    {
                        // Looks for an azimuth in three places, in order: records in this setup,
                        // then azimuths stored for the station, then a cached bearing mean. Each
                        // later source is tried only while mathBearing is still NaN.
                        IEnumerable<RawDataBase> aSetupEnumerator = setupItems;
                        foreach (RawDataBase rawData in aSetupEnumerator)
                        {
                            RDAzimuth rawAzimuthObj = rawData as RDAzimuth;
                            if ((rawAzimuthObj != null))
                            {
                                // A record counts only if it was converted from a bearing, has
                                // Normal status, and runs from this station to this backsight
                                // point.
                                if (rawAzimuthObj.AzimuthType == AzimuthType.ConvertedFromBearing && rawAzimuthObj.Status == RawDataStatus.Normal &&
                                    rawAzimuthObj.PointID == backsightObsvn.PointID && rawAzimuthObj.Station.PointID == pTS.PointID)
                                {
                                    mathBearing = rawAzimuthObj.Azimuth;
                                    break;
                                }
                            }
                        }
                        if (double.IsNaN(mathBearing))
                        {
                            foreach (RDAzimuth azimuthObj in pDataExtractor.GetStationAzimuths(pReducedData.PointNumber))
                            {
                                if (azimuthObj.AzimuthType == AzimuthType.ConvertedFromBearing && azimuthObj.Status == RawDataStatus.Normal &&
                                    azimuthObj.PointID == backsightObsvn.PointID && azimuthObj.Station.PointID == pTS.PointID)
                                {
                                    mathBearing = azimuthObj.Azimuth;
                                    break;
                                }
                            }
                        }
                        if (double.IsNaN(mathBearing))
                        {
                            BearingMean bearingMean = (BearingMean)pDataExtractor.ProcessState.GetCachedCalculateFeatureObject(RawDataKey.Observations.Azimuth, pReducedData.PointNumber, pReducedData, backsightPoint.SerialNumber, backsightReducedPoint);
                            if (bearingMean != null && !double.IsNaN(bearingMean.MeanBearing))
                            {
                                // The cached mean is a bearing, so it is converted to an azimuth
                                // and then from grid to coordinate azimuth.
                                mathBearing = pDataExtractor.Reductions.ConvertBearingToAzimuth(bearingMean.MeanBearing);
                                mathBearing = pDataExtractor.Transformer.CSD.GridAzimuthToCoordinateAzimuth(mathBearing);
                            }
                        }
                    }

                    if (double.IsNaN(mathBearing))
                    {
                        // Records a failure under the station serial but carries on with the next
                        // observation. If another backsight succeeds, the result is also added
                        // under the same serial at the end.
                        pDataExtractor.AddTotalStationSetup(new TotalStationSetupFailure_NoBacksightAzimuth(pTS.StationSetup.SerialNumber));
                        continue;
                    }

                    // these angles are math because all azimuths have been converted to math
                    double orientationAngle = mathBearing - hzAngle;

                    SymmetricMatrix varianceMatrix = new SymmetricMatrix(1);
                    double sdev = backsightObsvn.HzAngleStdDev;
                    if (pDataExtractor.DefaultSettings.TotalStationDefaultErrors.AlwaysUseDefaultMeasurementErrors || double.IsNaN(backsightObsvn.HzAngleStdDev))
                        sdev = pDataExtractor.DefaultSettings.TotalStationDefaultErrors.HorizontalCircleReadingSdev;
                    // Variance starts as the circle-reading variance. Centering terms below add
                    // (error/distance)² rad² each. For example, 0.002 m at 100 m adds 4e-10.
                    varianceMatrix[0, 0] = sdev * sdev;

                    // Centering terms need a known distance above 1 mm, which also keeps the
                    // division away from zero.
                    if (!Double.IsNaN(horizontalDistance) && horizontalDistance > 0.001)
                    {
                        varianceMatrix[0, 0] += (instrumentCenteringError * instrumentCenteringError) / (horizontalDistance * horizontalDistance);
                        varianceMatrix[0, 0] += (targetCenteringError * targetCenteringError) / (horizontalDistance * horizontalDistance);
                    }
                    if (backsightObsvn.Status == RawDataStatus.Normal)
                    {
                        listOfOrientationAngles.Add(orientationAngle);
                        orientationWeightedMean.Add(new double[] { orientationAngle }, varianceMatrix);
                    }
                    else
                    {
                        listOfFallbackOrientationAngles.Add(orientationAngle);
                        fallbackWeightedMean.Add(new double[] { orientationAngle }, varianceMatrix);
                    }
                    // Kept for both Normal and fallback angles, so residuals and backsight
                    // azimuths cover every backsight that got an azimuth.
                    BacksightRecord measurement = new BacksightRecord {Observation = backsightObsvn, Azimuth = mathBearing, CircleReading = hzAngle, BacksightSerial = backsightPoint.SerialNumber};
                    measurements.Add(measurement);
                }
            }
        }

        var orientationAnglesToUse = listOfOrientationAngles;
        var weightedMeanToUse = orientationWeightedMean;

        // With no Normal angles, the fallback set is used and a fallback notice is recorded before
        // the result.
        if (orientationAnglesToUse.Count == 0)
        {
            if (listOfFallbackOrientationAngles.Count == 0)
            {
                pDataExtractor.AddTotalStationSetup(new TotalStationSetupFailure_NoBacksightObs(pTS.StationSetup.SerialNumber));
                return false;
            }
            pDataExtractor.AddTotalStationSetup(new TotalStationSetupFailure_BacksightObsFallback(pTS.StationSetup.SerialNumber));

            orientationAnglesToUse = listOfFallbackOrientationAngles;
            weightedMeanToUse = fallbackWeightedMean;
        }

        //calculate mean orientation
            
        double orientationAngle_2pi;
        double meanError;
        try
        {
            Vector meanVector;
            SymmetricMatrix meanMatrix;
            bool meanForcedConvergence;
            // The orientation comes from the weighted mean. The error comes from
            // Angle.AngleMeanValue over the plain list, and is NaN for a single angle.
            weightedMeanToUse.CalculateMean(out meanVector, out meanMatrix, out meanForcedConvergence);
            orientationAngle_2pi = meanVector[0];

            double meanValue, stdDev;
            Angle.AngleMeanValue(orientationAnglesToUse, out meanValue, out stdDev, out meanError);
            if (orientationAnglesToUse.Count < 2)
                meanError = Double.NaN;
        }
        catch (InvalidOperationException)
        {
            // Failure of either mean is reported as an orientation computation failure and no
            // result is stored.
            pDataExtractor.AddTotalStationSetup(new TotalStationSetupFailure_OrientationAngleComps(pTS.StationSetup.SerialNumber));
            return false;
        }

        if (tsSetupResult == null)
        {
            tsSetupResult = new TotalStationSetupResult(pTS.StationSetup.SerialNumber, pReducedData.PointNumber, pTS.SetupType.ToString());
        }
        tsSetupResult.OrientationAngle = orientationAngle_2pi;
        tsSetupResult.OrientationAngleSdev = meanError;
        // Copied onto the raw station, so later use of pTS sees the new orientation.
        pTS.OrientationAngle = tsSetupResult.OrientationAngle; 

        // Reduced observations still lacking an azimuth get orientation plus their circle reading.
        foreach (ReducedTSObservation observation in tsSetupResult.Observations)
        {
            if (double.IsNaN(observation.Azimuth))
            {
                RDTSObservation tsObservation = pDataExtractor.RawDataCache.GetRawData(observation.ObsSerial) as RDTSObservation;
                if (tsObservation != null)
                {
                    observation.Azimuth = orientationAngle_2pi + tsObservation.HzCircleReading;
                }
            }
        }

        // Scale is computed only for user scale type, and only when at least one backsight
        // produced a measured distance.
        if (pTS.ScaleType == ScaleType.User && scaleCorrections.Count > 0)
        {
            WeightedMean scaleWeightedMean = new WeightedMean(1);
            for (int i = 0; i < scaleCorrections.Count; i++)
            {
                // Ratio of coordinate distance to measured distance. For example, 100.02 / 100.00
                // gives 1.0002.
                double vectorVal = listOfScaleFactors[i]/scaleCorrections[i];
                SymmetricMatrix matrix = new SymmetricMatrix(1);
                // Weight comes from EDM precision: offset squared plus (scale × 1e-6 × distance)
                // squared, with the scale term read as parts per million, plus both centering
                // errors squared.
                matrix[0, 0] =
                    System.Math.Pow(errorVector.Offset, 2) + System.Math.Pow(errorVector.Scale*1e-6, 2)*System.Math.Pow(scaleCorrections[i], 2);

                matrix[0, 0] += (System.Math.Pow(instrumentCenteringError, 2) + System.Math.Pow(targetCenteringError, 2));

                scaleWeightedMean.Add(new double[] { vectorVal }, matrix);
            }
            Vector resultVector;
            SymmetricMatrix resultMatrix;
            bool forcedConvergence;

            bool couldCalc = scaleWeightedMean.CalculateMean(out resultVector, out resultMatrix, out forcedConvergence);
            // If the mean cannot be calculated, no scale factor is set and the result keeps
            // whatever DeriveStationPoints gave it.
            if (couldCalc)
            {
                tsSetupResult.SetComputedHorizontalScaleFactor(resultVector[0], System.Math.Sqrt(resultMatrix[0,0]));
            }
        }

        // Residuals need at least two backsights, because with one the residual is zero by
        // construction.
        if (measurements.Count > 1)
        {

            foreach (BacksightRecord measurement in measurements)
            {
                // Residual is azimuth minus reading minus the mean orientation, wrapped by
                // HalfCircle. It goes into the horizontal-angle slot and the other slots are NaN.
                double residual = Angle.HalfCircle(measurement.Azimuth - measurement.CircleReading - orientationAngle_2pi);
                tsSetupResult.AddResidual(measurement.Observation.SerialNumber, double.NaN, double.NaN, double.NaN, residual, double.NaN);
            }
        }

        //add angle calcuations 

        foreach (BacksightRecord measurement in measurements)
        {
            tsSetupResult.AddBacksightAzimuth(measurement.BacksightSerial, measurement.Azimuth);
        }
        // Stored only after all fields are filled, and true is returned only on this path.
        pDataExtractor.AddTotalStationSetup(tsSetupResult);

        return true;
    }

    /// <summary>
    /// One entry per reduced backsight: the observation, the azimuth found for it, its
    /// face-adjusted circle reading and the target point serial.
    /// </summary>
    private class BacksightRecord
    {
        public RDGenericObs Observation;
        public double Azimuth;
        public double CircleReading;
        public uint BacksightSerial;
    }
}
