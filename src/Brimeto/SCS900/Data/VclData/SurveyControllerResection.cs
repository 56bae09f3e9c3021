using System;
using System.Collections;
using System.Collections.Generic;

using Brimeto.Vce.Geometry;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Math.Adjustment;
using Brimeto.Geodetic.Reductions;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Performs Survey Controller resection adjustments.
    /// </summary>
    /// <seealso cref="SurveyControllerResection.AddStation"/>
    /// <seealso cref="SurveyControllerResection.AddHzAngle"/>
    /// <seealso cref="SurveyControllerResection.AddVtAngle"/>
    /// <seealso cref="SurveyControllerResection.AddHzDistance"/>
    /// <seealso cref="SurveyControllerResection.AddVtDistance"/>
    public class SurveyControllerResection
    {
        /// <summary>The variance group name for the horizontal angle and horizontal distance observations.</summary>
        private const string AngleObservationsVarianceGroupName = "Horizontal Measurements";
        /// <summary>The variance group name for the vertical angle and vertical distance observations.</summary>
        private const string DistanceObservationsVarianceGroupName = "Vertical Measurements";

        /// <summary>
        /// Creates a resection of the given centering errors, with the scale of the horizontal
        /// distances solved or held at the given factor.
        /// </summary>
        public SurveyControllerResection(double instrumentCentering, double targetCentering, bool solveScaleFactor, double scaleFactor, IReductions reductions, bool reverseHorizontalAngles)
        {
            stations = new Dictionary<uint, Station2>();
            resectionInstrumentOffset = instrumentCentering;
            resectionTargetOffset = targetCentering;
            this.solveScaleFactor = solveScaleFactor;
            unknownScaleFactorHorizontalDistance = double.IsNaN(scaleFactor) ? 1.0 : scaleFactor;
            this.reductions = reductions;
            this.reverseHorizontalAngles = reverseHorizontalAngles;
            adjustment = new LeastSquaresAdjustment(AngleObservationsVarianceGroupName, DistanceObservationsVarianceGroupName);
            unknownOrientation = double.NaN;
            northingStandardDeviation = double.NaN;
            eastingStandardDeviation = double.NaN;
            elevationStandardDeviation = double.NaN;
        }

        #region Station container implementation.

        /// <summary>Map of known stations by identifier.</summary>
        private IDictionary<uint, Station2> stations;

        #endregion Station container implementation.

        #region Results.

        /// <summary>The grid northing of the resected station.</summary>
        private double unknownResectionNorthing;
        /// <summary>The grid easting of the resected station.</summary>
        private double unknownResectionEasting;
        /// <summary>The grid elevation of the resected station.</summary>
        private double unknownResectionElevation;
        /// <summary>The standard deviation of the resected northing.</summary>
        private double northingStandardDeviation;
        /// <summary>The standard deviation of the resected easting.</summary>
        private double eastingStandardDeviation;
        /// <summary>The standard deviation of the resected elevation.</summary>
        private double elevationStandardDeviation;
        /// <summary>The adjusted scale unknown of the horizontal distances.</summary>
        private double unknownScaleFactorHorizontalDistance;
        /// <summary>The standard deviation of the scale unknown.</summary>
        private double unknownScaleFactorHorizontalDistanceSdev;
        /// <summary>Whether the scale unknown of the horizontal distances is adjusted.</summary>
        private readonly bool solveScaleFactor;
        /// <summary>The adjusted orientation of the instrument.</summary>
        private double unknownOrientation;
        /// <summary>The standard deviation of the orientation.</summary>
        private double unknownOrientationSdev;
        /// <summary>The centering error of the target.</summary>
        private readonly double resectionTargetOffset;
        /// <summary>The centering error of the instrument.</summary>
        private readonly double resectionInstrumentOffset;
        /// <summary>The reductions used by the vertical angle observations.</summary>
        private readonly IReductions reductions;
        /// <summary>Whether horizontal angles are recorded with the opposite sign.</summary>
        private readonly bool reverseHorizontalAngles;
        /// <summary>The least squares adjustment.</summary>
        private readonly LeastSquaresAdjustment adjustment;

        #endregion Results.

        #region Report results.

        /// <summary>
        /// Gets the grid value computed for the northing coordinate of the resected station.
        /// </summary>
        public double Northing
        {
            get
            {
                return unknownResectionNorthing;
            }
        }

        /// <summary>
        /// Gets the grid value computed for the easting coordinate of the resected station.
        /// </summary>
        public double Easting
        {
            get
            {
                return unknownResectionEasting;
            }
        }

        /// <summary>
        /// Gets the grid value computed for the elevation coordinate of the resected station.
        /// </summary>
        public double Elevation
        {
            get
            {
                return unknownResectionElevation;
            }
        }

        /// <summary>
        /// Gets the computed standard deviations of the resected point coordinates.
        /// </summary>
        /// <param name="sdevNorth">The standard deviation of grid northing for the resected point.</param>
        /// <param name="sdevEast">The standard deviation of grid easting for the resected point.</param>
        /// <param name="sdevElevation">The standard deviation of grid elevation for the resected point.</param>
        public void ResectionPointStandardDeviations(out double sdevNorth, out double sdevEast, out double sdevElevation)
        {
            sdevNorth = northingStandardDeviation;
            sdevEast = eastingStandardDeviation;
            sdevElevation = elevationStandardDeviation;
        }

        /// <summary>
        /// Gets the computed Scale for horizontal distances.
        /// </summary>
        public double ScaleFactorHorizontalDistance
        {
            get
            {
                return 1d / unknownScaleFactorHorizontalDistance;
            }
        }

        /// <summary>
        /// Gets the standard deviation of the Scale for horizontal distances.
        /// </summary>
        public double ScaleFactorHorizontalDistanceSdev
        {
            get
            {
                return unknownScaleFactorHorizontalDistanceSdev;
            }
        }

        /// <summary>
        /// Gets the computed orientation of the instrument.
        /// </summary>
        public double Orientation
        {
            get
            {
                return unknownOrientation;
            }
        }

        /// <summary>
        /// Gets the computed standard deviation of the orientation.
        /// </summary>
        public double OrientationSdev
        {
            get
            {
                return unknownOrientationSdev;
            }
        }

        #endregion Report results.

        #region Set station coordinates.

        /// <summary>
        /// Sets the values for a station by its identifier.
        /// </summary>
        /// <param name="stationID">The station identifier.</param>
        /// <param name="northing">The grid northing coordinate of the station.</param>
        /// <param name="easting">The grid easting coordinate of the station.</param>
        /// <param name="elevation">The grid elevation of the station.</param>
        /// <exception cref="ArgumentException">If only one of northing and easting is set, or if this station has been previously set with different coordinate values.</exception>
        public void AddStation(uint stationID, double northing, double easting, double elevation)
        {
            if (double.IsNaN(northing) && !double.IsNaN(easting))
            {
                throw new ArgumentException();
            }

            if (double.IsNaN(easting) && !double.IsNaN(northing))
            {
                throw new ArgumentException();
            }

            Station2 station;
            if (stations.TryGetValue(stationID, out station))
            {
                if (!(DoubleComparer.Equals(station.Northing2, northing) &&
                    DoubleComparer.Equals(station.Easting2, easting) &&
                    DoubleComparer.Equals(station.Elevation2, elevation)))
                {
                    throw new ArgumentException(Strings.stationSetMultipleTimes);
                }
                return;
            }
            stations[stationID] = station = new Station2(stationID);
            station.NorthingValue = northing;
            station.EastingValue = easting;
            station.ElevationValue = elevation;
        }

        #endregion Set station coordinates.

        #region Set angle observations.

        /// <summary>
        /// Records an observed horizontal angle from a station.
        /// </summary>
        /// <param name="stationID">The identifier of the station.</param>
        /// <param name="observationSerialNumber">The serial identifier of the observation.</param>
        /// <param name="HzAngle">The horizontal angle in radians.</param>
        /// <param name="HzAngleStdErr">The standard error of the horizontal angle in radians.</param>
        /// <exception cref="ArgumentException">If <paramref name="stationID"/> is not a known station.</exception>
        /// <remarks>Ignored if the station has no grid coordinate.</remarks>
        public void AddHzAngle(uint stationID, uint observationSerialNumber, double HzAngle, double HzAngleStdErr)
        {
            Station2 station;
            if (!stations.TryGetValue(stationID, out station))
            {
                throw new ArgumentException(Strings.unknownStation);
            }

            if (!station.HasNorthing) return;

            List<Observation> observations = new List<Observation>();
            if (reverseHorizontalAngles)
            {
                HzAngle = -HzAngle;
            }
            HzAngleObservation observedAngle = new HzAngleObservation(HzAngle, observationSerialNumber, station.Northing2, station.Easting2);
            observations.Add(observedAngle);

            SymmetricMatrix varianceCovariances = new SymmetricMatrix(1);
            varianceCovariances[0, 0] = HzAngleStdErr * HzAngleStdErr;

            ObservationGroup correlatedObservationSet = new ObservationGroup(observations, varianceCovariances, AngleObservationsVarianceGroupName);

            station.ObservationGroups.Add(correlatedObservationSet);
        }

        /// <summary>
        /// Records an observed zenith angle from a station.
        /// </summary>
        /// <param name="stationID">The identifier of the station.</param>
        /// <param name="observationSerialNumber">The serial identifier of the observation.</param>
        /// <param name="VtAngle">The zenith angle in radians.</param>
        /// <param name="VtAngleStdErr">The standard error of the zenith angle in radians.</param>
        /// <param name="instrumentHeight">The instrument height.</param>
        /// <param name="targetHeight">The target height.</param>
        /// <param name="refraction">The co-efficient of refraction.</param>
        /// <param name="applyCurvature"><c>true</c> to apply the earth curvature correction.</param>
        /// <exception cref="ArgumentException">If <paramref name="stationID"/> is not a known station.</exception>
        /// <remarks>Ignored if the station has no grid coordinate or elevation, or if either height is not set.</remarks>
        public void AddVtAngle(uint stationID, uint observationSerialNumber, double VtAngle,
            double VtAngleStdErr, double instrumentHeight, double targetHeight,
            double refraction, bool applyCurvature)
        {
            Station2 station;
            if (!stations.TryGetValue(stationID, out station))
            {
                throw new ArgumentException(Strings.unknownStation);
            }

            if (!station.HasNorthing || !station.HasElevation) return;

            if (double.IsNaN(instrumentHeight) || double.IsNaN(targetHeight))
            {
                return;
            }

            List<Observation> observations = new List<Observation>();

            VtAngleObservation observedAngle = new VtAngleObservation(VtAngle, observationSerialNumber,
                station.Northing2, station.Easting2, station.Elevation2,
                instrumentHeight, targetHeight, refraction, applyCurvature, reductions);
            observations.Add(observedAngle);

            SymmetricMatrix varianceCovariances = new SymmetricMatrix(1);
            varianceCovariances[0, 0] = VtAngleStdErr * VtAngleStdErr;

            ObservationGroup correlatedObservationSet = new ObservationGroup(observations, varianceCovariances, DistanceObservationsVarianceGroupName);

            station.ObservationGroups.Add(correlatedObservationSet);
        }
        #endregion Set angle observations.

        #region Set distance observations.

        /// <summary>
        /// Records an observed horizontal distance from a station.
        /// </summary>
        /// <param name="stationID">The identifier of the station.</param>
        /// <param name="observationSerialNumber">The serial identifier of the observation.</param>
        /// <param name="HzDistance">The horizontal distance.</param>
        /// <param name="HzDistStdErr">The standard error of the horizontal distance.</param>
        /// <exception cref="ArgumentException">If <paramref name="stationID"/> is not a known station.</exception>
        /// <remarks>Ignored if the station has no grid coordinate.</remarks>
        public void AddHzDistance(uint stationID, uint observationSerialNumber, double HzDistance, double HzDistStdErr)
        {
            Station2 station;
            if (!stations.TryGetValue(stationID, out station))
            {
                throw new ArgumentException(Strings.unknownStation);
            }

            if (!station.HasNorthing) return;

            List<Observation> observations = new List<Observation>();
            HzDistanceObservation observedDistance = new HzDistanceObservation(HzDistance, observationSerialNumber, station.Northing2, station.Easting2);
            observations.Add(observedDistance);

            SymmetricMatrix varianceCovariances = new SymmetricMatrix(1);
            varianceCovariances[0, 0] = HzDistStdErr * HzDistStdErr;

            ObservationGroup correlatedObservationSet = new ObservationGroup(observations, varianceCovariances, AngleObservationsVarianceGroupName);

            station.ObservationGroups.Add(correlatedObservationSet);
        }

        /// <summary>
        /// Records an observed vertical distance from a station.
        /// </summary>
        /// <param name="stationID">The identifier of the station.</param>
        /// <param name="observationSerialNumber">The serial identifier of the observation.</param>
        /// <param name="VtDistance">The vertical distance.</param>
        /// <param name="VtDistStdErr">The standard error of the vertical distance.</param>
        /// <exception cref="ArgumentException">If <paramref name="stationID"/> is not a known station.</exception>
        /// <remarks>Ignored if the station has no elevation.</remarks>
        public void AddVtDistance(uint stationID, uint observationSerialNumber, double VtDistance, double VtDistStdErr)
        {
            Station2 station;
            if (!stations.TryGetValue(stationID, out station))
            {
                throw new ArgumentException(Strings.unknownStation);
            }

            if (!station.HasElevation) return;

            List<Observation> observations = new List<Observation>();
            VtDistanceObservation observedElevation = new VtDistanceObservation(VtDistance, observationSerialNumber, station.Elevation2);
            observations.Add(observedElevation);

            SymmetricMatrix varianceCovariances = new SymmetricMatrix(1);
            varianceCovariances[0, 0] = VtDistStdErr * VtDistStdErr;

            ObservationGroup correlatedObservationSet = new ObservationGroup(observations, varianceCovariances, DistanceObservationsVarianceGroupName);

            station.ObservationGroups.Add(correlatedObservationSet);
        }

        #endregion Set distance observations.

        #region Get variance group reference factors.

        /// <summary>
        /// Gets the most recently generated reference factor of the horizontal variance group.
        /// </summary>
        private double AngleVarianceGroupReferenceFactor
        {
            get
            {
                if (adjustment.VarianceGroups[AngleObservationsVarianceGroupName].GroupRedundancyNumber > 0.0001)
                {
                    return adjustment.VarianceGroups[AngleObservationsVarianceGroupName].ReferenceFactor;
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Gets the most recently generated reference factor of the vertical variance group.
        /// </summary>
        private double DistanceVarianceGroupReferenceFactor
        {
            get
            {
                if (adjustment.VarianceGroups[DistanceObservationsVarianceGroupName].GroupRedundancyNumber > 0.0001)
                {
                    return adjustment.VarianceGroups[DistanceObservationsVarianceGroupName].ReferenceFactor;
                }
                else
                {
                    return double.NaN;
                }
            }
        }
        #endregion Get variance group reference factors.

        #region Adjustment computations.

        /// <summary>
        /// Performs the resection adjustment of the captured observations.
        /// </summary>
        /// <returns><value>false</value> if the adjustment fails or no coordinate of the resected point could be determined; otherwise <value>true</value>.</returns>
        public bool Compute()
        {
            unknownResectionNorthing = unknownResectionEasting = unknownResectionElevation = double.NaN;

            bool[] haveAttemptedToInitialize = new bool[5];
            ResectionMode initializationStage;

            #region preparing the adjustment

            // Try the initialization strategies in turn until one yields a horizontal position.
            do
            {
                initializationStage = ResectionMode.None;

                if (stationsWithForwardAzimuthsAndDistances.Count >= 2 &&
                    !haveAttemptedToInitialize[(int)ResectionMode.AngleAndDistance])
                {
                    initializationStage = ResectionMode.AngleAndDistance;
                }

                if (stationsWithForwardAzimuthsAndObservedPoints.Count >= 3 &&
                    initializationStage == ResectionMode.None &&
                    !haveAttemptedToInitialize[(int)ResectionMode.SortedAzimuths])
                {
                    initializationStage = ResectionMode.SortedAzimuths;
                }

                if (stationsWithDistancesAndObservedPoints.Count >= 3 &&
                    initializationStage == ResectionMode.None &&
                    !haveAttemptedToInitialize[(int)ResectionMode.Distances])
                {
                    initializationStage = ResectionMode.Distances;
                }

                if (stationsForMixedResection.Count >= 2 &&
                    initializationStage == ResectionMode.None &&
                    !haveAttemptedToInitialize[(int)ResectionMode.Mixed])
                {
                    initializationStage = ResectionMode.Mixed;
                }

                if (initializationStage != ResectionMode.None)
                {
                    InitializeResectionPointFromStations(initializationStage);
                    haveAttemptedToInitialize[(int)initializationStage] = true;
                }
            }
            while (double.IsNaN(unknownResectionNorthing) && double.IsNaN(unknownResectionEasting) && initializationStage != ResectionMode.None);

            // signal to the caller that the resection computation couldn't succeed.
            if (double.IsNaN(unknownResectionNorthing) && double.IsNaN(unknownResectionEasting) && double.IsNaN(unknownResectionElevation))
            {
                return false;
            }

            // the orientation is initialized from the first horizontal angle.
            double defaultOrientation = double.NaN;

            foreach (Station2 station in stations.Values)
            {
                foreach (ObservationGroup observations in station.ObservationGroups)
                {
                    Observation observation = observations.Observations[0];

                    if (observation is HzAngleObservation)
                    {
                        if (double.IsNaN(unknownResectionNorthing))
                        {
                            continue;
                        }

                        HzAngleObservation angle = observation as HzAngleObservation;
                        double northingDifference = angle.StationNorthing - unknownResectionNorthing;
                        double eastingDifference = angle.StationEasting - unknownResectionEasting;
                        double distanceSquared = northingDifference * northingDifference + eastingDifference * eastingDifference;

                        if (double.IsNaN(defaultOrientation))
                        {
                            defaultOrientation = Math.Atan2(eastingDifference, northingDifference) - angle.HzAngle;
                        }
                        angle.AddStationUnknowns(unknownResectionNorthing, unknownResectionEasting, defaultOrientation);

                        List<Observation> angles = new List<Observation>();
                        angles.Add(angle);

                        // inflate the angle variance by the centering errors over the distance.
                        SymmetricMatrix inputVarianceCovariance = observations.InputVarianceCovariance(adjustment.VarianceGroups[AngleObservationsVarianceGroupName]);
                        SymmetricMatrix angleVarianceCovariances = new SymmetricMatrix(1);
                        angleVarianceCovariances[0, 0] = inputVarianceCovariance[0, 0] + (Math.Pow(resectionTargetOffset, 2) + Math.Pow(resectionInstrumentOffset, 2)) / distanceSquared;

                        adjustment.AddCorrelatedObservations(new ObservationGroup(angles, angleVarianceCovariances, AngleObservationsVarianceGroupName));
                        continue;
                    }

                    if (observation is HzDistanceObservation)
                    {
                        if (double.IsNaN(unknownResectionNorthing))
                        {
                            continue;
                        }

                        HzDistanceObservation distance = observation as HzDistanceObservation;
                        distance.AddScaleUnknowns(unknownResectionNorthing, unknownResectionEasting, !solveScaleFactor, unknownScaleFactorHorizontalDistance);

                        List<Observation> distances = new List<Observation>();
                        distances.Add(distance);

                        // inflate the distance variance by the centering errors.
                        SymmetricMatrix inputVarianceCovariance = observations.InputVarianceCovariance(adjustment.VarianceGroups[AngleObservationsVarianceGroupName]);
                        SymmetricMatrix distanceVarianceCovariances = new SymmetricMatrix(1);
                        distanceVarianceCovariances[0, 0] = inputVarianceCovariance[0, 0] + Math.Pow(resectionTargetOffset, 2) + Math.Pow(resectionInstrumentOffset, 2);

                        adjustment.AddCorrelatedObservations(new ObservationGroup(distances, distanceVarianceCovariances, AngleObservationsVarianceGroupName));
                        continue;
                    }

                    if (observation is VtDistanceObservation)
                    {
                        if (!double.IsNaN(unknownResectionElevation))
                        {
                            VtDistanceObservation elevation = observation as VtDistanceObservation;
                            elevation.AddElevationUnknown(unknownResectionElevation);
                            adjustment.AddCorrelatedObservations(observations);
                        }
                        continue;
                    }

                    if (observation is VtAngleObservation)
                    {
                        if (double.IsNaN(unknownResectionNorthing) || double.IsNaN(unknownResectionElevation))
                        {
                            continue;
                        }

                        VtAngleObservation angle = observation as VtAngleObservation;
                        angle.AddPointUnknowns(unknownResectionNorthing, unknownResectionEasting, unknownResectionElevation);

                        double[] resectionNorthingEasting = new double[2];
                        resectionNorthingEasting[0] = unknownResectionNorthing - angle.StationNorthing;
                        resectionNorthingEasting[1] = unknownResectionEasting - angle.StationEasting;
                        double resectionNorthingEastingDistance = new Vector(resectionNorthingEasting).Distance;

                        // use a minimum distance of 30 for scaling the angle variance.
                        const double minimumDistance = 30.0;
                        if (resectionNorthingEastingDistance <= minimumDistance)
                        {
                            resectionNorthingEastingDistance = minimumDistance;
                        }

                        SymmetricMatrix inputVariancesA = observations.InputVarianceCovariance(adjustment.VarianceGroups[DistanceObservationsVarianceGroupName]);
                        SymmetricMatrix estimatedVarianceCovariance = new SymmetricMatrix(1);
                        estimatedVarianceCovariance[0, 0] = inputVariancesA[0, 0] * resectionNorthingEastingDistance * resectionNorthingEastingDistance;

                        List<Observation> angles = new List<Observation>();
                        angles.Add(angle);
                        adjustment.AddCorrelatedObservations(new ObservationGroup(angles, estimatedVarianceCovariance, DistanceObservationsVarianceGroupName));
                        continue;
                    }

                    throw new InvalidOperationException(Strings.unknownObservationType);
                }
            }

            #endregion

            #region solve the adjustment

            try
            {
                adjustment.Adjust();
            }
            catch (LeastSquaresException)
            {
                return false;
            }

            double sigma = AngleVarianceGroupReferenceFactor;
            double referenceFactorOfElevationAngles = DistanceVarianceGroupReferenceFactor;

            foreach (CorrelatedUnknowns correlatedUnknowns in adjustment.CorrelatedUnknowns)
            {
                Unknown unknown = correlatedUnknowns.Unknowns[0];
                if (unknown is NorthingUnknown)
                {
                    unknownResectionNorthing = unknown.Value;
                    northingStandardDeviation = sigma *
                        Math.Sqrt(correlatedUnknowns.AdjustedVarianceCovariance[0, 0]);
                }
                if (unknown is EastingUnknown)
                {
                    unknownResectionEasting = unknown.Value;
                    eastingStandardDeviation = sigma *
                        Math.Sqrt(correlatedUnknowns.AdjustedVarianceCovariance[0, 0]);
                }
                if (unknown is ElevationUnknown)
                {
                    unknownResectionElevation = unknown.Value;
                    elevationStandardDeviation =
                        referenceFactorOfElevationAngles *
                        Math.Sqrt(correlatedUnknowns.AdjustedVarianceCovariance[0, 0]);
                }
                if (unknown is ScaleUnknown)
                {
                    unknownScaleFactorHorizontalDistance = unknown.Value;
                    unknownScaleFactorHorizontalDistanceSdev = sigma *
                        Math.Sqrt(correlatedUnknowns.AdjustedVarianceCovariance[0, 0]);
                }
                if (unknown is OrientationUnknown)
                {
                    unknownOrientation = unknown.Value;
                    unknownOrientationSdev = sigma *
                        Math.Sqrt(correlatedUnknowns.AdjustedVarianceCovariance[0, 0]);
                }
            }

            #endregion

            #region assigning results

            if (double.IsNaN(unknownResectionNorthing) && double.IsNaN(unknownResectionEasting) && double.IsNaN(unknownResectionElevation))
            {
                return false;
            }

            return true;

            #endregion
        }

        /// <summary>
        /// Computes the residuals of the adjusted observations identified by <paramref name="observationSerialNumber"/>.
        /// </summary>
        /// <param name="observationSerialNumber">Identifier of the observation for which a residual is being requested.</param>
        /// <param name="northingResidual">Set to the northing residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="eastingResidual">Set to the easting residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="elevationResidual">Set to the elevation residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="horizontalDistanceResidual">Set to the horizontal distance residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="verticalDistanceResidual">Set to the vertical distance residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="verticalAngleResidual">Set to the vertical angle residual computed for <paramref name="observationSerialNumber"/></param>
        /// <param name="horizontalAngleResidual">Set to the horizontal angle residual computed for <paramref name="observationSerialNumber"/></param>
        /// <returns><value>true</value> only if at least one residual was set.</returns>
        public bool Residual(uint observationSerialNumber, out double northingResidual, out double eastingResidual, out double elevationResidual,
            out double horizontalDistanceResidual, out double verticalDistanceResidual, out double verticalAngleResidual, out double horizontalAngleResidual)
        {
            northingResidual = eastingResidual = elevationResidual = double.NaN;
            horizontalDistanceResidual = verticalDistanceResidual = verticalAngleResidual = horizontalAngleResidual = double.NaN;

            bool didComputeResiduals = false;

            double horizontalReferenceFactor = AngleVarianceGroupReferenceFactor;
            double verticalReferenceFactor = DistanceVarianceGroupReferenceFactor;

            double azimuth = double.NaN;
            double horizontalDistance = double.NaN;
            double verticalDistance = double.NaN;
            double stationNorthing = double.NaN;
            double stationEasting = double.NaN;
            double stationElevation = double.NaN;

            foreach (CorrelatedObservations observations in adjustment.CorrelatedObservations)
            {
                Observation observation = observations.Observations[0];

                if (observation.Id == observationSerialNumber)
                {
                    if (observation is VtDistanceObservation)
                    {
                        if (!double.IsNaN(verticalReferenceFactor))
                        {
                            verticalDistanceResidual = observation.ObservedMinusComputed;
                            verticalDistance = ((VtDistanceObservation)observation).VtDistance;
                            stationElevation = ((VtDistanceObservation)observation).StationElevation;
                            didComputeResiduals = true;
                        }
                    }

                    if (observation is VtAngleObservation)
                    {
                        if (!double.IsNaN(verticalReferenceFactor))
                        {
                            VtAngleObservation verticalAngle = observation as VtAngleObservation;
                            double horizontalComponent = verticalAngle.SlopeDistance * Math.Sin(verticalAngle.VtAngle);
                            verticalAngleResidual = verticalAngle.ObservedMinusComputed / horizontalComponent;
                            didComputeResiduals = true;
                        }
                    }

                    if (observation is HzDistanceObservation)
                    {
                        if (!double.IsNaN(horizontalReferenceFactor))
                        {
                            horizontalDistanceResidual = observation.ObservedMinusComputed;
                            horizontalDistance = ((HzDistanceObservation)observation).HzDistance;
                            stationNorthing = ((HzDistanceObservation)observation).StationNorthing;
                            stationEasting = ((HzDistanceObservation)observation).StationEasting;
                            didComputeResiduals = true;
                        }
                    }

                    if (observation is HzAngleObservation)
                    {
                        if (!double.IsNaN(horizontalReferenceFactor))
                        {
                            horizontalAngleResidual = observation.ObservedMinusComputed;
                            azimuth = ((HzAngleObservation)observation).HzAngle;
                            didComputeResiduals = true;
                        }
                    }
                }
            }

            if (!double.IsNaN(azimuth) && !double.IsNaN(horizontalDistance) && !double.IsNaN(Northing))
            {
                double direction = Orientation + azimuth;
                double computedNorthing = Northing + ScaleFactorHorizontalDistance * horizontalDistance * Math.Cos(direction);
                double computedEasting = Easting + ScaleFactorHorizontalDistance * horizontalDistance * Math.Sin(direction);
                northingResidual = stationNorthing - computedNorthing;
                eastingResidual = stationEasting - computedEasting;
                didComputeResiduals = true;
            }

            if (!double.IsNaN(verticalDistance) && !double.IsNaN(Elevation))
            {
                double computedElevation = Elevation + verticalDistance;
                elevationResidual = stationElevation - computedElevation;
                didComputeResiduals = true;
            }
            return didComputeResiduals;
        }

        /// <summary>
        /// Sets the initial grid coordinates of the resected station.
        /// </summary>
        /// <param name="mode">The strategy to adopt in computing the values.</param>
        private void InitializeResectionPointFromStations(ResectionMode mode)
        {
            const double singularityThreshold = 0.00017453292519943296;
            const double oneDegree = 0.017453292519943295;

            #region angles resection

            if (mode == ResectionMode.SortedAzimuths)
            {
                IList<Station2> sortedStations = stationsWithForwardAzimuthsAndObservedPoints;
                if (sortedStations.Count < 3) return;

                double azimuthDifference1 = sortedStations[1].Azimuth - sortedStations[0].Azimuth;
                double northingDifference1 = sortedStations[1].Northing2 - sortedStations[0].Northing2;
                double eastingDifference1 = sortedStations[1].Easting2 - sortedStations[0].Easting2;
                double azimuthDifference2 = sortedStations[2].Azimuth - sortedStations[0].Azimuth;
                double northingDifference2 = sortedStations[2].Northing2 - sortedStations[0].Northing2;
                double eastingDifference2 = sortedStations[2].Easting2 - sortedStations[0].Easting2;

                // Can't locate the resection point along a line.
                if ((azimuthDifference1 == 0d || azimuthDifference1 == Math.PI || azimuthDifference1 == -Math.PI ||
                     azimuthDifference1 == 2 * Math.PI || azimuthDifference1 == -2 * Math.PI) &&
                    (azimuthDifference2 == 0d || azimuthDifference2 == Math.PI || azimuthDifference2 == -Math.PI) ||
                    (azimuthDifference1 == 2 * Math.PI || azimuthDifference1 == -2 * Math.PI))
                {
                    return;
                }

                if (azimuthDifference1 == 0d || azimuthDifference2 == 0d)
                {
                    // the resected point lies on the line through two of the stations.
                    Vector[] points = new Vector[3];
                    double includedAngle = double.NaN;

                    if (azimuthDifference1 == 0d)
                    {
                        points[0] = new Vector(new double[] { sortedStations[0].Northing2, sortedStations[0].Easting2 });
                        points[1] = new Vector(new double[] { sortedStations[2].Northing2, sortedStations[2].Easting2 });
                        points[2] = new Vector(new double[] { sortedStations[1].Northing2, sortedStations[1].Easting2 });
                        includedAngle = azimuthDifference2;
                    }

                    if (azimuthDifference2 == 0d)
                    {
                        points[0] = new Vector(new double[] { sortedStations[0].Northing2, sortedStations[0].Easting2 });
                        points[1] = new Vector(new double[] { sortedStations[1].Northing2, sortedStations[1].Easting2 });
                        points[2] = new Vector(new double[] { sortedStations[2].Northing2, sortedStations[2].Easting2 });
                        includedAngle = azimuthDifference1;
                    }

                    if (includedAngle < 0d)
                    {
                        includedAngle = 2 * Math.PI + includedAngle;
                    }
                    if (includedAngle > Math.PI)
                    {
                        includedAngle = 2 * Math.PI - includedAngle;
                    }

                    Vector side12 = points[2] - points[1];
                    Vector side20 = points[0] - points[2];
                    Vector side01 = points[1] - points[0];

                    double angleAt0 = Math.Acos(-1d * side20 * side01 / (side20.Distance * side01.Distance));
                    double angleAt2 = Math.Acos(-1d * side12 * side20 / (side12.Distance * side20.Distance));
                    double height = side01.Distance * Math.Sin(angleAt0);

                    double offset;
                    if (includedAngle == Math.PI / 2)
                    {
                        offset = 0d;
                    }
                    else
                    {
                        offset = height / Math.Tan(includedAngle);
                    }

                    double along = Math.Sqrt(side12 * side12 - height * height);
                    if (angleAt2 > Math.PI / 2)
                    {
                        along = -along;
                    }

                    Vector position = side20 * (1d / side20.Distance) * (along - offset) + points[2];
                    unknownResectionNorthing = position[0];
                    unknownResectionEasting = position[1];
                    return;
                }

                double cotangent1 = 1d / Math.Tan(azimuthDifference1);
                double cotangent2 = 1d / Math.Tan(azimuthDifference2);

                double slope = (eastingDifference1 * cotangent1 - eastingDifference2 * cotangent2 + (northingDifference2 - northingDifference1)) /
                    (northingDifference1 * cotangent1 - northingDifference2 * cotangent2 - (eastingDifference2 - eastingDifference1));
                double northingOffset = ((eastingDifference1 + northingDifference1 * cotangent1) * slope + (northingDifference1 - eastingDifference1 * cotangent1)) /
                    (1d + slope * slope);
                double eastingOffset = northingOffset * slope;

                Vector[] stationPoints = new Vector[3];
                for (int i = 0; i < 3; i++)
                {
                    stationPoints[i] = new Vector(new double[] { sortedStations[i].Northing2, sortedStations[i].Easting2 });
                }

                Vector stationSide12 = stationPoints[2] - stationPoints[1];
                Vector stationSide20 = stationPoints[0] - stationPoints[2];
                Vector stationSide01 = stationPoints[1] - stationPoints[0];

                double[] triangleAngles = new double[3];
                triangleAngles[0] = Math.Acos(-1d * stationSide20 * stationSide01 / (stationSide20.Distance * stationSide01.Distance));
                triangleAngles[1] = Math.Acos(stationSide12 * (-1d * stationSide01) / (stationSide12.Distance * stationSide01.Distance));
                triangleAngles[2] = Math.Acos(-1d * stationSide12 * stationSide20 / (stationSide12.Distance * stationSide20.Distance));

                for (int i = 0; i < 3; i++)
                {
                    if (triangleAngles[i] > Math.PI / 2)
                    {
                        triangleAngles[i] = Math.PI - triangleAngles[i];
                    }
                }

                double[] azimuths = new double[3];
                azimuths[0] = sortedStations[2].Azimuth - sortedStations[1].Azimuth;
                azimuths[1] = sortedStations[0].Azimuth - sortedStations[2].Azimuth;
                azimuths[2] = sortedStations[1].Azimuth - sortedStations[0].Azimuth;

                for (int i = 0; i < 3; i++)
                {
                    if (azimuths[i] < 0d)
                    {
                        azimuths[i] = 2 * Math.PI + azimuths[i];
                    }
                }

                for (int i = 0; i < 3; i++)
                {
                    if (azimuths[i] > Math.PI)
                    {
                        azimuths[i] = 2 * Math.PI - azimuths[i];
                    }
                }

                for (int i = 0; i < 3; i++)
                {
                    if (azimuths[i] > Math.PI / 2)
                    {
                        azimuths[i] = Math.PI - azimuths[i];
                    }
                }

                // the resected point is on the circle through the stations.
                if (Math.Abs(azimuths[0] - triangleAngles[0]) < oneDegree &&
                    Math.Abs(azimuths[1] - triangleAngles[1]) < oneDegree &&
                    Math.Abs(azimuths[2] - triangleAngles[2]) < oneDegree)
                {
                    return;
                }

                unknownResectionNorthing = northingOffset + sortedStations[0].Northing2;
                unknownResectionEasting = eastingOffset + sortedStations[0].Easting2;
            }

            #endregion

            #region distances resection

            else if (mode == ResectionMode.Distances)
            {
                IList<Station2> stationsWithDistances = stationsWithDistancesAndObservedPoints;
                if (stationsWithDistances.Count < 3) return;

                CandidatePair closestLocation = null;

                // intersect the distance circles of each pair of stations.
                for (int i = 0; i < 3; i++)
                {
                    Station2 station1 = stationsWithDistances[i];
                    Station2 station2 = null;
                    if (i == 2)
                    {
                        station2 = stationsWithDistances[0];
                    }
                    else
                    {
                        station2 = stationsWithDistances[i + 1];
                    }

                    double northingDifference = station2.Northing2 - station1.Northing2;
                    double eastingDifference = station2.Easting2 - station1.Easting2;
                    double distanceBetweenStations = Math.Sqrt(eastingDifference * eastingDifference + northingDifference * northingDifference);

                    double along = (distanceBetweenStations * distanceBetweenStations + station1.HzDistance * station1.HzDistance -
                        station2.HzDistance * station2.HzDistance) / (2d * distanceBetweenStations);

                    if (double.IsNaN(along)) break;

                    double offsetSquared = station1.HzDistance * station1.HzDistance - along * along;

                    if (offsetSquared < 0d &&
                            distanceBetweenStations - station1.HzDistance - station2.HzDistance <
                                distanceBetweenStations * 0.01)
                    { // close enough
                        offsetSquared = 0d;
                    }

                    double offset = Math.Sqrt(offsetSquared);

                    if (!double.IsNaN(offset))
                    {
                        double eastingDirection = eastingDifference / distanceBetweenStations;
                        double northingDirection = northingDifference / distanceBetweenStations;

                        double firstNorthing = station1.Northing2 + northingDirection * along - eastingDirection * offset;
                        double firstEasting = station1.Easting2 + eastingDirection * along + northingDirection * offset;
                        double secondNorthing = station1.Northing2 + northingDirection * along - eastingDirection * -1d * offset;
                        double secondEasting = station1.Easting2 + eastingDirection * along + northingDirection * -1d * offset;

                        if (closestLocation == null)
                        {
                            closestLocation = new CandidatePair(firstNorthing, firstEasting, secondNorthing, secondEasting);
                        }
                        else
                        {
                            // pick the closest pair of intersections from both station pairs.
                            System.Collections.ArrayList solutions = new System.Collections.ArrayList();
                            solutions.Add(new CandidatePair(closestLocation.FirstNorthing, closestLocation.FirstEasting, firstNorthing, firstEasting));
                            solutions.Add(new CandidatePair(closestLocation.FirstNorthing, closestLocation.FirstEasting, secondNorthing, secondEasting));
                            solutions.Add(new CandidatePair(closestLocation.SecondNorthing, closestLocation.SecondEasting, firstNorthing, firstEasting));
                            solutions.Add(new CandidatePair(closestLocation.SecondNorthing, closestLocation.SecondEasting, secondNorthing, secondEasting));

                            solutions.Sort();
                            CandidatePair bestValues = (CandidatePair)solutions[0];

                            unknownResectionNorthing = (bestValues.FirstNorthing + bestValues.SecondNorthing) / 2d;
                            unknownResectionEasting = (bestValues.FirstEasting + bestValues.SecondEasting) / 2d;
                            break;
                        }
                    }
                }
            }

            #endregion

            #region angles and distances resection

            else if (mode == ResectionMode.AngleAndDistance)
            {
                IList<Station2> stationsWithAnglesAndDistances = stationsWithForwardAzimuthsAndDistances;
                if (stationsWithAnglesAndDistances.Count < 2) return;

                Station2 firstStation = stationsWithAnglesAndDistances[0];
                Station2 secondStation = stationsWithAnglesAndDistances[1];

                double northingDifference = firstStation.Northing2 - secondStation.Northing2;
                double eastingDifference = firstStation.Easting2 - secondStation.Easting2;
                double distanceBetweenStations = Math.Sqrt(eastingDifference * eastingDifference + northingDifference * northingDifference);
                double secondDistance = secondStation.HzDistance;
                double firstDistance = firstStation.HzDistance;

                double cosine = (distanceBetweenStations * distanceBetweenStations + secondDistance * secondDistance - firstDistance * firstDistance) /
                    (2d * distanceBetweenStations * secondDistance);

                if (Math.Abs(cosine) > 1d && distanceBetweenStations - secondDistance - firstDistance < distanceBetweenStations * 0.01)
                { // close enough
                    cosine = Math.Sign(cosine);
                }
                double angleAtSecond = Math.Acos(cosine);
                double direction = Math.Atan2(eastingDifference, northingDifference);

                if (Angle.WholeCircle(secondStation.Azimuth - firstStation.Azimuth) > Math.PI)
                {
                    direction += angleAtSecond;
                }
                else
                {
                    direction -= angleAtSecond;
                }

                direction = Angle.WholeCircle(direction);
                unknownResectionNorthing = secondStation.Northing2 + secondDistance * Math.Cos(direction);
                unknownResectionEasting = secondStation.Easting2 + secondDistance * Math.Sin(direction);
            }

            #endregion

            #region mixed resection

            else if (mode == ResectionMode.Mixed)
            {
                IList<Station2> mixedStations = stationsForMixedResection;
                if (mixedStations.Count < 2) return;

                Station2 firstStation = mixedStations[0];
                Station2 secondStation = mixedStations[1];

                Vector3D firstPoint = new Vector3D(firstStation.Northing2, firstStation.Easting2, 0d);
                Vector3D secondPoint = new Vector3D(secondStation.Northing2, secondStation.Easting2, 0d);
                double angleAtResection = firstStation.Azimuth - secondStation.Azimuth;
                Vector3D baseLine = secondPoint - firstPoint;
                double baseLength = baseLine.Magnitude;
                double angleAtSecond = Math.Asin(firstStation.HzDistance * Math.Sin(angleAtResection) / baseLength);
                double angleAtFirst = Math.PI - angleAtResection - angleAtSecond;

                if (Math.Abs(angleAtResection) >= singularityThreshold &&
                    Math.Abs(angleAtSecond) >= singularityThreshold &&
                    Math.Abs(angleAtFirst) >= singularityThreshold)
                {
                    double along = firstStation.HzDistance * Math.Cos(angleAtFirst);
                    double across = firstStation.HzDistance * Math.Sin(angleAtFirst);
                    Vector3D foot = firstPoint + along / baseLength * baseLine;
                    Vector3D position = foot + across / baseLength * new Vector3D(baseLine.Y, -baseLine.X, 0d);

                    unknownResectionNorthing = position.X;
                    unknownResectionEasting = position.Y;
                }
            }

            #endregion

            #region elevation

            foreach (Station2 station in stationsWithVerticalDistances)
            {
                unknownResectionElevation = station.Elevation2 - station.VtDistance;
                break;
            }

            if (double.IsNaN(unknownResectionElevation) && !double.IsNaN(unknownResectionNorthing))
            {
                foreach (Station2 station in stationsWithVerticalAngles)
                {
                    Vector normalizedNorthEasting = new Vector(new double[2] { unknownResectionNorthing - station.Northing2, unknownResectionEasting - station.Easting2 });
                    unknownResectionElevation = station.Elevation2 - normalizedNorthEasting.Distance * Math.Cos(station.VerticalAngle) / Math.Sin(station.VerticalAngle);
                    break;
                }
            }

            #endregion
        }

        #endregion Adjustment computations.

        #region Station collections.

        /// <summary>
        /// Gets the stations with forward azimuths and grid coordinates, sorted by azimuth.
        /// </summary>
        private IList<Station2> stationsWithForwardAzimuthsAndObservedPoints
        {
            get
            {
                SortedList<AzimuthKey, Station2> result = new SortedList<AzimuthKey, Station2>();

                foreach (Station2 station in stations.Values)
                {
                    if (!station.HasAzimuth || !station.HasNorthing)
                    {
                        continue;
                    }

                    result.Add(new AzimuthKey(station.StationId, station.Azimuth), station);
                }

                return result.Values;
            }
        }

        /// <summary>
        /// Gets the stations with horizontal distances and grid coordinates.
        /// </summary>
        private IList<Station2> stationsWithDistancesAndObservedPoints
        {
            get
            {
                List<Station2> fromStations = new List<Station2>();

                foreach (Station2 station in stations.Values)
                {
                    if (!station.HasHzDistance || !station.HasNorthing)
                    {
                        continue;
                    }

                    fromStations.Add(station);
                }

                return fromStations;
            }
        }

        /// <summary>
        /// Gets the stations with vertical distances and grid elevations.
        /// </summary>
        private IList<Station2> stationsWithVerticalDistances
        {
            get
            {
                List<Station2> fromStations = new List<Station2>();

                foreach (Station2 station in stations.Values)
                {
                    if (!station.HasVtDistance || !station.HasElevation)
                    {
                        continue;
                    }

                    fromStations.Add(station);
                }

                return fromStations;
            }
        }

        /// <summary>
        /// Gets the stations with a vertical angle, a grid elevation and a grid coordinate.
        /// </summary>
        private IList<Station2> stationsWithVerticalAngles
        {
            get
            {
                List<Station2> fromStations = new List<Station2>();

                foreach (Station2 station in stations.Values)
                {
                    if (!station.HasVerticalAngle || !station.HasElevation || !station.HasNorthing)
                    {
                        continue;
                    }

                    fromStations.Add(station);
                }

                return fromStations;
            }
        }

        /// <summary>
        /// Gets the stations with forward azimuths, horizontal distances and grid coordinates.
        /// </summary>
        private IList<Station2> stationsWithForwardAzimuthsAndDistances
        {
            get
            {
                List<Station2> fromStations = new List<Station2>();

                foreach (Station2 station in stations.Values)
                {
                    if (!station.HasAzimuth || !station.HasHzDistance || !station.HasNorthing)
                    {
                        continue;
                    }

                    fromStations.Add(station);
                }

                return fromStations;
            }
        }

        /// <summary>
        /// Gets a station with a forward azimuth and a horizontal distance, followed by another station with a forward azimuth.
        /// </summary>
        private IList<Station2> stationsForMixedResection
        {
            get
            {
                List<Station2> fromStations = new List<Station2>();
                ICollection<Station2> remainingStations = new List<Station2>(stations.Values);

                foreach (Station2 station in remainingStations)
                {
                    if (!station.HasAzimuth || !station.HasHzDistance || !station.HasNorthing)
                    {
                        continue;
                    }

                    fromStations.Add(station);
                    remainingStations.Remove(station);
                    break;
                }

                foreach (Station2 station in remainingStations)
                {
                    if (station.HasAzimuth && station.HasNorthing)
                    {
                        fromStations.Add(station);
                        break;
                    }
                }

                return fromStations;
            }
        }
        #endregion Station collections.

        #region Class implementation.

        /// <summary>Represents a control station and all of the observations taken to it.</summary>
        private class Station2
        {
            /// <summary>The station identifier.</summary>
            public readonly uint StationId;

            /// <summary>The grid northing coordinate of the station.</summary>
            public double Northing2
            {
                get
                {
                    return NorthingValue;
                }
            }
            /// <summary>The grid easting coordinate of the station.</summary>
            public double Easting2
            {
                get
                {
                    return EastingValue;
                }
            }
            /// <summary>The grid elevation of the station.</summary>
            public double Elevation2
            {
                get
                {
                    return ElevationValue;
                }
            }

            /// <summary>The grid northing coordinate of the station.</summary>
            public double NorthingValue = double.NaN;
            /// <summary>The grid easting coordinate of the station.</summary>
            public double EastingValue = double.NaN;
            /// <summary>The grid elevation of the station.</summary>
            public double ElevationValue = double.NaN;

            /// <summary>The observations taken to the station.</summary>
            public List<ObservationGroup> ObservationGroups = new List<ObservationGroup>();

            /// <summary>Constructor.</summary>
            /// <param name="id">The station identifier.</param>
            public Station2(uint id)
            {
                StationId = id;
            }

            /// <summary>Gets the first horizontal angle observed to the station.</summary>
            public double Azimuth
            {
                get
                {
                    foreach (ObservationGroup observation in ObservationGroups)
                    {
                        if (observation.Observations[0] is HzAngleObservation)
                        {
                            return ((HzAngleObservation)observation.Observations[0]).HzAngle;
                        }
                    }

                    return double.NaN;
                }
            }

            /// <summary>Gets the first zenith angle observed to the station.</summary>
            public double VerticalAngle
            {
                get
                {
                    foreach (ObservationGroup observation in ObservationGroups)
                    {
                        if (observation.Observations[0] is VtAngleObservation)
                        {
                            return ((VtAngleObservation)observation.Observations[0]).VtAngle;
                        }
                    }

                    return double.NaN;
                }
            }

            /// <summary>Gets the first horizontal distance observed to the station.</summary>
            public double HzDistance
            {
                get
                {
                    foreach (ObservationGroup observation in ObservationGroups)
                    {
                        if (observation.Observations[0] is HzDistanceObservation)
                        {
                            return ((HzDistanceObservation)observation.Observations[0]).HzDistance;
                        }
                    }

                    return double.NaN;
                }
            }

            /// <summary>Gets the first vertical distance observed to the station.</summary>
            public double VtDistance
            {
                get
                {
                    foreach (ObservationGroup observation in ObservationGroups)
                    {
                        if (observation.Observations[0] is VtDistanceObservation)
                        {
                            return ((VtDistanceObservation)observation.Observations[0]).VtDistance;
                        }
                    }

                    return double.NaN;
                }
            }

            /// <summary>Gets a value indicating if the station has a horizontal angle.</summary>
            public bool HasAzimuth
            {
                get
                {
                    return !double.IsNaN(Azimuth);
                }
            }

            /// <summary>Gets a value indicating if the station has a zenith angle.</summary>
            public bool HasVerticalAngle
            {
                get
                {
                    return !double.IsNaN(VerticalAngle);
                }
            }

            /// <summary>Gets a value indicating if the station has a horizontal distance.</summary>
            public bool HasHzDistance
            {
                get
                {
                    return !double.IsNaN(HzDistance);
                }
            }

            /// <summary>Gets a value indicating if the station has a vertical distance.</summary>
            public bool HasVtDistance
            {
                get
                {
                    return !double.IsNaN(VtDistance);
                }
            }

            /// <summary>Gets a value indicating if the station has a northing.</summary>
            public bool HasNorthing
            {
                get
                {
                    return !double.IsNaN(NorthingValue);
                }
            }

            /// <summary>Gets a value indicating if the station has an elevation.</summary>
            public bool HasElevation
            {
                get
                {
                    return !double.IsNaN(ElevationValue);
                }
            }
        }

        /// <summary>
        /// The initialization strategies of the resected point.
        /// </summary>
        private enum ResectionMode
        {
            /// <summary>No strategy.</summary>
            None = 0,
            /// <summary>Three stations with horizontal angles.</summary>
            SortedAzimuths = 1,
            /// <summary>Three stations with horizontal distances.</summary>
            Distances = 2,
            /// <summary>Two stations with horizontal angles and distances.</summary>
            AngleAndDistance = 3,
            /// <summary>A station with a horizontal angle and distance and another with a horizontal angle.</summary>
            Mixed = 4
        };

        /// <summary>
        /// Sorts stations by azimuth, then by identifier.
        /// </summary>
        private class AzimuthKey : IComparable
        {
            /// <summary>The station identifier.</summary>
            private readonly uint id;
            /// <summary>The azimuth.</summary>
            private readonly double azimuth;

            /// <summary>Constructor</summary>
            /// <param name="id">The station identifier.</param>
            /// <param name="azimuth">The azimuth; NaN is stored as zero.</param>
            public AzimuthKey(uint id, double azimuth)
            {
                this.id = id;
                if (double.IsNaN(azimuth))
                {
                    this.azimuth = 0d;
                    return;
                }

                this.azimuth = azimuth;
            }

            /// <summary>
            /// Compares by azimuth reduced to the whole circle, then by identifier.
            /// </summary>
            /// <param name="obj">The other key.</param>
            /// <returns>The sort order of this key relative to <paramref name="obj"/>.</returns>
            public int CompareTo(object obj)
            {
                AzimuthKey sortableObject = obj as AzimuthKey;

                if (sortableObject == null)
                {
                    throw new ArgumentException(Strings.exceptionNotANumber);
                }

                if (Angle.WholeCircle(sortableObject.azimuth) < Angle.WholeCircle(azimuth))
                {
                    return 1;
                }

                if (Angle.WholeCircle(sortableObject.azimuth) > Angle.WholeCircle(azimuth))
                {
                    return -1;
                }

                return sortableObject.id.CompareTo(id);
            }

            /// <summary>
            /// Determines whether the identifier and azimuth are equal.
            /// </summary>
            /// <param name="obj">The other key.</param>
            /// <returns>True only if both identifier and azimuth are equal.</returns>
            public override bool Equals(object obj)
            {
                AzimuthKey sortableObject = obj as AzimuthKey;

                if (sortableObject == null)
                {
                    return false;
                }

                if (id != sortableObject.id)
                {
                    return false;
                }

                if (azimuth != sortableObject.azimuth)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            /// <returns>The sum of the hash codes of identifier and azimuth.</returns>
            public override int GetHashCode()
            {
                return id.GetHashCode() + azimuth.GetHashCode();
            }
        }

        /// <summary>
        /// A pair of candidate positions, sorted by the distance between them.
        /// </summary>
        private class CandidatePair : IComparable
        {
            /// <summary>The northing of the first position.</summary>
            public double FirstNorthing;

            /// <summary>The easting of the first position.</summary>
            public double FirstEasting;

            /// <summary>The northing of the second position.</summary>
            public double SecondNorthing;

            /// <summary>The easting of the second position.</summary>
            public double SecondEasting;

            /// <summary>Constructor.</summary>
            /// <param name="firstNorthing">The northing of the first position.</param>
            /// <param name="firstEasting">The easting of the first position.</param>
            /// <param name="secondNorthing">The northing of the second position.</param>
            /// <param name="secondEasting">The easting of the second position.</param>
            public CandidatePair(double firstNorthing, double firstEasting, double secondNorthing, double secondEasting)
            {
                FirstNorthing = firstNorthing;
                FirstEasting = firstEasting;
                SecondNorthing = secondNorthing;
                SecondEasting = secondEasting;
            }

            /// <summary>
            /// Gets the distance between the two positions.
            /// </summary>
            public double Distance
            {
                get
                {
                    return Math.Sqrt(Math.Pow(SecondNorthing - FirstNorthing, 2d) + Math.Pow(SecondEasting - FirstEasting, 2d));
                }
            }

            /// <summary>
            /// Compares by the distance between the positions.
            /// </summary>
            /// <param name="obj">The other pair.</param>
            /// <returns>The sort order of this pair relative to <paramref name="obj"/>.</returns>
            public int CompareTo(object obj)
            {
                CandidatePair otherObject = (CandidatePair)obj;
                double otherDistance = otherObject.Distance;
                double distance = this.Distance;

                if (double.IsNaN(otherDistance))
                {
                    return -1;
                }

                if (double.IsNaN(distance))
                {
                    return 1;
                }

                if (distance < otherDistance)
                {
                    return -1;
                }

                if (distance > otherDistance)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// The key of the unknowns of the resected point, ordered by unknown type.
        /// </summary>
        private class UnknownKeyByType : UnknownKey
        {
            /// <summary>Constructor.</summary>
            /// <param name="type">The type of the unknown.</param>
            public UnknownKeyByType(Type type) :
                base(new List<uint>(new uint[] { uint.MaxValue }), type)
            {
            }

            /// <summary>
            /// Orders by the type names.
            /// </summary>
            /// <param name="t1">The first type.</param>
            /// <param name="t2">The second type.</param>
            /// <returns>The comparison of the type names.</returns>
            protected override int SortByType(Type t1, Type t2)
            {
                return t1.ToString().CompareTo(t2.ToString());
            }
        };

        /// <summary>
        /// The northing unknown of the resected point.
        /// </summary>
        private class NorthingUnknown : Unknown
        {
            /// <summary>Constructor</summary>
            /// <param name="initialValue">The initial northing.</param>
            public NorthingUnknown(double initialValue) :
                base(new UnknownKeyByType(typeof(NorthingUnknown)), Strings.northingKeyName, initialValue, false)
            {
            }
        }

        /// <summary>
        /// The easting unknown of the resected point.
        /// </summary>
        private class EastingUnknown : Unknown
        {
            /// <summary>Constructor</summary>
            /// <param name="initialValue">The initial easting.</param>
            public EastingUnknown(double initialValue) :
                base(new UnknownKeyByType(typeof(EastingUnknown)), Strings.eastingKeyName, initialValue, false)
            {
            }
        }

        /// <summary>
        /// The elevation unknown of the resected point.
        /// </summary>
        private class ElevationUnknown : Unknown
        {
            /// <summary>Constructor.</summary>
            /// <param name="initialValue">The initial elevation.</param>
            public ElevationUnknown(double initialValue) :
                base(new UnknownKeyByType(typeof(ElevationUnknown)), Strings.elevationKeyName, initialValue, false)
            {
            }
        }

        /// <summary>
        /// The scale unknown of the horizontal distances.
        /// </summary>
        private class ScaleUnknown : Unknown
        {
            /// <summary>Constructor.</summary>
            /// <param name="initialValue">The initial scale.</param>
            /// <param name="isFixed">The flag passed to the unknown.</param>
            public ScaleUnknown(double initialValue, bool isFixed) :
                base(new UnknownKeyByType(typeof(ScaleUnknown)), Strings.horizontalDistanceScaleFactorKeyName, initialValue, isFixed)
            {
            }
        }

        /// <summary>
        /// The orientation unknown of the instrument.
        /// </summary>
        private class OrientationUnknown : Unknown
        {
            /// <summary>Constructor.</summary>
            /// <param name="initialValue">The initial orientation.</param>
            public OrientationUnknown(double initialValue)
                : base(new UnknownKeyByType(typeof(OrientationUnknown)), Strings.orientationKeyName, initialValue, false)
            {
            }
        }

        /// <summary>
        /// A group holding exactly one observation.
        /// </summary>
        private class ObservationGroup : CorrelatedObservations
        {
            /// <summary>Constructor.</summary>
            /// <param name="observations">The observations; must hold exactly one.</param>
            /// <param name="varianceCovariances">The variance-covariance matrix.</param>
            /// <param name="varianceGroupName">The name of the variance group.</param>
            /// <exception cref="ArgumentException">If <paramref name="observations"/> does not hold exactly one observation.</exception>
            public ObservationGroup(IList<Observation> observations,
                SymmetricMatrix varianceCovariances, string varianceGroupName)
                : base(observations, varianceCovariances, varianceGroupName)
            {
                if (observations.Count != 1)
                    throw new ArgumentException(Strings.resectionCorrelatedObservationsCount);
            }
        }

        /// <summary>
        /// A horizontal angle observed to a station.
        /// </summary>
        private class HzAngleObservation : Observation
        {
            /// <summary>The observed horizontal angle.</summary>
            public readonly double HzAngle;
            /// <summary>The grid northing of the station.</summary>
            public readonly double StationNorthing;
            /// <summary>The grid easting of the station.</summary>
            public readonly double StationEasting;

            /// <summary>Constructor.</summary>
            /// <param name="hzAngle">The observed horizontal angle.</param>
            /// <param name="observationSerialNumber">Unique identifier of the observation.</param>
            /// <param name="stationNorthing">The grid northing of the station.</param>
            /// <param name="stationEasting">The grid easting of the station.</param>
            public HzAngleObservation(double hzAngle, uint observationSerialNumber, double stationNorthing, double stationEasting) :
                base(observationSerialNumber, Strings.horizontalAngleKeyName + (57.29577951308232 * hzAngle))
            {
                this.HzAngle = hzAngle;
                this.StationNorthing = stationNorthing;
                this.StationEasting = stationEasting;
            }

            /// <summary>
            /// Adds the northing, easting and orientation unknowns.
            /// </summary>
            /// <param name="northing">The initial northing of the resected point.</param>
            /// <param name="easting">The initial easting of the resected point.</param>
            /// <param name="orientation">The initial orientation.</param>
            public void AddStationUnknowns(double northing, double easting, double orientation)
            {
                AddUnknown(new NorthingUnknown(northing));
                AddUnknown(new EastingUnknown(easting));
                AddUnknown(new OrientationUnknown(orientation));
            }

            /// <summary>Gets the azimuth to the station less the orientation.</summary>
            public override double Computed
            {
                get
                {
                    double angle = Math.Atan2(DeltaEasting, DeltaNorthing);
                    return angle - Unknowns[2].Value;
                }
            }

            /// <summary>Gets the northing difference to the station.</summary>
            private double DeltaNorthing
            {
                get
                {
                    return StationNorthing - Unknowns[0].Value;
                }
            }

            /// <summary>Gets the easting difference to the station.</summary>
            private double DeltaEasting
            {
                get
                {
                    return StationEasting - Unknowns[1].Value;
                }
            }

            /// <summary>Gets the squared horizontal distance to the station.</summary>
            private double DistanceSquared
            {
                get
                {
                    return DeltaNorthing * DeltaNorthing + DeltaEasting * DeltaEasting;
                }
            }

            /// <summary>Gets the observed minus computed angle, or NaN if it can't be reduced.</summary>
            public override double ObservedMinusComputed
            {
                get
                {
                    double result = double.NaN;
                    try
                    {
                        result = Angle.HalfCircle(HzAngle - Computed);
                    }
                    catch (ArgumentException) { return double.NaN; }
                    return result;
                }
            }

            /// <summary>Gets the partial derivative for an unknown.</summary>
            /// <param name="unknown_index">The index of the unknown.</param>
            /// <returns>The partial derivative.</returns>
            public override double PartialDerivativeForUnknown(int unknown_index)
            {
                switch (unknown_index)
                {
                    case 0:
                        return DeltaEasting / DistanceSquared;
                    case 1:
                        return -1d * DeltaNorthing / DistanceSquared;
                    case 2:
                        return -1d;
                    default:
                        throw new InvalidAdjustmentOperationException();
                }
            }
        }

        /// <summary>
        /// A horizontal distance observed to a station.
        /// </summary>
        private class HzDistanceObservation : Observation
        {
            /// <summary>The observed horizontal distance.</summary>
            public readonly double HzDistance;
            /// <summary>The grid northing of the station.</summary>
            public readonly double StationNorthing;
            /// <summary>The grid easting of the station.</summary>
            public readonly double StationEasting;

            /// <summary>Constructor.</summary>
            /// <param name="hzDistance">The observed horizontal distance.</param>
            /// <param name="observationSerialNumber">Unique identifier of the observation</param>
            /// <param name="stationNorthing">The grid northing of the station.</param>
            /// <param name="stationEasting">The grid easting of the station.</param>
            public HzDistanceObservation(double hzDistance, uint observationSerialNumber, double stationNorthing, double stationEasting)
                : base(observationSerialNumber, Strings.horizontalDistanceKeyName + hzDistance.ToString(GeodeticMath.DoubleEpsilon.DoubleEpsilon_15_2ZeroStringFormat))
            {
                this.HzDistance = hzDistance;
                this.StationNorthing = stationNorthing;
                this.StationEasting = stationEasting;
            }

            /// <summary>
            /// Adds the northing, easting and scale unknowns.
            /// </summary>
            /// <param name="northing">The initial northing of the resected point.</param>
            /// <param name="easting">The initial easting of the resected point.</param>
            /// <param name="isFixed">The flag passed to the scale unknown.</param>
            /// <param name="scaleFactor">The initial scale.</param>
            public void AddScaleUnknowns(double northing, double easting, bool isFixed, double scaleFactor)
            {
                AddUnknown(new NorthingUnknown(northing));
                AddUnknown(new EastingUnknown(easting));
                AddUnknown(new ScaleUnknown(scaleFactor, isFixed));
            }

            /// <summary>Gets the scaled distance to the station.</summary>
            public override double Computed
            {
                get
                {
                    return Math.Sqrt(Math.Pow(Unknowns[0].Value - StationNorthing, 2) + Math.Pow(Unknowns[1].Value - StationEasting, 2)) * Unknowns[2].Value;
                }
            }

            /// <summary>Gets the observed minus computed distance.</summary>
            public override double ObservedMinusComputed
            {
                get
                {
                    return HzDistance - Computed;
                }
            }

            /// <summary>Gets the partial derivative for an unknown.</summary>
            /// <param name="unknown_index">The index of the unknown.</param>
            /// <returns>The partial derivative.</returns>
            public override double PartialDerivativeForUnknown(int unknown_index)
            {
                double northingDistance, eastingDistance;

                switch (unknown_index)
                {
                    case 0:
                        northingDistance = StationNorthing - Unknowns[0].Value;
                        return -northingDistance / Computed * Unknowns[2].Value * Unknowns[2].Value;
                    case 1:
                        eastingDistance = StationEasting - Unknowns[1].Value;
                        return -eastingDistance / Computed * Unknowns[2].Value * Unknowns[2].Value;
                    case 2:
                        return Computed / Unknowns[2].Value;
                    default:
                        throw new InvalidAdjustmentOperationException();
                }
            }
        }

        /// <summary>
        /// A vertical distance observed to a station.
        /// </summary>
        private class VtDistanceObservation : Observation
        {
            /// <summary>The observed vertical distance.</summary>
            public readonly double VtDistance;

            /// <summary>The grid elevation of the station.</summary>
            public readonly double StationElevation;

            /// <summary>Constructor.</summary>
            /// <param name="vtDistance">The observed vertical distance.</param>
            /// <param name="observationSerialNumber">Unique identifier of the observation</param>
            /// <param name="stationElevation">The grid elevation of the station.</param>
            public VtDistanceObservation(double vtDistance, uint observationSerialNumber, double stationElevation) :
                base(observationSerialNumber, Strings.verticalDistanceKeyName + vtDistance.ToString(GeodeticMath.DoubleEpsilon.DoubleEpsilon_15_2ZeroStringFormat))
            {
                this.VtDistance = vtDistance;
                this.StationElevation = stationElevation;
            }

            /// <summary>
            /// Adds the elevation unknown.
            /// </summary>
            /// <param name="elevation">The initial elevation of the resected point.</param>
            public void AddElevationUnknown(double elevation)
            {
                AddUnknown(new ElevationUnknown(elevation));
            }

            /// <summary>Gets the elevation difference to the station.</summary>
            public override double Computed
            {
                get
                {
                    return StationElevation - Unknowns[0].Value;
                }
            }

            /// <summary>Gets the observed minus computed vertical distance.</summary>
            public override double ObservedMinusComputed
            {
                get
                {
                    return VtDistance - Computed;
                }
            }

            /// <summary>Gets the partial derivative for an unknown.</summary>
            /// <param name="unknown_index">The index of the unknown.</param>
            /// <returns>The partial derivative.</returns>
            public override double PartialDerivativeForUnknown(int unknown_index)
            {
                switch (unknown_index)
                {
                    case 0:
                        return -1d;
                    default:
                        throw new InvalidAdjustmentOperationException();
                }
            }
        }

        /// <summary>
        /// A zenith angle observed to a station.
        /// </summary>
        private class VtAngleObservation : Observation
        {
            /// <summary>The observed zenith angle.</summary>
            public readonly double VtAngle;
            /// <summary>The grid northing of the station.</summary>
            public readonly double StationNorthing;
            /// <summary>The grid easting of the station.</summary>
            public readonly double StationEasting;
            /// <summary>The grid elevation of the station.</summary>
            public readonly double StationElevation;
            /// <summary>The instrument height.</summary>
            public readonly double InstrumentHeight;
            /// <summary>The target height.</summary>
            public readonly double TargetHeight;
            /// <summary>The co-efficient of refraction.</summary>
            public readonly double Refraction;
            /// <summary>Whether the earth curvature correction is applied.</summary>
            public readonly bool ApplyCurvature;
            /// <summary>The reductions used to compute the elevation difference.</summary>
            public readonly IReductions Reductions;

            /// <summary>Constructor.</summary>
            /// <param name="vtAngle">The observed zenith angle.</param>
            /// <param name="observationSerialNumber">Unique identifier of the observation</param>
            /// <param name="stationNorthing">The grid northing of the station.</param>
            /// <param name="stationEasting">The grid easting of the station.</param>
            /// <param name="stationElevation">The grid elevation of the station.</param>
            /// <param name="instrumentHeight">The instrument height.</param>
            /// <param name="targetHeight">The target height.</param>
            /// <param name="refraction">The co-efficient of refraction.</param>
            /// <param name="applyCurvature">Whether the earth curvature correction is applied.</param>
            /// <param name="reductions">The reductions used to compute the elevation difference.</param>
            public VtAngleObservation(double vtAngle, uint observationSerialNumber, double stationNorthing, double stationEasting, double stationElevation,
                double instrumentHeight, double targetHeight, double refraction, bool applyCurvature, IReductions reductions) :
                base(observationSerialNumber, Strings.verticalAngleKeyName + (57.29577951308232 * vtAngle))
            {
                this.VtAngle = vtAngle;
                this.StationNorthing = stationNorthing;
                this.StationEasting = stationEasting;
                this.StationElevation = stationElevation;
                this.InstrumentHeight = instrumentHeight;
                this.TargetHeight = targetHeight;
                this.Refraction = refraction;
                this.ApplyCurvature = applyCurvature;
                this.Reductions = reductions;
            }

            /// <summary>
            /// Adds the northing, easting and elevation unknowns.
            /// </summary>
            /// <param name="northing">The initial northing of the resected point.</param>
            /// <param name="easting">The initial easting of the resected point.</param>
            /// <param name="elevation">The initial elevation of the resected point.</param>
            public void AddPointUnknowns(double northing, double easting, double elevation)
            {
                AddUnknown(new NorthingUnknown(northing));
                AddUnknown(new EastingUnknown(easting));
                AddUnknown(new ElevationUnknown(elevation));
            }

            /// <summary>Gets the slope distance between the resected point and the station.</summary>
            internal double SlopeDistance
            {
                get
                {
                    double distance = default(double);

                    double[] NorthingEastingElevation = new double[3];
                    NorthingEastingElevation[0] = Unknowns[0].Value - StationNorthing;
                    NorthingEastingElevation[1] = Unknowns[1].Value - StationEasting;
                    NorthingEastingElevation[2] = Unknowns[2].Value - StationElevation + InstrumentHeight - TargetHeight;

                    distance = new Vector(NorthingEastingElevation).Distance;

                    return distance;
                }
            }

            /// <summary>Gets the elevation difference to the station.</summary>
            public override double Computed
            {
                get
                {
                    return StationElevation - Unknowns[2].Value;
                }
            }

            /// <summary>Gets the elevation difference from the zenith angle less the computed elevation difference.</summary>
            public override double ObservedMinusComputed
            {
                get
                {
                    double slopeDistance = SlopeDistance;
                    double observationalElevation;
                    Reductions.CalculateElevationDifference_FromVerticalAngleAndSlopeDistance(this.VtAngle, slopeDistance, this.StationElevation, this.InstrumentHeight, this.TargetHeight, 6372000d, false, Refraction, ApplyCurvature, out observationalElevation);

                    return observationalElevation - Computed;
                }
            }

            /// <summary>Gets the partial derivative for an unknown.</summary>
            /// <param name="unknown_index">The index of the unknown.</param>
            /// <returns>The partial derivative.</returns>
            public override double PartialDerivativeForUnknown(int unknown_index)
            {
                switch (unknown_index)
                {
                    case 0:
                    case 1:
                        return 0d;
                    case 2:
                        return -1d;
                    default:
                        throw new InvalidAdjustmentOperationException();
                }
            }
        }
        #endregion Class implementation.
    }
}
