/*
 * Reduces the total station observations of one setup to derived target coordinates, and checks
 * setups and backsight readings before that reduction. ReduceObservations merges raw observations
 * into mean turned angles and fixes an orientation from each usable backsight. It then passes each
 * shot to TryDerivePointFromStation, which gets the direction from TryGetMeanHorizontalAngle and
 * the reduced distance and height difference from ComputeGridAndElevation. Foresights met before
 * any orientation are held, and are derived once an orientation exists or when the list ends.
 * HasInvalidSetup and its two helpers inspect the rounds and orientations of a setup.
 * ComputeMeanCollimationError estimates a horizontal collimation value from paired normal and
 * reverse backsight readings.
 */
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
    /// <summary>
    /// Returns false as soon as a usable backsight has no known point, no backsight azimuth, or no
    /// usable face readings; events already raised for earlier shots stay. orientationAngle is both
    /// input and output: until a usable backsight sets it, shots are derived with the value the
    /// caller passed in.
    /// </summary>
    private bool ReduceObservations(List<RDTSObservation> observationList, CoordinateComponent datum, TotalStationSetupResult tsResult, double stationK, double targetK, List<uint> serialList, ref double orientationAngle)
    {
        // serialList is handed to the collector, and the loop below adds to the collector's list
        // the serial number of each observation that passes IsUsable.
        SerialCollector collector = new SerialCollector();
        collector.SerialNumbers = serialList;
        List<RDMeanTurnedAngle> meanTurnedAngles = new List<RDMeanTurnedAngle>();
        List<ITSObservation> observations = new List<ITSObservation>();
        List<ITSObservation> pendingForesights = new List<ITSObservation>();
        ITSObservation orientingBacksight = null;
        // Each mean turned angle is kept once, however many raw observations share it. It takes
        // the place of those observations, so observations keeps mixed items in first-seen order. Raw
        // observations without one are processed directly.
        using (IEnumerator<RDTSObservation> enumerator = observationList.Where(new Func<RDTSObservation, bool>(collector.IsUsable)).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                RDTSObservation rawObservation = enumerator.Current;
                collector.SerialNumbers.Add(rawObservation.SerialNumber);
                RDMeanTurnedAngle mta = rawObservation.MTA;
                if (mta != null)
                {
                    if (!meanTurnedAngles.Contains(mta) && !observations.Contains(mta))
                    {
                        meanTurnedAngles.Add(mta);
                        observations.Add(mta);
                    }
                }
                else
                {
                    observations.Add(rawObservation);
                }
            }
        }
        foreach (ITSObservation observation in observations)
        {
            if (observation.IsBackSight)
            {
                // A backsight that is not usable sets no orientation. It is still passed to
                // TryDerivePointFromStation with the current angle, which returns false for an
                // Unused status.
                if (observation.Status == RawDataStatus.Usable)
                {
                    CoordinateComponent backsightPoint = this.FindPoint(this.rawDataCache.FindPoint(observation as RDPoint).SerialNumber);
                    if (backsightPoint == null)
                    {
                        return false;
                    }
                    double backsightAzimuth = tsResult.GetBacksightAzimuth(backsightPoint.PointNumber);
                    if (double.IsNaN(backsightAzimuth))
                    {
                        return false;
                    }
                    // Marks that an orientation now exists. Foresights met before this point are
                    // held in pendingForesights until then.
                    orientingBacksight = observation;
                    double backsightDirection;
                    // A mean turned angle applies stationK as the collimation correction to its
                    // back readings. A raw backsight uses its circle reading alone, turned by pi
                    // on the reverse face. This branch adds pi where TryGetMeanHorizontalAngle
                    // subtracts it, and the two results differ by a whole turn.
                    if (observation is RDMeanTurnedAngle)
                    {
                        if (!this.TryGetMeanHorizontalAngle(observation.HorizontalAngle.HzAngleBackReadings, stationK, out backsightDirection))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        backsightDirection = ((RDTSObservation)observation).HzCircleReading;
                        if (observation.ObservationType == RDTSObservationType.Reverse)
                        {
                            backsightDirection += 3.141592653589793;
                        }
                    }
                    // The orientation maps circle directions to azimuths, since
                    // TryDerivePointFromStation forms azimuth = orientation + direction. Example:
                    // a backsight azimuth of 1.0 rad read at direction 0.4 gives orientation 0.6,
                    // so that backsight gets back exactly its own azimuth.
                    orientationAngle = backsightAzimuth - backsightDirection;
                }
                this.TryDerivePointFromStation(datum, observation, orientationAngle, targetK, 0.0);
            }
            else
            {
                // Once an orientation exists, the held foresights are derived first, so they keep
                // their place ahead of the current one.
                if (orientingBacksight != null)
                {
                    if (pendingForesights.Count > 0)
                    {
                        foreach (ITSObservation foresight in pendingForesights)
                        {
                            this.TryDerivePointFromStation(datum, foresight, orientationAngle, targetK, 0.0);
                        }
                        pendingForesights.Clear();
                    }
                    this.TryDerivePointFromStation(datum, observation, orientationAngle, targetK, 0.0);
                }
                else
                {
                    pendingForesights.Add(observation);
                }
            }
        }
        // Foresights still held here had no usable backsight after them in the list. They are
        // derived with orientationAngle as it stands, which is the caller's value if no usable
        // backsight was met at all.
        foreach (ITSObservation foresight in pendingForesights)
        {
            this.TryDerivePointFromStation(datum, foresight, orientationAngle, targetK, 0.0);
        }
        pendingForesights.Clear();
        return true;
    }

    /// <summary>
    /// The mean horizontal direction of face readings, each corrected for collimation: a normal
    /// face reading r gives r + c, a reverse face reading r - pi - c.
    /// </summary>
    internal bool TryGetMeanHorizontalAngle(List<RDTSObservation> readings, double collimation, out double mean)
    {
        // Readings that are NaN or Unused are skipped; with none left, mean is NaN and the method
        // returns false. Example with collimation 0.001: a normal reading of 0.5 gives 0.501 and a
        // reverse reading of 3.6416 gives about 0.499, and both go to Angle.AngleMeanValue.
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
        // Nothing is derived for an Unused observation or from a station without a known
        // horizontal position. The target must also resolve through the raw data cache to a known
        // point.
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
        // Only a NaN distance stops the derivation; a NaN height difference just leaves the
        // elevation out below.
        if (double.IsNaN(distance))
        {
            return false;
        }
        double azimuth = Angle.WholeCircle(orientation + direction);
        SurveyCoordinate derived = new SurveyCoordinate(this.Transformer.ITransformer);
        // The easting takes the cosine of the azimuth and the northing the sine, and scale
        // multiplies the reduced distance. Example: azimuth 2.6, distance 100 and scale 1 move the
        // easting by about -85.7 and the northing by about 51.5.
        derived.SetHorizontal(station.Easting4 + scale * distance * Math.Cos(azimuth), station.Northing4 + scale * distance * Math.Sin(azimuth), CombineQuality(station.HorizontalQuality, obs.Quality), 0.1f);
        if (station.HasElevation && !double.IsNaN(heightDifference))
        {
            derived.SetElevation(station.Elevation + heightDifference, CombineQuality(station.ElevationQuality, obs.Quality), 0.1f);
        }
        // The components the derived coordinate adds to the target decide both the return value
        // and whether the event is resultant. Even a shot that adds components is resultant only
        // during the pre-final stage.
        CoordComponentType components = target.ComputeComponentTypes(derived);
        ResultCoordinate coordinate = derived.BuildCoordinate();
        // A shot that adds no component to its target is still recorded, as a derivation that is not resultant.
        bool adds = components != CoordComponentType.None;
        this.AddEvent(new PointDerivedFromSingleStation(target.PointNumber, coordinate, adds ? components : coordinate.CoordComponentTypesCombined, station.PointNumber, new ReducedTSObservation((RDGenericObs)obs, azimuth, distance, heightDifference), adds && this.IsPreFinalStage));
        return adds;
    }

    /// <summary>
    /// Only KnownTarget and Unknown setups are checked, and any other setup type counts as valid. A
    /// checked setup is invalid if its rounds come from more than one rounds group, or if more than
    /// one orientation has both a backsight and a foresight.
    /// </summary>
    private bool HasInvalidSetup(RDTotalStation station)
    {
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
    /// Walks every round of every rounds group and looks only at the observations that pass
    /// IsValidObservation. The first valid point ID is kept, and a later one that differs makes the
    /// method return false at once. Otherwise it returns true when rounds with valid observations
    /// belong to groups with different serial numbers; a serial of 0 counts as not yet set.
    /// </summary>
    private static bool HasMixedPointRounds(RDTotalStation station)
    {
        uint referenceSerial = 0U;
        string pointId = string.Empty;
        foreach (RDTSRounds rounds in station.Rounds)
        {
            using (List<RDTSRound>.Enumerator enumerator2 = rounds.Rounds.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    RDTSRound round = enumerator2.Current;
                    bool hasValidObservation = false;
                    // The filter delegate is created on first use and kept in the static field for
                    // later rounds and calls.
                    if (observationFilter == null)
                    {
                        observationFilter = new Func<RDTSObservation, bool>(IsValidObservation);
                    }
                    using (IEnumerator<RDTSObservation> enumerator3 = round.Observations.Where(observationFilter).GetEnumerator())
                    {
                        while (enumerator3.MoveNext())
                        {
                            RDTSObservation observation = enumerator3.Current;
                            if (pointId == string.Empty)
                            {
                                pointId = observation.PointID;
                            }
                            else if (pointId != observation.PointID)
                            {
                                return false;
                            }
                            hasValidObservation = true;
                        }
                    }
                    if (hasValidObservation)
                    {
                        if (referenceSerial == 0U)
                        {
                            referenceSerial = rounds.SerialNumber;
                        }
                        else if (rounds.SerialNumber != referenceSerial)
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
    /// Only usable observations with a horizontal reading and no mean turned angle count. An
    /// orientation counts when it has at least one such backsight and one such foresight, and more
    /// than one counting orientation makes the result true. The first backsight point ID is shared
    /// across all orientations, and a backsight to another point ends the check with false.
    /// </summary>
    private static bool HasInvalidOrientations(RDTotalStation station)
    {
        uint orientationCount = 0U;
        string backsightPointId = string.Empty;
        foreach (RDTSOrientation orientation in station.Orientations)
        {
            bool hasBacksight = false;
            bool hasForesight = false;
            using (List<RDTSObservation>.Enumerator enumerator2 = orientation.Observations.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    RDTSObservation observation = enumerator2.Current;
                    if (observation.Status == RawDataStatus.Usable && !double.IsNaN(observation.HzCircleReading) && observation.MTA == null)
                    {
                        // A backsight never sets hasForesight; the continue moves on to the next
                        // observation.
                        if (observation.IsBackSight)
                        {
                            if (backsightPointId == string.Empty)
                            {
                                backsightPointId = observation.PointID;
                            }
                            else if (backsightPointId != observation.PointID)
                            {
                                return false;
                            }
                            hasBacksight = true;
                            if (hasBacksight)
                            {
                                continue;
                            }
                        }
                        hasForesight = true;
                    }
                }
            }
            if (hasBacksight)
            {
                if (hasForesight)
                {
                    orientationCount++;
                }
            }
        }
        return orientationCount > 1U;
    }

    internal double ComputeMeanCollimationError(RDTotalStation station)
    {
        List<RDTSObservation> newFaceReadings = null;
        double result = 0.0;
        Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>> readingsByPoint = new Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>>();
        foreach (RDGenericObs sortedObservation in station.ObservationsSorted)
        {
            RDTSObservation observation = sortedObservation as RDTSObservation;
            // The loop body runs at most once per observation, because every branch ends in break,
            // so it acts as a guarded insert. Only usable backsights with a horizontal reading are
            // grouped, first by point ID and then by face, in sorted observation order.
            while (observation != null && observation.IsBackSight && observation.Status == RawDataStatus.Usable && !double.IsNaN(observation.HzCircleReading))
            {
                Dictionary<RDTSObservationType, List<RDTSObservation>> readingsByFace;
                if (readingsByPoint.TryGetValue(observation.PointID, out readingsByFace))
                {
                    List<RDTSObservation> faceReadings;
                    if (readingsByFace.TryGetValue(observation.ObservationType, out faceReadings))
                    {
                        faceReadings.Add(observation);
                        break;
                    }
                    faceReadings = new List<RDTSObservation>();
                    faceReadings.Add(observation);
                    readingsByFace.Add(observation.ObservationType, faceReadings);
                    break;
                }
                else
                {
                    readingsByFace = new Dictionary<RDTSObservationType, List<RDTSObservation>>();
                    newFaceReadings = new List<RDTSObservation>();
                    newFaceReadings.Add(observation);
                    readingsByFace.Add(observation.ObservationType, newFaceReadings);
                    readingsByPoint.Add(observation.PointID, readingsByFace);
                    break;
                }
            }
        }
        int pairCount = 0;
        using (Dictionary<string, Dictionary<RDTSObservationType, List<RDTSObservation>>>.ValueCollection.Enumerator enumerator2 = readingsByPoint.Values.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                Dictionary<RDTSObservationType, List<RDTSObservation>> readingsByFace = enumerator2.Current;
                List<RDTSObservation> normalReadings;
                List<RDTSObservation> reverseReadings;
                if (readingsByFace.TryGetValue(RDTSObservationType.Normal, out normalReadings) && readingsByFace.TryGetValue(RDTSObservationType.Reverse, out reverseReadings))
                {
                    double zenithAngle = double.NaN;
                    // Normal and reverse readings are paired by index up to the length of the
                    // shorter list. Extra readings on either face are left out.
                    int pairLimit = (normalReadings.Count > reverseReadings.Count) ? reverseReadings.Count : normalReadings.Count;
                    for (int i = 0; i < pairLimit; i++)
                    {
                        RDTSObservation normalReading = normalReadings[i];
                        RDTSObservation reverseReading = reverseReadings[i];
                        // Example: normal 0.5000 and reverse 3.6420 give 3.6420 - pi - 0.5000 ≈
                        // 0.00041, and Angle.HalfCircle is applied before this is halved to about
                        // 0.00020 rad.
                        double pairError = Angle.HalfCircle(reverseReading.HzCircleReading - 3.141592653589793 - normalReading.HzCircleReading) / 2.0;
                        // The zenith angle comes from the first normal reading with a vertical
                        // reading for this point, and it then stays fixed for that point's later
                        // pairs. Each pair error is scaled by its sine.
                        if (double.IsNaN(zenithAngle) && !double.IsNaN(normalReading.VtCircleReading))
                        {
                            zenithAngle = normalReading.VtCircleReading;
                        }
                        if (!double.IsNaN(zenithAngle))
                        {
                            pairError *= Math.Sin(zenithAngle);
                        }
                        // Pairs whose scaled error exceeds 5 degrees (0.0873 rad) in size are left
                        // out of the mean.
                        if (Math.Abs(pairError) <= 0.087266462599716474)
                        {
                            result += pairError;
                            pairCount++;
                        }
                    }
                }
            }
        }
        // With no accepted pair, the result is 0 rather than NaN.
        if (pairCount > 0)
        {
            result /= (double)pairCount;
        }
        else
        {
            result = 0.0;
        }
        return result;
    }

    /// <summary>
    /// Computes the grid horizontal distance and the elevation difference from monument to ts for
    /// one observation. The observation's station must be both an RDImageStation and an
    /// InstrumentHeightStation, or the casts throw.
    /// </summary>
    public void ComputeGridAndElevation(ICoordinate monument, ICoordinate ts, ITSObservation obs, out double distanceK, out double elevationK)
    {
        double targetHeight;
        if (obs is TargetHeightObservation)
        {
            targetHeight = ((TargetHeightObservation)obs).TargetHeight;
        }
        else
        {
            targetHeight = obs.TargetHeight;
        }
        double zenithAngle = obs.VtCircleReading;
        Prism prism = null;
        // A zenith angle above pi, as read on the reverse face, is folded back: 4.5 rad becomes 2π
        // - 4.5 ≈ 1.783.
        if (zenithAngle > 3.141592653589793)
        {
            zenithAngle = 6.2831853071795862 - zenithAngle;
        }
        // Without a target height, the prism's default height is used only if the prism has one.
        // Otherwise the height stays NaN and goes on to the elevation reduction as NaN.
        if (double.IsNaN(targetHeight))
        {
            prism = Library.Manager.GetPrism(obs.PrismType);
            if (prism.IsDefaultHeight)
            {
                targetHeight = prism.DefaultHeight;
            }
        }
        double sd = obs.SlopeDistance;
        // The slope distance gets the EDM offset correction first and the atmospheric ppm
        // correction second. Both reductions below use the corrected value.
        double offsetCorrectedDistance = Brimeto.Vce.Data.RawData.Reductions.ApplyEDMOffsetCorrection(obs, sd);
        sd = offsetCorrectedDistance;
        sd = Brimeto.Vce.Data.RawData.Reductions.ApplyAtmosphericPPMCorrection(obs, sd);
        Reductions.CalculateGridHorizontalDistance(Transformer.ITransformer, monument, ts, zenithAngle, Transformer.ApplySeaLevelReduction, CompSettings.MeanProjectElevation, ((RDImageStation)obs.TSStation).RefractionCoefficient, ((RDImageStation)obs.TSStation).ApplyCurvature, sd, out distanceK);
        // The elevation difference takes the grid distance just computed as an input, so
        // CalculateGridHorizontalDistance must run first.
        Reductions.CalculateElevationDifference(Transformer.ITransformer, monument, ts, zenithAngle, sd, distanceK, ((InstrumentHeightStation)obs.TSStation).InstrumentHeight, targetHeight, Transformer.ApplySeaLevelReduction, CompSettings.MeanProjectElevation, CompSettings.DefaultEarthRadius, ((RDImageStation)obs.TSStation).RefractionCoefficient, ((RDImageStation)obs.TSStation).ApplyCurvature, out elevationK);
    }
}
