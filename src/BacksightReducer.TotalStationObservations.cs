using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Optical;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results;
using Brimeto.Vce.Data.Results.ComputationEngine;

internal partial class BacksightReducer
{
    private bool ReduceObservations(List<RDTSObservation> observationList, CoordinateComponent datum, TotalStationSetupResult tsResult, double stationK, double targetK, List<uint> serialList, ref double orientationAngle)
    {
        SerialCollector collector = new SerialCollector();
        collector.SerialNumbers = serialList;
        List<RDMeanTurnedAngle> list = new List<RDMeanTurnedAngle>();
        List<ITSObservation> list2 = new List<ITSObservation>();
        List<ITSObservation> list3 = new List<ITSObservation>();
        ITSObservation itsobservation = null;
        // Each mean turned angle is kept once, however many raw observations share it. It takes
        // the place of those observations, so list2 keeps mixed items in first-seen order. Raw
        // observations without one are processed directly.
        using (IEnumerator<RDTSObservation> enumerator = observationList.Where(new Func<RDTSObservation, bool>(collector.IsUsable)).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                RDTSObservation rdtsobservation = enumerator.Current;
                // Serial numbers of every usable observation are added to the caller's serialList,
                // because the collector holds that same list.
                collector.SerialNumbers.Add(rdtsobservation.SerialNumber);
                RDMeanTurnedAngle mta = rdtsobservation.MTA;
                if (mta != null)
                {
                    if (!list.Contains(mta) && !list2.Contains(mta))
                    {
                        list.Add(mta);
                        list2.Add(mta);
                    }
                }
                else
                {
                    list2.Add(rdtsobservation);
                }
            }
        }
        foreach (ITSObservation itsobservation2 in list2)
        {
            if (itsobservation2.IsBackSight)
            {
                if (itsobservation2.Status == RawDataStatus.Usable)
                {
                    CoordinateComponent backsightPoint = this.FindPoint(this.rawDataCache.FindPoint(itsobservation2 as RDPoint).SerialNumber);
                    if (backsightPoint == null)
                    {
                        // A backsight point with no coordinates, or a missing azimuth, stops the
                        // whole reduction. Points derived before it stay as they are.
                        return false;
                    }
                    double backsightAzimuth = tsResult.GetBacksightAzimuth(backsightPoint.PointNumber);
                    if (double.IsNaN(backsightAzimuth))
                    {
                        return false;
                    }
                    // Marks that an orientation now exists. Foresights met before this point are
                    // held in list3 until then.
                    itsobservation = itsobservation2;
                    double num;
                    if (itsobservation2 is RDMeanTurnedAngle)
                    {
                        if (!this.TryGetMeanHorizontalAngle(itsobservation2.HorizontalAngle.HzAngleBackReadings, stationK, out num))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A reverse-face reading is turned by a half circle so both faces give the
                        // same orientation.
                        num = ((RDTSObservation)itsobservation2).HzCircleReading;
                        if (itsobservation2.ObservationType == RDTSObservationType.Reverse)
                        {
                            num += 3.141592653589793;
                        }
                    }
                    // Orientation is the known azimuth less the observed direction. Every later
                    // observation is derived with this value until the next usable backsight
                    // replaces it.
                    orientationAngle = backsightAzimuth - num;
                }
                // Backsights that are not usable are still derived, using the orientation from an
                // earlier backsight or the value passed in.
                this.TryDerivePointFromStation(datum, itsobservation2, orientationAngle, targetK, 0.0);
            }
            else
            {
                if (itsobservation != null)
                {
                    // Foresights queued before the first backsight are derived with the first
                    // orientation, then the queue is cleared so none is derived twice.
                    if (list3.Count > 0)
                    {
                        foreach (ITSObservation cpsObservation in list3)
                        {
                            this.TryDerivePointFromStation(datum, cpsObservation, orientationAngle, targetK, 0.0);
                        }
                        list3.Clear();
                    }
                    this.TryDerivePointFromStation(datum, itsobservation2, orientationAngle, targetK, 0.0);
                }
                else
                {
                    list3.Add(itsobservation2);
                }
            }
        }
        // If no usable backsight was found, queued foresights are still derived with the incoming
        // orientationAngle.
        foreach (ITSObservation cpsObservation2 in list3)
        {
            this.TryDerivePointFromStation(datum, cpsObservation2, orientationAngle, targetK, 0.0);
        }
        list3.Clear();
        return true;
    }

    /// <summary>
    /// The mean horizontal direction of face readings, each corrected for collimation: a normal
    /// face reading r gives r + c, a reverse face reading r - pi - c.
    /// </summary>
    internal bool TryGetMeanHorizontalAngle(List<RDTSObservation> readings, double collimation, out double mean)
    {
        List<double> directions = new List<double>();
        foreach (RDTSObservation reading in readings)
        {
            if (double.IsNaN(reading.HzCircleReading) || reading.Status == RawDataStatus.Unused)
            {
                continue;
            }
            if (reading.ObservationType == RDTSObservationType.Reverse)
            {
                directions.Add(reading.HzCircleReading - Math.PI - collimation);
            }
            else
            {
                directions.Add(reading.HzCircleReading + collimation);
            }
        }
        mean = directions.Count == 0 ? double.NaN : Angle.AngleMeanValue(directions.ToArray());
        return directions.Count > 0;
    }

    /// <summary>
    /// Derives the target of an observation from the station: the azimuth is the orientation plus
    /// the horizontal direction, the position is the scaled grid distance along it, the elevation
    /// the station's plus the height difference.
    /// </summary>
    internal bool TryDerivePointFromStation(CoordinateComponent station, ITSObservation obs, double orientation, double scale, double collimation)
    {
        if (obs.Status == RawDataStatus.Unused || !station.IsHorizontalKnown)
        {
            return false;
        }
        Point targetPoint = this.rawDataCache.FindPoint(obs as RDPoint);
        CoordinateComponent target = targetPoint == null ? null : this.FindPoint(targetPoint.SerialNumber);
        if (target == null)
        {
            return false;
        }
        // A mean turned angle takes the mean of its face readings.
        List<RDTSObservation> readings = obs is RDMeanTurnedAngle ? obs.HorizontalAngle.HzAngleForeReadings : new List<RDTSObservation> { (RDTSObservation)obs };
        double direction;
        if (!this.TryGetMeanHorizontalAngle(readings, collimation, out direction))
        {
            return false;
        }
        double distance;
        double heightDifference;
        this.ComputeGridAndElevation(station, target, obs, out distance, out heightDifference);
        if (double.IsNaN(distance))
        {
            return false;
        }
        double azimuth = Angle.WholeCircle(orientation + direction);
        SurveyCoordinate derived = new SurveyCoordinate(this.Transformer.ITransformer);
        derived.SetHorizontal(station.Easting4 + scale * distance * Math.Cos(azimuth), station.Northing4 + scale * distance * Math.Sin(azimuth), CombineQuality(station.HorizontalQuality, obs.Quality), 0.1f);
        if (station.HasElevation && !double.IsNaN(heightDifference))
        {
            derived.SetElevation(station.Elevation + heightDifference, CombineQuality(station.ElevationQuality, obs.Quality), 0.1f);
        }
        CoordComponentType components = target.ComputeComponentTypes(derived);
        ResultCoordinate coordinate = derived.BuildCoordinate();
        // A shot that adds no component to its target is still recorded, as a derivation that is not resultant.
        bool adds = components != CoordComponentType.None;
        this.AddEvent(new PointDerivedFromSingleStation(target.PointNumber, coordinate, adds ? components : coordinate.CoordComponentTypesCombined, station.PointNumber, new ReducedTSObservation((RDGenericObs)obs, azimuth, distance, heightDifference), adds && this.IsPreFinalStage));
        return adds;
    }

    private bool HasInvalidSetup(RDTotalStation station)
    {
        // Only known-target and unknown setups are checked. Every other setup type counts as
        // valid.
        if (station.SetupType != SetupType.KnownTarget && station.SetupType != SetupType.Unknown)
        {
            return false;
        }
        if (HasMixedPointRounds(station))
        {
            return true;
        }
        return HasInvalidOrientations(station);
    }

    /// <summary>
    /// Returns true when valid observations of the same point appear in rounds collections with
    /// different serial numbers. The first rounds collection that holds data sets the reference
    /// serial.
    /// </summary>
    private static bool HasMixedPointRounds(RDTotalStation station)
    {
        uint num = 0U;
        string a = string.Empty;
        foreach (RDTSRounds rdtsrounds in station.Rounds)
        {
            using (List<RDTSRound>.Enumerator enumerator2 = rdtsrounds.Rounds.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    RDTSRound rdtsround = enumerator2.Current;
                    bool flag2 = false;
                    // The filter delegate is created on first use and cached in the static field.
                    if (observationFilter == null)
                    {
                        observationFilter = new Func<RDTSObservation, bool>(IsValidObservation);
                    }
                    using (IEnumerator<RDTSObservation> enumerator3 = rdtsround.Observations.Where(observationFilter).GetEnumerator())
                    {
                        while (enumerator3.MoveNext())
                        {
                            RDTSObservation rdtsobservation = enumerator3.Current;
                            if (a == string.Empty)
                            {
                                a = rdtsobservation.PointID;
                            }
                            else if (a != rdtsobservation.PointID)
                            {
                                return false;
                            }
                            flag2 = true;
                        }
                    }
                    if (flag2)
                    {
                        if (num == 0U)
                        {
                            num = rdtsrounds.SerialNumber;
                        }
                        else if (rdtsrounds.SerialNumber != num)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts orientations that hold both a usable backsight and a usable non-backsight raw
    /// reading. Readings that belong to a mean turned angle are skipped. More than one such
    /// orientation makes the setup invalid.
    /// </summary>
    private static bool HasInvalidOrientations(RDTotalStation station)
    {
        uint num = 0U;
        string text = string.Empty;
        foreach (RDTSOrientation rdtsorientation in station.Orientations)
        {
            bool flag2 = false;
            bool flag3 = false;
            using (List<RDTSObservation>.Enumerator enumerator2 = rdtsorientation.Observations.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    RDTSObservation rdtsobservation = enumerator2.Current;
                    if (rdtsobservation.Status == RawDataStatus.Usable && !double.IsNaN(rdtsobservation.HzCircleReading) && rdtsobservation.MTA == null)
                    {
                        if (rdtsobservation.IsBackSight)
                        {
                            if (text == string.Empty)
                            {
                                text = rdtsobservation.PointID;
                            }
                            else if (text != rdtsobservation.PointID)
                            {
                                return false;
                            }
                            flag2 = true;
                            if (flag2)
                            {
                                continue;
                            }
                        }
                        flag3 = true;
                    }
                }
            }
            if (flag2)
            {
                if (flag3)
                {
                    num++;
                }
            }
        }
        return num > 1U;
    }

    internal double ComputeMeanCollimationError(RDTotalStation station)
    {
        List<RDTSObservation> list = null;
        double result = 0.0;
        Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>> dictionary = new Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>>();
        foreach (RDGenericObs rdgenericObs in station.ObservationsSorted)
        {
            RDTSObservation rdtsobservation = rdgenericObs as RDTSObservation;
            // This loop runs at most once. Each branch breaks, so it only groups usable backsights
            // with a horizontal reading by point ID and then by face.
            while (rdtsobservation != null && rdtsobservation.IsBackSight && rdtsobservation.Status == RawDataStatus.Usable && !double.IsNaN(rdtsobservation.HzCircleReading))
            {
                Dictionary<RDTSObservationType, List<RDTSObservation>> dictionary2;
                if (dictionary.TryGetValue(rdtsobservation.PointID, out dictionary2))
                {
                    List<RDTSObservation> list2;
                    if (dictionary2.TryGetValue(rdtsobservation.ObservationType, out list2))
                    {
                        list2.Add(rdtsobservation);
                        break;
                    }
                    list2 = new List<RDTSObservation>();
                    list2.Add(rdtsobservation);
                    dictionary2.Add(rdtsobservation.ObservationType, list2);
                    break;
                }
                else
                {
                    dictionary2 = new Dictionary<RDTSObservationType, List<RDTSObservation>>();
                    list = new List<RDTSObservation>();
                    list.Add(rdtsobservation);
                    dictionary2.Add(rdtsobservation.ObservationType, list);
                    dictionary.Add(rdtsobservation.PointID, dictionary2);
                    break;
                }
            }
        }
        int num = 0;
        using (Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>>.ValueCollection.Enumerator enumerator2 = dictionary.Values.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                Dictionary<RDTSObservationType, List<RDTSObservation>> dictionary3 = enumerator2.Current;
                List<RDTSObservation> list3;
                List<RDTSObservation> list4;
                if (dictionary3.TryGetValue(RDTSObservationType.Normal, out list3) && dictionary3.TryGetValue(RDTSObservationType.Reverse, out list4))
                {
                    double num2 = double.NaN;
                    // Pairs by list position up to the shorter list, so extra readings on one face
                    // are ignored. Normal and reverse readings are matched in the order
                    // ObservationsSorted gave them.
                    int num3 = (list3.Count > list4.Count) ? list4.Count : list3.Count;
                    for (int i = 0; i < num3; i++)
                    {
                        RDTSObservation rdtsobservation2 = list3[i];
                        RDTSObservation rdtsobservation3 = list4[i];
                        // Half the difference between the reverse reading less a half circle and
                        // the normal reading, wrapped by Angle.HalfCircle, is the collimation
                        // error of one face pair. For example, normal 1.0000 rad and reverse
                        // 4.1436 rad give (4.1436 - 3.1416 - 1.0000) / 2 = 0.0010 rad.
                        double num4 = Angle.HalfCircle(rdtsobservation3.HzCircleReading - 3.141592653589793 - rdtsobservation2.HzCircleReading) / 2.0;
                        // The first valid normal-face vertical reading for this point scales every
                        // later pair of the point. When none is found, the error stays unscaled.
                        if (double.IsNaN(num2) && !double.IsNaN(rdtsobservation2.VtCircleReading))
                        {
                            num2 = rdtsobservation2.VtCircleReading;
                        }
                        if (!double.IsNaN(num2))
                        {
                            num4 *= Math.Sin(num2);
                        }
                        // Pairs whose error exceeds 0.0872664626 rad (5 degrees) are left out of
                        // the mean and are not counted.
                        if (Math.Abs(num4) <= 0.087266462599716474)
                        {
                            result += num4;
                            num++;
                        }
                    }
                }
            }
        }
        // With no accepted pair, the mean is 0 rather than a division by zero.
        if (num > 0)
        {
            result /= (double)num;
        }
        else
        {
            result = 0.0;
        }
        return result;
    }

    public void ComputeGridAndElevation(ICoordinate monument, ICoordinate ts, ITSObservation obs, out double distanceK, out double elevationK)
    {
        double num;
        if (obs is TargetHeightObservation)
        {
            num = ((TargetHeightObservation)obs).TargetHeight;
        }
        else
        {
            num = obs.TargetHeight;
        }
        double num2 = obs.VtCircleReading;
        Prism prism = null;
        // A vertical reading above a half circle is a reverse-face zenith angle and is mirrored to
        // its face-left value. For example, 4.8 rad becomes 6.2832 - 4.8 = 1.4832 rad.
        if (num2 > 3.141592653589793)
        {
            num2 = 6.2831853071795862 - num2;
        }
        // A missing target height falls back to the prism's default height only when the prism
        // defines one. Otherwise NaN is passed on to the elevation calculation.
        if (double.IsNaN(num))
        {
            prism = Library.Manager.GetPrism(obs.PrismType);
            if (prism.IsDefaultHeight)
            {
                num = prism.DefaultHeight;
            }
        }
        double sd = obs.SlopeDistance;
        // The EDM offset is applied before the atmospheric ppm correction, and the corrected slope
        // distance feeds both the grid distance and the elevation difference.
        double sd2 = Brimeto.Vce.Data.RawData.Reductions.ApplyEDMOffsetCorrection(obs, sd);
        sd = sd2;
        sd = Brimeto.Vce.Data.RawData.Reductions.ApplyAtmosphericPPMCorrection(obs, sd);
        Reductions.CalculateGridHorizontalDistance(Transformer.ITransformer, monument, ts, num2, Transformer.ApplySeaLevelReduction, CompSettings.MeanProjectElevation, ((RDImageStation)obs.TSStation).RefractionCoefficient, ((RDImageStation)obs.TSStation).ApplyCurvature, sd, out distanceK);
        // The grid horizontal distance computed above is an input here, so the two calls must stay
        // in this order.
        Reductions.CalculateElevationDifference(Transformer.ITransformer, monument, ts, num2, sd, distanceK, ((InstrumentHeightStation)obs.TSStation).InstrumentHeight, num, Transformer.ApplySeaLevelReduction, CompSettings.MeanProjectElevation, CompSettings.DefaultEarthRadius, ((RDImageStation)obs.TSStation).RefractionCoefficient, ((RDImageStation)obs.TSStation).ApplyCurvature, out elevationK);
    }
}
