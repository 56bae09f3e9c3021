/*
 * Reduces repeated observations between one pair of points into a single mean per observation
 * kind. GNSS vectors get a weighted mean with covariance; levelling, total-station, bearing,
 * ground-vector and laser observations get plain or angular averages. Each Compute...Mean method
 * takes the from-to and to-from sets and wraps every raw record through the wrapper. It turns
 * reverse observations to point from-to by negating deltas or heights, or by removing half a turn
 * from azimuths, and returns a result object carrying both sets. The residual methods run later on
 * an existing mean and raise events on the BacksightReducer when values reach tolerance.
 * GetPoint_AvgIfNecessary supplies the anchor coordinate that both the GNSS mean and its residuals
 * are computed from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Reductions;
using Brimeto.SCS900.Data.VclData;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;
using RawDataWrapper = Brimeto.SCS900.Data.VclData.RDWrapper;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Computes the means of observations between two points and their residuals.
    /// </summary>
    class MeanComputations
    {
        /// <summary>
        /// This method is used to calculate the weighted mean
        /// of the GNSS vectors
        /// </summary>
        public static CompResult ComputeGpsVectorMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            RDWObservation rawObject = null;
            RDWRTKVector rtkObject = null;
            RDWObservation rawObject2 = null;
            RDWRTKVector rtkObject2 = null;
            // res holds the covariance of the vector currently being added to the weighted mean;
            // it is only filled when more than one observation exists.
            SymmetricMatrix res = null;

            // If both collections are empty, no out call overwrites deltas, so the
            // single-observation branch at the end builds the result from these three NaN
            // components.
            double[] value = new double[3] { double.NaN, double.NaN, double.NaN };
            double[] deltas = value;
            // count is the number of observations supplied, not the number that compute
            // successfully; it alone decides whether a weighted mean is built.
            int count = obsFromTo.Count + obsToFrom.Count;

            // Calculate the weighted mean.
            WeightedMean mean = null;
            // With zero or one observation no WeightedMean exists, and the lone vector's deltas
            // become the result directly, without covariance.
            if (count > 1)
            {
                mean = new WeightedMean(3);
            }

            // Determine from point geometry.
            bool fromIsPoint;
            // The anchor is the from point, or the to point when the from point does not qualify;
            // fromIsPoint records which end it is and is handed to every vector computation below.
            ICoordinate fromPoint = GetPoint_AvgIfNecessary(ce, from, to, out fromIsPoint);
            if (fromPoint == null)
            {
                // When neither end yields an anchor, the from block's source override is used;
                // without one there is no coordinate to compute vectors from, so no mean is
                // returned.
                if (fromBlockAttribs.HasSourceOverride)
                {
                    fromPoint = fromBlockAttribs.SourceCoordinate;
                }
                else
                {
                    return null;
                }
            }

            // First to second
            foreach (RDGenericObs iRD in obsFromTo)
            {
                rawObject = vclRDWrapper.CreateObject(iRD);
                rtkObject = rawObject as RDWRTKVector;
                // fromIsPoint tells the vector whether the anchor lies at its own start; deltas is
                // always reassigned by this out call, even when it returns false.
                if (rtkObject.ComputeGroundVectorFreshly(fromPoint, fromIsPoint, out deltas))
                {
                    if (count > 1)
                    {
                        // GetVarCov prefers the vector's own WGS84 covariance and otherwise
                        // rotates a default local matrix into the anchor's frame.
                        res = GetVarCov(ce, from, to, rtkObject, fromPoint);
                        if (!mean.Add(deltas, res))
                        {
                            // A vector that the weighted mean rejects aborts the whole mean with
                            // an exception instead of being skipped.
                            throw new Exception("DataMeanGPSFailure");
                        }
                    }
                }
            }

            // Second to first
            foreach (RDGenericObs iRDd in obsToFrom)
            {
                rawObject2 = vclRDWrapper.CreateObject(iRDd);
                rtkObject2 = rawObject2 as RDWRTKVector;
                // A to-from vector starts at the other end, so the anchor flag is inverted for it.
                if (rtkObject2.ComputeGroundVectorFreshly(fromPoint, !fromIsPoint, out deltas))
                {
                    // Negating turns a to-from vector into a from-to one, e.g. (10.0, -4.0, 2.0)
                    // becomes (-10.0, 4.0, -2.0), so both directions are averaged with the same
                    // sign.
                    deltas[0] *= -1;
                    deltas[1] *= -1;
                    deltas[2] *= -1;

                    // With a single observation the negated deltas are kept for the result below
                    // and no covariance is needed.
                    if (count <= 1)
                    {
                        continue;
                    }

                    res = GetVarCov(ce, from, to, rtkObject2, fromPoint);
                    if (!mean.Add(deltas, res))
                    {
                        throw new Exception("DataMeanGPSFailure");
                    }
                }
            }

            // Determine mean result.
            GPSVectorMean result = new GPSVectorMean(from, to, obsFromTo, obsToFrom);
            if (count > 1)
            {
                Vector meanVector;
                SymmetricMatrix m;
                bool isArc;
                // If the weighted mean cannot be computed, no result is returned at all.
                if (mean.CalculateMean(out meanVector, out m, out isArc))
                {
                    result.XYZ = meanVector;
                    result.Covariance = m;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Here deltas is whatever the last vector computation produced; because count is
                // at most one, that is the only observation, already negated if it was a reverse
                // one.
                result.XYZ = new Vector(deltas);
            }
            return result;
        }

        /// <summary>
        /// Raises a TiltOrientation event for each vector in the first list that is not both
        /// tilt-compensated and carrying valid tilt information, when its second tilt output
        /// reaches the limit from the settings.
        /// </summary>
        private static void ProcessTilt(BacksightReducer ce, ArrayList observations, ArrayList unls)
        {
            if (ce == null)
            {
                throw new Exception("DataSingleLayerMissing");
            }

            // The settings parameter must hold a boxed double, otherwise the cast throws.
            double tiltLimit = (double)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 63202));

            foreach (RTKVector vector in observations)
            {
                // Vectors already compensated with valid tilt data need no check and are skipped.
                if (vector.ApplyTiltCompensation && vector.TiltInformation.IsValid)
                {
                    continue;
                }

                double thirdMinutes;
                double thirdX;
                double thirdY;
                double thirdZ;

                vector.CalculateTiltData(out thirdX, out thirdY, out thirdZ, out thirdMinutes);

                // The comparison is inclusive, so a value exactly equal to the limit also raises
                // an event.
                if (thirdY >= tiltLimit)
                {
                    ce.AddEvent(new TiltOrientation(thirdY, vector.SerialNumber, ce.Units));
                }
            }
        }

        /// <summary>
        /// This method computes the residuals of the GNSS vectors
        /// against their mean and the covariance in the local system
        /// </summary>
        public static void ComputeVectorMeanResiduals(BacksightReducer ce, IMeanResult meanResult)
        {
            // Compares every GNSS vector of an existing mean with that mean and builds fresh
            // Residual entries. Any value at or over tolerance raises an event. Finally, the
            // mean's covariance is rotated into local north/east/height.
            if (ce == null)
            {
                throw new Exception("DataSingleLayerMissing");
            }

            // meanResult is also cast to GPSVectorMean and BidirectionalMean below, so the object
            // must be all three types at once.
            MeanResult mean = meanResult as MeanResult;
            List<uint> excludedSerials = new List<uint>();
            // Serials already present in the mean's residuals are gathered here; the loops skip
            // those vectors, and the list assigned at the end holds entries only for vectors not
            // listed before.
            foreach (Residual residual in mean.Residuals)
            {
                if (!excludedSerials.Contains(residual.ObsSerial))
                {
                    excludedSerials.Add(residual.ObsSerial);
                }
            }

            ArrayList residuals = new ArrayList();
            double horizontalTolerance = (double)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 58378));
            double verticalTolerance = (double)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 61277));
            double[] reducedMean = null;
            // The mean's ground deltas point from-to and are the reference both residual loops
            // compare against.
            double[] meanDeltas = ((GPSVectorMean)meanResult).DeltaXYZGround;
            uint from = ((BidirectionalMean)meanResult).From;
            uint to = ((BidirectionalMean)meanResult).To;
            bool fromIsPoint;
            ICoordinate fromPoint = GetPoint_AvgIfNecessary(ce, from, to, out fromIsPoint);
            ArrayList obsFromTo;
            ArrayList obsToFrom;
            // The observation lists are rebuilt from the raw data cache, keeping only the serials
            // that took part in the mean.
            GetMeanObservations(ce, mean, out obsFromTo, out obsToFrom);
            ProcessTilt(ce, obsFromTo, obsToFrom);
            // The mean is reduced at the from point, and each vector is reduced at its own
            // station, so residuals are compared in reduced components.
            ce.Transformer.ReduceGPSVector(ce.FindPoint(from), meanDeltas, out reducedMean);

            foreach (RTKVector vector in obsFromTo)
            {
                if (excludedSerials.Contains(vector.SerialNumber))
                {
                    continue;
                }

                // The station is resolved through the raw data cache to its serial and then to the
                // computed point; vectors whose station is not 3D produce no residual.
                CoordinateComponent station = ce.FindPoint(ce.RawDataCache.FindPoint(vector.Station).SerialNumber);
                if (!station.Is3D)
                {
                    continue;
                }

                double[] deltas = null;
                double[] reduced = null;
                // WGS84 vectors are recomputed from the same anchor as the mean; other vector
                // types use their stored ground deltas.
                if (vector.RawVectorType == RTKVector.VectorType.WGS84)
                {
                    vector.CalculateGroundVector(fromPoint, fromIsPoint, out deltas);
                }
                else
                {
                    deltas = new double[3] { vector.DeltaXGround, vector.DeltaYGround, vector.DeltaZGround };
                }
                ce.Transformer.ReduceGPSVector(station, deltas, out reduced);

                // The horizontal residual is the planar distance, the vertical residual the
                // absolute height difference, and the spatial residual the 3D distance, e.g. mean
                // (100.00, 50.00, 2.00) against vector (100.03, 49.96, 2.05) gives 0.05, 0.05 and
                // about 0.0707.
                double horizontal = Math.Sqrt(Math.Pow(reducedMean[0] - reduced[0], 2.0) + Math.Pow(reducedMean[1] - reduced[1], 2.0));
                double vertical = Math.Abs(reducedMean[2] - reduced[2]);
                double spatial = Math.Sqrt(Math.Pow(reducedMean[0] - reduced[0], 2.0) + Math.Pow(reducedMean[1] - reduced[1], 2.0) + Math.Pow(reducedMean[2] - reduced[2], 2.0));
                // The same inclusive test both raises the event and sets the exceed flag stored in
                // the Residual.
                if (horizontal >= horizontalTolerance)
                {
                    ce.AddEvent(new HorizontalVectorResidual(horizontal, vector.SerialNumber, ce.Units));
                }
                if (vertical >= verticalTolerance)
                {
                    ce.AddEvent(new VerticalVectorResidual(vertical, vector.SerialNumber, ce.Units));
                }
                // The stored component deltas use the unreduced vector deltas, not the reduced
                // values used for the tolerance test.
                residuals.Add(new Residual(vector.SerialNumber, horizontal, horizontal >= horizontalTolerance, vertical, vertical >= verticalTolerance, spatial,
                    meanDeltas[0] - deltas[0], meanDeltas[1] - deltas[1], meanDeltas[2] - deltas[2]));
            }

            foreach (RTKVector vector in obsToFrom)
            {
                if (excludedSerials.Contains(vector.SerialNumber))
                {
                    continue;
                }

                CoordinateComponent station = ce.FindPoint(ce.RawDataCache.FindPoint(vector.Station).SerialNumber);
                if (!station.Is3D)
                {
                    continue;
                }

                double[] deltas = null;
                double[] reduced = null;
                if (vector.RawVectorType == RTKVector.VectorType.WGS84)
                {
                    // Reverse vectors start at the other end, so the anchor flag is inverted as in
                    // the mean computation.
                    vector.CalculateGroundVector(fromPoint, !fromIsPoint, out deltas);
                }
                else
                {
                    deltas = new double[3] { vector.DeltaXGround, vector.DeltaYGround, vector.DeltaZGround };
                }
                ce.Transformer.ReduceGPSVector(station, deltas, out reduced);

                // Subtracting -1.0 times the reduced value adds it, flipping the reverse vector to
                // from-to before comparing, e.g. mean x 10.00 and reverse x -9.98 give a
                // difference of 0.02.
                double horizontal = Math.Sqrt(Math.Pow(reducedMean[0] - -1.0 * reduced[0], 2.0) + Math.Pow(reducedMean[1] - -1.0 * reduced[1], 2.0));
                double vertical = Math.Abs(reducedMean[2] - -1.0 * reduced[2]);
                double spatial = Math.Sqrt(Math.Pow(reducedMean[0] - -1.0 * reduced[0], 2.0) + Math.Pow(reducedMean[1] - -1.0 * reduced[1], 2.0) + Math.Pow(reducedMean[2] - -1.0 * reduced[2], 2.0));
                if (horizontal >= horizontalTolerance)
                {
                    ce.AddEvent(new HorizontalVectorResidual(horizontal, vector.SerialNumber, ce.Units));
                }
                if (vertical >= verticalTolerance)
                {
                    ce.AddEvent(new VerticalVectorResidual(vertical, vector.SerialNumber, ce.Units));
                }
                // The stored deltas are flipped the same way so both directions report residuals
                // with one sign convention.
                residuals.Add(new Residual(vector.SerialNumber, horizontal, horizontal >= horizontalTolerance, vertical, vertical >= verticalTolerance, spatial,
                    meanDeltas[0] - -1.0 * deltas[0], meanDeltas[1] - -1.0 * deltas[1], meanDeltas[2] - -1.0 * deltas[2]));
            }

            // The new list replaces the mean's residuals entirely.
            mean.Residuals = residuals;

            // The rotation uses the first two Cartesian ordinates of the anchor, the same inputs
            // GetVarCov uses for the reverse rotation.
            Component component = fromPoint.GetComponent(CoordComponentType.Cartesian);
            RotateToLocalSystem rotation = new RotateToLocalSystem(component[0], component[1]);
            SymmetricMatrix covariance = ((GPSVectorMean)meanResult).Covariance;
            // Without a covariance on the mean, CovarianceNEH is set to null rather than left with
            // an earlier value.
            if (covariance != null)
            {
                mean.CovarianceNEH = rotation.RotateToLocal(covariance);
                return;
            }
            mean.CovarianceNEH = null;
        }

        /// <summary>
        /// This method reports the residuals of a mean turned angle
        /// that exceed the tolerances
        /// </summary>
        public static void ComputeMtaResiduals(BacksightReducer ce, IMeanResult meanResult)
        {
            // meanResult must be a ReducedTSObservation whose ObsSerial resolves in the raw data
            // cache to an RDMeanTurnedAngle.
            ReducedTSObservation observation = meanResult as ReducedTSObservation;
            RDMeanTurnedAngle meanAngle = ce.RawDataCache.GetRawData(observation.ObsSerial) as RDMeanTurnedAngle;
            double horizontalTolerance = (double)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 62085));
            double verticalTolerance = (double)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 59704));
            ProportionalError slopeError = (ProportionalError)ce.CompSettings.GetParameter(XorCharTransform.Transform("", 61212));
            // The slope tolerance grows with distance: scale in parts per million times the slope
            // distance, plus the offset, e.g. 250 m with scale 2 and offset 0.003 gives 0.0005 +
            // 0.003 = 0.0035.
            double slopeTolerance = meanAngle.SlopeDistance * slopeError.Scale * 0.000001 + slopeError.Offset;

            double residual;
            // Each component is tested by its largest absolute residual, and only strictly greater
            // values raise an event.
            if ((residual = GetMaxResidual(meanAngle.IHorizontalAngle.HzAngleResiduals)) > horizontalTolerance)
            {
                ce.AddEvent(new HorizontalMtaResidual(residual, meanAngle.SerialNumber, ce.Units));
            }
            if ((residual = GetMaxResidual(meanAngle.IVerticalAngle.VtAngleResiduals)) > verticalTolerance)
            {
                ce.AddEvent(new VerticalMtaResidual(residual, meanAngle.SerialNumber, ce.Units));
            }
            if ((residual = GetMaxResidual(meanAngle.ISlopeDistance.SlopeResiduals)) > slopeTolerance)
            {
                ce.AddEvent(new SlopeMtaResidual(residual, meanAngle.SerialNumber, ce.Units));
            }
        }

        /// <summary>
        /// Returns the largest absolute residual, e.g. -0.004 and 0.002 give 0.004; an empty list
        /// yields 0, which never exceeds a non-negative tolerance.
        /// </summary>
        private static double GetMaxResidual(List<ITSMeanResidual> residuals)
        {
            double max = 0;
            foreach (ITSMeanResidual residual in residuals)
            {
                max = Math.Max(max, Math.Abs(residual.Residual));
            }
            return max;
        }

        /// <summary>
        /// Selects, per direction, the cached observations whose serials belong to the mean,
        /// keeping the order in which the cache returns them.
        /// </summary>
        private static void GetMeanObservations(BacksightReducer ce, CompResult result, out ArrayList obsFromTo, out ArrayList obsToFrom)
        {
            obsFromTo = new ArrayList();
            obsToFrom = new ArrayList();
            // The table is used only as a set of serials for constant-time membership tests.
            Hashtable meanSerials = new Hashtable();
            BidirectionalMean mean = (BidirectionalMean)result;
            foreach (uint serial in mean.RawObsSerials)
            {
                meanSerials[serial] = true;
            }

            uint from = mean.From;
            uint to = mean.To;
            foreach (RDGenericObs obs in ce.RawDataCache.GetObservationsFromTo(from, to))
            {
                if (meanSerials.ContainsKey(obs.SerialNumber))
                {
                    obsFromTo.Add(obs);
                }
            }
            foreach (RDGenericObs obs in ce.RawDataCache.GetObservationsFromTo(to, from))
            {
                if (meanSerials.ContainsKey(obs.SerialNumber))
                {
                    obsToFrom.Add(obs);
                }
            }
        }

        /// <summary>
        /// Picks the anchor coordinate for GNSS vector work. The from point qualifies when it
        /// exists and has either an ellipsoidal-height-only flag or a source override. Otherwise
        /// the to point is used, but only when it exists and has the ellipsoidal-height-only flag.
        /// In that case fromIsPoint is false. Failing both, null is returned.
        /// </summary>
        private static ICoordinate GetPoint_AvgIfNecessary(BacksightReducer ce, uint from, uint to, out bool fromIsPoint)
        {
            fromIsPoint = true;
            CoordinateComponent point = ce.FindPoint(from);
            if (point == null || (!point.HasEllipsHeightOnly && !point.HasSourceOverride))
            {
                fromIsPoint = false;
                point = ce.FindPoint(to);
                if (point == null || !point.HasEllipsHeightOnly)
                {
                    return null;
                }
            }
            // A source override wins over the LLH coordinate for whichever end was chosen.
            if (point.HasSourceOverride)
            {
                return point.SourceCoordinate;
            }
            return point.LlhCoordinate;
        }

        /// <summary>
        /// Returns the covariance to weight a vector with: the vector's WGS84 matrix when present,
        /// otherwise its default local matrix rotated out of the local frame at the anchor.
        /// </summary>
        private static SymmetricMatrix GetVarCov(BacksightReducer ce, uint from, uint to, RDWRTKVector getVecObj, ICoordinate fromPoint)
        {
            SymmetricMatrix ret = getVecObj.VarCovarMatrix_WGS84;
            if (ret != null)
            {
                return ret;
            }

            ret = getVecObj.Default_VarCovarMatrix_NEH;
            bool fromIsPoint;
            // The anchor is looked up again here, replacing the passed-in coordinate.
            fromPoint = GetPoint_AvgIfNecessary(ce, from, to, out fromIsPoint);
            // Without an anchor or a Cartesian component, the default local matrix is returned
            // unrotated.
            if (fromPoint != null && fromPoint.HasComponent(CoordComponentType.Cartesian))
            {
                CoordComponentType[] arrComp = new CoordComponentType[1] { CoordComponentType.Cartesian };

                double[] ordArray = fromPoint.GetPosition(arrComp);
                RotateToLocalSystem fromSys = new RotateToLocalSystem(ordArray[0], ordArray[1]);
                ret = fromSys.RotateFromLocal(ret);
            }
            return ret;
        }

        /// <summary>
        /// This method is used to mean
        /// the lev observation
        /// </summary>
        public static CompResult ComputeLevellingMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            // Averages levelling height differences from both directions, skipping NaN values. A
            // count of zero leaves HeightDifference as the result type initialises it.
            RDWObservation rawObject = null;
            RDWLevelling levObject = null;
            RDWObservation rawObject2 = null;
            RDWLevelling levObject2 = null;
            double hgtDiff = 0;
            int count = 0;

            foreach (RDGenericObs iRD in obsFromTo)
            {
                rawObject = vclRDWrapper.CreateObject(iRD);
                levObject = rawObject as RDWLevelling;
                if (!double.IsNaN(levObject.HeightDifference))
                {
                    hgtDiff += levObject.HeightDifference;
                    count++;
                }
            }
            foreach (RDGenericObs iRDd in obsToFrom)
            {
                rawObject2 = vclRDWrapper.CreateObject(iRDd);
                levObject2 = rawObject2 as RDWLevelling;
                if (!double.IsNaN(levObject2.HeightDifference))
                {
                    // Reverse height differences are negated, e.g. forward 1.234 and 1.238 with
                    // reverse -1.236 average to 1.236.
                    hgtDiff += (-1.0) * levObject2.HeightDifference;
                    count++;
                }
            }
            LevelingMean result = new LevelingMean(from, to, obsFromTo, obsToFrom);
            if (count > 0)
            {
                result.HeightDifference = hgtDiff / count;
            }
            return result;
        }

        /// <summary>
        /// This method is used to mean the 
        /// EDM and Inst + Target height observation
        /// </summary>
        public static CompResult ComputeTotalStationMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            // Averages only the from-to total-station observations, returning null when there are
            // none. It means the vertical angles, slope distances, grid horizontal distances and
            // height differences. It also propagates distance and angle errors into the result.
            if (obsFromTo.Count == 0)
            {
                return null;
            }
            ArrayList valueList = new ArrayList();
            double sumSlopeDistances = 0;
            double sumDistances = 0;
            double sumHtDifference = 0;
            int observationCount = 0;
            int distanceCount = 0;
            int heightCount = 0;
            double meanVAngle = double.NaN;
            double meanSlopeDistance = double.NaN;
            double meanDistance = double.NaN;
            double meanHeightDifference = double.NaN;
            double sumErrorDistances = double.NaN;
            double sumMeanErrorAngles = double.NaN;
            double errorHeightDifference = double.NaN;
            double errorDistance = double.NaN;

            foreach (RDGenericObs iTS in obsFromTo)
            {
                RDWTSObservation tsrawObject = vclRDWrapper.CreateObject(iTS) as RDWTSObservation;
                RDTotalStation station = iTS.Station as RDTotalStation;
                if (!double.IsNaN(tsrawObject.VerticalAngle))
                {
                    valueList.Add(tsrawObject.VerticalAngle);
                }
                double slopeDistance = tsrawObject.SlopeDistance;
                double hzlDistance = double.NaN;

                // A grid horizontal distance is counted only when the slope distance exists and
                // the reduction is not CONVERSION_INVALID; observationCount and distanceCount
                // therefore advance together.
                if (!double.IsNaN(slopeDistance) && (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateGridHorizontalDistance(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs,
                    tsrawObject.VerticalAngle, ce.Transformer.ApplySeaLevelReduction, ce.CompSettings.MeanProjectElevation, tsrawObject.RefractionCoefficient,
                    station.ApplyCurvature, slopeDistance, out hzlDistance)))
                {
                    sumSlopeDistances += slopeDistance;
                    sumDistances += hzlDistance;
                    distanceCount++;
                    observationCount++;
                }
                double heightDifference = double.NaN;
                // The height difference is attempted even when no horizontal distance was
                // computed, in which case hzlDistance is still NaN.
                if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateElevationDifference(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs,
                    tsrawObject.VerticalAngle, slopeDistance, hzlDistance, tsrawObject.InstrumentHeight, tsrawObject.TargetHeight, ce.Transformer.ApplySeaLevelReduction,
                    ce.CompSettings.MeanProjectElevation, ce.CompSettings.DefaultEarthRadius, tsrawObject.RefractionCoefficient, station.ApplyCurvature, out heightDifference))
                {
                    sumHtDifference += heightDifference;
                    heightCount++;
                }
                // The distance error is taken from the first observation with a slope distance:
                // its own standard error, else the instrument EDM precision, else the default
                // settings, e.g. offset 0.002 and scale 2 at 150 m give 0.0023.
                if (double.IsNaN(sumErrorDistances))
                {
                    if (!double.IsNaN(slopeDistance))
                    {
                        sumErrorDistances = tsrawObject.StdErrorSlopeDistance;
                        if (double.IsNaN(sumErrorDistances))
                        {
                            ProportionalError precision = ((RDTotalStation)iTS.Station).Instrument.EDMPrecision;
                            if (precision != null)
                            {
                                sumErrorDistances = precision.Offset + (precision.Scale * slopeDistance * 0.000001);
                            }
                            if (double.IsNaN(sumErrorDistances))
                            {
                                sumErrorDistances = ce.DefaultSettings.TotalStationDefaultErrors.SlopeDistanceSdev.Offset + (ce.DefaultSettings.TotalStationDefaultErrors.SlopeDistanceSdev.Scale * slopeDistance * 0.000001);
                            }
                        }
                    }
                }
                // The vertical angle error follows the same first-found chain: observation,
                // instrument, then default settings.
                if (double.IsNaN(sumMeanErrorAngles))
                {
                    if (!double.IsNaN(tsrawObject.VerticalAngle))
                    {
                        sumMeanErrorAngles = ((RDTSObservation)iTS).VAngleStdDev;
                        if (double.IsNaN(sumMeanErrorAngles))
                        {
                            sumMeanErrorAngles = ((RDTotalStation)iTS.Station).Instrument.VerticaCircleReadingPrecision;
                            if (double.IsNaN(sumMeanErrorAngles))
                            {
                                sumMeanErrorAngles = ce.DefaultSettings.TotalStationDefaultErrors.VerticalAngleSdev;
                            }
                        }
                    }
                }
            }
            // Dividing by the square root of the counts turns a single observation's error into
            // the error of the mean, e.g. 0.0023 over 4 observations gives 0.00115.
            sumErrorDistances /= Math.Sqrt((double)observationCount);
            sumMeanErrorAngles /= Math.Sqrt((double)valueList.Count);

            // Each mean stays NaN when its count is zero, because the helpers leave the value
            // untouched.
            CalculateMeanAngle(valueList, ref meanVAngle);
            CalculateMean(sumSlopeDistances, observationCount, ref meanSlopeDistance);
            CalculateMean(sumDistances, distanceCount, ref meanDistance);
            CalculateMean(sumHtDifference, heightCount, ref meanHeightDifference);

            // The height difference error weights the distance error by sin² and the angle error
            // by cos² of the mean vertical angle times the squared slope distance; the distance
            // error swaps the sine and cosine.
            errorHeightDifference = Math.Pow(Math.Sin(meanVAngle), 2.0) * sumErrorDistances + (Math.Pow(meanSlopeDistance, 2.0)) * (Math.Pow(Math.Cos(meanVAngle), 2.0)) * sumMeanErrorAngles;
            errorDistance = sumErrorDistances * Math.Pow(Math.Cos(meanVAngle), 2.0) + sumMeanErrorAngles * (Math.Pow(meanSlopeDistance, 2.0)) * (Math.Pow(Math.Sin(meanVAngle), 2.0));

            TotalStationMean result = new TotalStationMean(from, to, obsFromTo, meanSlopeDistance, sumErrorDistances, meanVAngle, sumMeanErrorAngles, meanDistance,
                errorHeightDifference, meanHeightDifference, errorDistance);

            return result;
        }

        /// <summary>
        /// Leaves mean unchanged when count is zero, so the caller's NaN initial value survives.
        /// </summary>
        private static void CalculateMean(double total, int count, ref double mean)
        {
            if (count > 0)
            {
                mean = total / count;
            }
        }

        /// <summary>
        /// An empty list leaves the value untouched; an InvalidOperationException from the angle
        /// mean yields NaN.
        /// </summary>
        private static void CalculateMeanAngle(IList iValueList, ref double oMeanValue)
        {
            if (iValueList.Count > 0)
            {
                try
                {
                    oMeanValue = Angle.AngleMeanValue(iValueList);
                }
                catch (InvalidOperationException)
                {
                    oMeanValue = double.NaN;
                }
            }
        }

        /// <summary>
        /// This method is used to calculate the mean 
        /// of the bearings
        /// </summary>
        public static CompResult ComputeBearingMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            // Collects bearings from both directions and averages them with Angle.AngleMeanValue.
            // When they disagree, it raises a failure event per observation and sets the mean to
            // NaN.
            ArrayList bearingsList = new ArrayList();
            Brimeto.Vce.Data.RawData.AzimuthType azimuthType;

            foreach (RDGenericObs vIterator in obsFromTo)
            {
                RDWObservation vRawObject = vclRDWrapper.CreateObject(vIterator);
                RDWAzimuth azimuthAngleObject = vRawObject as RDWAzimuth;
                // Forward grid azimuths are converted to coordinate azimuths, rotated by the
                // transformer's azimuth rotation, and turned into bearings.
                double azimuth = ce.Transformer.ITransformer.GridAzimuthToCoordinateAzimuth(azimuthAngleObject.GetGridAzimuth(fromBlockAttribs, toBlockAttribs));
                if (!double.IsNaN(azimuth))
                {
                    azimuth += ce.Transformer.AzimuthRotation;
                    bearingsList.Add(ce.Reductions.ConvertAzimuthToBearing(azimuth));
                }
            }
            foreach (RDGenericObs vIterator2 in obsToFrom)
            {
                RDWObservation vRawObject2 = vclRDWrapper.CreateObject(vIterator2);
                RDWAzimuth azimuthAngleObject = vRawObject2 as RDWAzimuth;
                // Reverse observations use the blocks in to-from order, and half a turn is removed
                // afterwards, e.g. 200° becomes 20°.
                double azimuth = ce.Transformer.ITransformer.GridAzimuthToCoordinateAzimuth(azimuthAngleObject.GetGridAzimuth(toBlockAttribs, fromBlockAttribs));
                if (!double.IsNaN(azimuth))
                {
                    azimuth += ce.Transformer.AzimuthRotation;
                    bearingsList.Add(ce.Reductions.ConvertAzimuthToBearing(Angle.WholeCircle(azimuth - 3.1415926535897931)));
                }
            }
            // When no grid azimuth was usable, the raw azimuth of the first valid from-to
            // observation is used alone, as the break stops after one.
            if (bearingsList.Count == 0)
            {
                foreach (RDGenericObs vIterator3 in obsFromTo)
                {
                    RDWObservation vRawObject = vclRDWrapper.CreateObject(vIterator3);
                    RDWAzimuth azimuthObject = vRawObject as RDWAzimuth;
                    double azimuth = ce.Transformer.ITransformer.GridAzimuthToCoordinateAzimuth(azimuthObject.GetAzimuth(out azimuthType));
                    if (!double.IsNaN(azimuth))
                    {
                        azimuth += ce.Transformer.AzimuthRotation;
                        bearingsList.Add(ce.Reductions.ConvertAzimuthToBearing(azimuth));
                        break;
                    }
                }
            }
            // Only if that also fails is the first valid reverse raw azimuth tried, turned by half
            // a turn.
            if (bearingsList.Count == 0)
            {
                foreach (RDGenericObs vIterator4 in obsToFrom)
                {
                    RDWObservation vRawObject = vclRDWrapper.CreateObject(vIterator4);
                    RDWAzimuth azimuthObject = vRawObject as RDWAzimuth;
                    double azimuth = ce.Transformer.ITransformer.GridAzimuthToCoordinateAzimuth(azimuthObject.GetAzimuth(out azimuthType));
                    if (!double.IsNaN(azimuth))
                    {
                        azimuth += ce.Transformer.AzimuthRotation;
                        bearingsList.Add(ce.Reductions.ConvertAzimuthToBearing(Angle.WholeCircle(azimuth - 3.1415926535897931)));
                        break;
                    }
                }
            }
            // With no bearing from any source, the mean cannot be formed and an exception is
            // thrown.
            if (bearingsList.Count == 0)
            {
                throw new Exception("FailedToConvertHABearings");
            }
            BearingMean result = new BearingMean(from, to, obsFromTo, obsToFrom);
            try
            {
                double hzAngle;
                double maxDifference;
                // The mean is computed against the settings' maximum allowed difference; any
                // exception is treated as the bearings disagreeing.
                Angle.AngleMeanValue(bearingsList, out hzAngle, ce.CompSettings.MaxHAAzimuthDifference, out maxDifference);
                result.MeanBearing = hzAngle;
            }
            catch (Exception)
            {
                // The sorted list is keyed by serial, so serials appearing in both directions
                // would make Add throw.
                SortedList bearingLink = new SortedList();
                foreach (RDGenericObs RawGPS in obsFromTo)
                {
                    bearingLink.Add(RawGPS.SerialNumber, RawGPS.SerialNumber);
                }
                foreach (RDGenericObs RawGPS in obsToFrom)
                {
                    bearingLink.Add(RawGPS.SerialNumber, RawGPS.SerialNumber);
                }
                // Each serial gets an event listing all the other serials, e.g. 5, 7, 9 give (5:
                // 7, 9), (7: 5, 9) and (9: 5, 7).
                foreach (uint iSrCnt in bearingLink.Values)
                {
                    SortedList bearingCopy;
                    bearingCopy = (SortedList)bearingLink.Clone();
                    bearingCopy.Remove(iSrCnt);
                    ce.AddEvent(new HorizAngleMeanFailure(iSrCnt, bearingCopy.Values));
                }
                result.MeanBearing = double.NaN;
            }
            return result;
        }

        /// <summary>
        /// This method is used to mean the Horizontal 
        /// Ground vector.
        /// </summary>
        public static CompResult ComputeGroundVectorMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            // Averages grid horizontal distances, height differences and bearings of ground
            // vectors from both directions; each quantity has its own count, so a missing one does
            // not hold back the others.
            RDWObservation rawObject = null;
            RDWGroundVector getVecObject = null;
            RDWObservation rawObject2 = null;
            RDWGroundVector getVecObject2 = null;

            double hzlDistance = 0;
            double distance = 0;
            double heightDifference = 0;
            int count = 0;
            int heightCount = 0;
            SortedList bearingLink = new SortedList();

            foreach (RDGenericObs iRD in obsFromTo)
            {
                rawObject = vclRDWrapper.CreateObject(iRD);
                getVecObject = rawObject as RDWGroundVector;
                // A stored grid distance is used directly; otherwise it is reduced from the ground
                // distance and vertical distance, and a CONVERSION_INVALID reduction is left out.
                if (double.IsNaN(getVecObject.GridDistance))
                {
                    if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.GridHorizontalDistance_FromGroundHorizontalDistance(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs,
                        getVecObject.GroundDistance, getVecObject.VerticalDistance, out hzlDistance))
                    {
                        distance += hzlDistance;
                        count++;
                    }
                }
                else
                {
                    distance += getVecObject.GridDistance;
                    count++;
                }

                if (!double.IsNaN(getVecObject.VerticalDistance))
                {
                    heightDifference += getVecObject.VerticalDistance;
                    heightCount++;
                }
                if (!double.IsNaN(getVecObject.GridAzimuth))
                {
                    // Bearings are keyed by observation serial so a disagreement can be reported
                    // per observation.
                    bearingLink.Add((object)getVecObject.SerialNumber, (object)ce.Reductions.ConvertAzimuthToBearing(getVecObject.GridAzimuth));
                }
            }
            foreach (RDGenericObs iRDd in obsToFrom)
            {
                rawObject2 = vclRDWrapper.CreateObject(iRDd);
                getVecObject2 = rawObject2 as RDWGroundVector;
                if (double.IsNaN(getVecObject2.GridDistance))
                {
                    // Reverse ground distances are reduced with the endpoints in to-from order,
                    // matching the way the vector was observed.
                    if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.GridHorizontalDistance_FromGroundHorizontalDistance(ce.Transformer.ITransformer, (ICoordinate)toBlockAttribs, (ICoordinate)fromBlockAttribs, getVecObject2.GroundDistance,
                        getVecObject2.VerticalDistance, out hzlDistance))
                    {
                        distance += hzlDistance;
                        count++;
                    }
                }
                else
                {
                    distance += getVecObject2.GridDistance;
                    count++;
                }

                if (!double.IsNaN(getVecObject2.VerticalDistance))
                {
                    // Reverse vertical distances are negated so they point from-to.
                    heightDifference += (-1.0) * getVecObject2.VerticalDistance;
                    heightCount++;
                }
                if (!double.IsNaN(getVecObject2.GridAzimuth))
                {
                    // Reverse grid azimuths lose half a turn before becoming bearings, e.g. 250°
                    // becomes 70°.
                    bearingLink.Add((object)getVecObject2.SerialNumber, (object)ce.Reductions.ConvertAzimuthToBearing(Angle.WholeCircle(getVecObject2.GridAzimuth - 3.1415926535897931)));
                }
            }

            GroundVectorMean result = new GroundVectorMean(from, to, obsFromTo, obsToFrom);
            if (count > 0)
            {
                result.MeanHorizontalDistance = distance / count;
            }
            if (heightCount > 0)
            {
                result.MeanHeightDifference = heightDifference / heightCount;
            }
            // Two or more bearings are averaged; exactly one is taken as is; none leaves
            // MeanBearing as the result type initialises it.
            if (bearingLink.Count > 1)
            {
                try
                {
                    result.MeanBearing = Angle.AngleMeanValue(new ArrayList(bearingLink.Values));
                }
                catch (InvalidOperationException)
                {
                    SortedList bearingCopy;
                    foreach (uint iSrCnt in bearingLink.Keys)
                    {
                        bearingCopy = (SortedList)bearingLink.Clone();
                        bearingCopy.Remove(iSrCnt);
                        // Here the event lists the remaining serials through Keys, each paired
                        // with the serial being reported.
                        ce.AddEvent(new HorizAngleMeanFailure(iSrCnt, bearingCopy.Keys));
                    }
                    result.MeanBearing = double.NaN;
                }
            }
            else if (bearingLink.Count == 1)
            {
                result.MeanBearing = (double)bearingLink.GetByIndex(0);
            }
            return result;
        }

        /// <summary>
        /// This method is used to mean the Laser distance 
        /// and height difference
        /// </summary>
        public static CompResult ComputeLaserMean(BacksightReducer ce, RawDataWrapper vclRDWrapper, uint from, SurveyCoordinate fromBlockAttribs, uint to,
            SurveyCoordinate toBlockAttribs, ICollection obsFromTo, ICollection obsToFrom)
        {
            // Averages laser horizontal distances, height differences and bearings from both
            // directions, each quantity with its own count.
            RDWObservation rawObject = null;
            RDWLaser rtsObject = null;
            RDWObservation rawObject2 = null;
            RDWLaser rtsObject2 = null;
            double hzlDistance = 0;
            double dHeight = 0;
            double distance = 0;
            double heightDifference = 0;
            int heightCount = 0;
            int count = 0;
            // Every reduction call passes refraction coefficient 0 together with the enable flag
            // set to true.
            double refractionCoefficient = 0;
            bool enableAutomaticRefraction = true;
            SortedList bearingLink = new SortedList();

            foreach (RDGenericObs iRD in obsFromTo)
            {
                rawObject = vclRDWrapper.CreateObject(iRD);
                rtsObject = rawObject as RDWLaser;
                // hzlDistance is reset so a skipped reduction does not reuse the previous
                // observation's distance.
                hzlDistance = double.NaN;
                if (!double.IsNaN(rtsObject.SlopeDistance))
                {
                    if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateGridHorizontalDistance(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs,
                        rtsObject.VerticalAngle, ce.Transformer.ApplySeaLevelReduction, ce.CompSettings.MeanProjectElevation, refractionCoefficient, enableAutomaticRefraction, rtsObject.SlopeDistance, out hzlDistance))
                    {
                        distance += hzlDistance;
                        count++;
                    }
                }

                dHeight = double.NaN;
                // NaN is passed for the horizontal distance, so the height difference rests on the
                // vertical angle and slope distance.
                if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateElevationDifference(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs,
                    rtsObject.VerticalAngle, rtsObject.SlopeDistance, double.NaN, rtsObject.InstrumentHeight, rtsObject.TargetHeight, ce.Transformer.ApplySeaLevelReduction,
                                         ce.CompSettings.MeanProjectElevation, ce.CompSettings.DefaultEarthRadius, refractionCoefficient, enableAutomaticRefraction, out dHeight))
                {
                    heightDifference += dHeight;
                    heightCount++;
                }

                // A normal-section azimuth is converted from arc to grid when both points have
                // known horizontal positions; if the conversion fails, the arc value is kept.
                double azimuth = rtsObject.NormalSectionForwardAzimuth;
                if (!double.IsNaN(azimuth))
                {
                    if (fromBlockAttribs.IsHorizontalKnown && toBlockAttribs.IsHorizontalKnown)
                    {
                        double gridAzimuth;
                        if (ce.Transformer.ITransformer.ConvertAzimuth(rtsObject.NormalSectionForwardAzimuth, CoordinateSystemDefinition.AzimuthType.ARC, out gridAzimuth, CoordinateSystemDefinition.AzimuthType.GRID, (ICoordinate)fromBlockAttribs.BuildFullCoordinate(),
                            (ICoordinate)toBlockAttribs.BuildFullCoordinate()))
                        {
                            azimuth = gridAzimuth;
                        }
                    }
                    bearingLink.Add((object)rtsObject.SerialNumber, (object)ce.Reductions.ConvertAzimuthToBearing(azimuth));
                }
            }
            foreach (RDGenericObs iRDd in obsToFrom)
            {
                rawObject2 = vclRDWrapper.CreateObject(iRDd);
                rtsObject2 = rawObject2 as RDWLaser;
                hzlDistance = double.NaN;
                if (!double.IsNaN(rtsObject2.SlopeDistance))
                {
                    if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateGridHorizontalDistance(ce.Transformer.ITransformer, (ICoordinate)toBlockAttribs, (ICoordinate)fromBlockAttribs, rtsObject2.VerticalAngle,
                        ce.Transformer.ApplySeaLevelReduction, ce.CompSettings.MeanProjectElevation, refractionCoefficient, enableAutomaticRefraction, rtsObject2.SlopeDistance, out hzlDistance))
                    {
                        distance += hzlDistance;
                        count++;
                    }
                }
                double dHeight_ = double.NaN;
                // Reverse height differences use the same from/to coordinate order as forward ones
                // and are negated after.
                if (CalculationStatus.CONVERSION_INVALID != ce.Reductions.CalculateElevationDifference(ce.Transformer.ITransformer, (ICoordinate)fromBlockAttribs, (ICoordinate)toBlockAttribs, rtsObject2.VerticalAngle,
                    rtsObject2.SlopeDistance, double.NaN, rtsObject2.InstrumentHeight, rtsObject2.TargetHeight, ce.Transformer.ApplySeaLevelReduction,
                                         ce.CompSettings.MeanProjectElevation, ce.CompSettings.DefaultEarthRadius, refractionCoefficient, enableAutomaticRefraction, out dHeight_))
                {
                    heightDifference += (-1.0) * dHeight_;
                    heightCount++;
                }
                // Half a turn is removed before the arc-to-grid conversion, so the reverse azimuth
                // already points from-to, e.g. 200° becomes 20°.
                double reverseAzimuth = Angle.WholeCircle(rtsObject2.NormalSectionForwardAzimuth - 3.1415926535897931);
                if (!double.IsNaN(reverseAzimuth))
                {
                    if (fromBlockAttribs.IsHorizontalKnown && toBlockAttribs.IsHorizontalKnown)
                    {
                        double gridAzimuth2;
                        if (ce.Transformer.ITransformer.ConvertAzimuth(reverseAzimuth, CoordinateSystemDefinition.AzimuthType.ARC, out gridAzimuth2, CoordinateSystemDefinition.AzimuthType.GRID,
                            (ICoordinate)fromBlockAttribs.BuildFullCoordinate(), (ICoordinate)toBlockAttribs.BuildFullCoordinate()))
                        {
                            reverseAzimuth = gridAzimuth2;
                        }
                    }
                    bearingLink.Add((object)rtsObject2.SerialNumber, (object)ce.Reductions.ConvertAzimuthToBearing(reverseAzimuth));
                }
            }
            LaserMean result = new LaserMean(from, to, obsFromTo, obsToFrom);
            if (count > 0)
            {
                result.MeanHorizontalDistance = distance / count;
            }
            if (heightCount > 0)
            {
                result.MeanHeightDifference = heightDifference / heightCount;
            }

            // Bearings are combined as in the ground vector mean: several are averaged, one is
            // used directly, and a failure reports each serial against the others.
            if (bearingLink.Count > 1)
            {
                try
                {
                    result.MeanBearing = Angle.AngleMeanValue(new ArrayList(bearingLink.Values));
                }
                catch (InvalidOperationException)
                {
                    SortedList bearingCopy;
                    foreach (uint iDstCnt in bearingLink.Keys)
                    {
                        bearingCopy = (SortedList)bearingLink.Clone();
                        bearingCopy.Remove(iDstCnt);
                        ce.AddEvent(new HorizAngleMeanFailure(iDstCnt, bearingCopy.Keys));
                    }
                    result.MeanBearing = double.NaN;
                }
            }
            else if (bearingLink.Count == 1)
            {
                result.MeanBearing = (double)bearingLink.GetByIndex(0);
            }
            return result;
        }
    }
}
