/*
 * Derives an elevation for a total-station setup point from accepted, marked observations to
 * points whose elevation is known, either directly or as a secondary adjusted coordinate.
 * DeriveStationPoints calls ComputeStationMean. That method collects candidate observations
 * through the two GenerateTSObsForFixedPointRawData overloads, keeps only those of the best
 * combined quality, and forms a weighted mean of the station heights they imply. The result is
 * then either reported as a single-station derivation event or written into a setup result that is
 * created on demand and handed back by ref.
 */
using System;
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal class ObservationEntry : IComparable
{
    /// <summary>
    /// Starting quality for ComputeStationMean; if no contributing observation replaces it, it is
    /// turned into UndefinedQuality at the end.
    /// </summary>
    private const CoordQuality UnassignedQuality = (CoordQuality)9001;
    private const CoordQuality UndefinedQuality = (CoordQuality)9000;

    /// <summary>
    /// Output of ComputeStationMean; Entry, Distance and ZenithAngle describe the last observation
    /// that contributed at the winning quality, and ZenithAngle receives the computed height
    /// difference.
    /// </summary>
    public struct StationMeasurement
    {
        public double MeanValue;
        public double StdDeviation;
        public CoordQuality Quality;
        public int Status;
        public ObservationEntry Entry;
        public double Distance;
        public double ZenithAngle;
    }

    public CoordinateComponent Station;
    public ITSObservation Observation;

    #region IComparable Members


    /// <summary>
    /// Orders entries by their station's ElevationQuality, with lower values first.
    /// </summary>
    public int CompareTo(object obj)
    {
        var other = obj as ObservationEntry;

        if (other.Station.ElevationQuality == Station.ElevationQuality)
            return 0;

        if (other.Station.ElevationQuality > Station.ElevationQuality)
            return -1;

        return 1;
    }

    #endregion


    /// <summary>
    /// Returns without changes when no mean was formed, when SetElevation rejects it, or when it
    /// adds nothing to sp; tsSetupResult is created lazily so the caller's reference receives it.
    /// </summary>
    public static void DeriveStationPoints(BacksightReducer converter, CoordinateComponent sp, RDTotalStation data, ref TotalStationSetupResult tsSetupResult, float orientation)
    {
        ComputeStationMean(converter, sp, data, out StationMeasurement result);
        if (double.IsNaN(result.MeanValue))
            return;

        var coordinate = new SurveyCoordinate(converter.Transformer.ITransformer);
        if (!coordinate.SetElevation(result.MeanValue, result.Quality, orientation))
            return;

        var neededComponents = sp.GetComponentChanges(coordinate);
        // Zero means the derived coordinate would change none of sp's components.
        if (neededComponents == 0)
            return;

        if (result.Status == 1)
        {
            converter.AddEvent(new PointDerivedFromSingleStation(sp.PointNumber, coordinate.BuildCoordinate(), neededComponents, result.Entry.Station.PointNumber,
                new ReducedTSObservation((RDGenericObs)result.Entry.Observation, double.NaN, double.NaN, result.ZenithAngle), true));
            return;
        }

        if (tsSetupResult == null)
        {
            tsSetupResult = new TotalStationSetupResult(data.StationSetup.SerialNumber, sp.PointNumber, data.SetupType.ToString());
        }

        // Only the elevation slots receive the mean and its quality; the other value slots are NaN
        // with UndefinedQuality.
        var newCoordinate = CoordinateManager_NoCoordinateTransformation.BuildCoordinate(new CoordType(CoordSystem.Adjusted, neededComponents), double.NaN, double.NaN,
            UndefinedQuality, EnabledStatus.IsEnabled, result.MeanValue, result.Quality, EnabledStatus.NotEnabled,
            double.NaN, UndefinedQuality, EnabledStatus.IsEnabled);

        tsSetupResult.SetPointDerivationInfo(sp.PointNumber,
                                             newCoordinate,
                                             neededComponents, RawDataStatus.Accepted, true);

        // A mean from a single observation leaves StdDeviation NaN, which is reported as 0.
        tsSetupResult.SetPointError(null, double.IsNaN(result.StdDeviation) ? 0 : result.StdDeviation);

        var est = (RDTSObservation)result.Entry.Observation;
        // The horizontal direction is the setup's orientation angle plus the observation's
        // horizontal circle reading.
        tsSetupResult.AddReducedTSObservation(new ReducedTSObservation(est, tsSetupResult.OrientationAngle + est.HzCircleReading, result.Distance, result.ZenithAngle));
    }

    public static void ComputeStationMean(BacksightReducer converter, CoordinateComponent sp, RDTotalStation data, out StationMeasurement measurement)
    {
        measurement = default(StationMeasurement);
        measurement.Status = 0;
        measurement.MeanValue = double.NaN;
        measurement.StdDeviation = double.NaN;
        measurement.Entry = null;
        measurement.ZenithAngle = double.NaN;
        measurement.Quality = UnassignedQuality;

        // One-dimensional mean; it is replaced whenever a better quality appears.
        WeightedMean heightMean = new WeightedMean(1);
        var firstObservations = GenerateTSObsForFixedPointRawData(converter, sp, data);
        if (firstObservations != null)
        {
            foreach (var first in firstObservations)
            {
                converter.ComputeGridAndElevation(sp, first.Station, first.Observation, out double distance, out double heightDifference);
                if (double.IsNaN(heightDifference))
                    continue;

                var currentQuality = BacksightReducer.CombineQuality(first.Station.ElevationQuality, first.Observation.Quality);
                // A lower quality value counts as better and discards what was accumulated; with
                // qualities 2000, 1000, 1000, the first starts a mean, the second resets it and
                // the third joins it.
                if (currentQuality < measurement.Quality)
                {
                    heightMean = new WeightedMean(1);
                    measurement.Quality = currentQuality;
                }

                if (currentQuality == measurement.Quality)
                {
                    // Station height implied by this target, for example a target elevation of
                    // 120.0 with a height difference of 5.0 gives 115.0.
                    double heightvalue = first.Station.Elevation - heightDifference;
                    // The matrix entry is the squared distance floored at 30, so 10 gives 900 and
                    // 200 gives 40000.
                    double weight = Math.Max(30d, distance);
                    var weightMatrix = new SymmetricMatrix(1);
                    weightMatrix[0, 0] = weight * weight;
                    heightMean.Add(new double[] { heightvalue }, weightMatrix);
                    measurement.Entry = first;
                    measurement.Distance = distance;
                    measurement.ZenithAngle = heightDifference;
                }
            }
        }

        // A standard deviation is produced only from two or more observations.
        if (heightMean.NumberOfObservations > 0 && heightMean.CalculateMean(out Vector meanh, out SymmetricMatrix stdh, out bool valid))
        {
            measurement.MeanValue = meanh[0];
            if (heightMean.NumberOfObservations > 1)
                measurement.StdDeviation = Math.Sqrt(stdh[0, 0]);
        }

        if (measurement.Quality == UnassignedQuality)
            measurement.Quality = UndefinedQuality;
    }

    private static List<ObservationEntry> GenerateTSObsForFixedPointRawData(BacksightReducer converter, CoordinateComponent sp, RDTotalStation data)
    {
        // Without an instrument height, no station elevation can be derived.
        if (double.IsNaN(((InstrumentHeightStation)(object)data).InstrumentHeight))
            return null;

        // A station that already has a vertical component with quality 3000 or lower gets no
        // candidates.
        if (sp.HasVertical && (int)sp.ElevationQuality <= 3000)
            return null;

        return GenerateTSObsForFixedPointRawData(converter, sp, data, data.ObservationsUnsorted);
    }

    private static List<ObservationEntry> GenerateTSObsForFixedPointRawData(BacksightReducer converter, CoordinateComponent sp, RDTotalStation stationSetup, IList<RDGenericObs> obs)
    {
        List<ObservationEntry> listAAGenerator = new List<ObservationEntry>();
        foreach (RDGenericObs data in obs)
        {
            var tsObs = data as ITSObservation;
            if (tsObs == null)
                continue;

            // Only accepted observations marked for use, with target height, vertical reading and
            // slope distance present, are considered.
            if (tsObs.Status != RawDataStatus.Accepted)
                continue;

            if (tsObs.ObservationUse != RDTSObservationUse.Marked)
                continue;

            // A TargetHeightObservation supplies its own TargetHeight in place of the interface
            // value.
            var targetHeight = tsObs is TargetHeightObservation targetObs ? targetObs.TargetHeight : tsObs.TargetHeight;
            if (double.IsNaN(targetHeight) ||
                double.IsNaN(tsObs.VtCircleReading) ||
                double.IsNaN(tsObs.SlopeDistance))
                continue;

            var fp = converter.FindPoint(converter.RawDataCache.FindPoint(data).SerialNumber);
            if (fp == null)
                continue;

            // A target without its own vertical is used only if the adjuster holds a
            // secondary-only adjusted elevation for it that passes ValidateElevationAndNotify.
            if (!fp.HasVertical)
            {
                if (!converter.Adjuster.HasSecondaryOnly(fp.PointNumber, CoordSystem.Adjusted))
                    continue;

                ICoordinate coordOfFP = converter.Adjuster.GetCoordinate(fp.PointNumber, CoordSystem.Adjusted, CoordComponentType.Elevation);
                if (coordOfFP == null)
                    continue;
                if (!coordOfFP.HasElevation)
                    continue;

                var elevation = coordOfFP.GetComponent(CoordComponentType.Elevation);
                if (!fp.ValidateElevationAndNotify(elevation[0], elevation.CoordQuality, elevation.StdDev[0]))
                    continue;
            }

            // Observations carrying an MTA are skipped.
            if (data is RDTSObservation rdObs && rdObs.MTA != null)
                continue;

            //only if our quality is either not assigned, we haven't found something better
            if (sp.HasVertical)
            {
                // The target must be no worse than the station's current quality; equal quality is
                // allowed.
                if (fp.ElevationQuality > sp.ElevationQuality)
                    continue;
            }
            else if (converter.Adjuster.HasSecondaryOnly(sp.PointNumber, CoordSystem.Adjusted))
            {
                // Against a secondary adjusted station elevation the target must be strictly
                // better.
                ICoordinate coordOfSP = converter.Adjuster.GetCoordinate(sp.PointNumber, CoordSystem.Adjusted, CoordComponentType.Elevation);
                if (coordOfSP != null)
                    if ((int)fp.ElevationQuality >= (int)coordOfSP.GetComponent(CoordComponentType.Elevation).CoordQuality)
                        continue;
            }

            listAAGenerator.Add(new ObservationEntry()
            {
                Station = fp,
                Observation = tsObs
            });
        }
        // Sorted ascending by target elevation quality; an empty list is returned as null, which
        // ComputeStationMean treats as no candidates.
        listAAGenerator.Sort();
        if (listAAGenerator.Count > 0)
            return listAAGenerator;

        return null;
    }
}
