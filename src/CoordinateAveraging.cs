/*
 * Averages heights derived from several observations of one point and grades the quality of planar
 * and height results. Each ObservationEntry carries a raw observation, the observed point's
 * SurveyCoordinate, a standard error, a reference height and an observation quality.
 * ComputeMeanAndQuality turns the usable entries into a weighted mean height, a standard deviation
 * and a quality, then writes a residual back into each entry. The two GetWorst methods reduce the
 * same entries to one combined quality, and quality merging goes through
 * BacksightReducer.CombineQuality.
 */
using System;
using System.Collections.Generic;
using Brimeto.Vce.Data.RawData;

internal class CoordinateAveraging
{
    protected const float ZeroOffsetEast = 0f;
    protected const float ZeroOffsetNorth = 0f;

    /// <summary>
    /// Returns false when both values are NaN and true when exactly one is NaN; otherwise returns
    /// true only when the values differ by more than tolerance, so 1.00 and 1.05 with tolerance 0.1
    /// give false while 1.0 and 1.2 give true.
    /// </summary>
    protected static bool AreClose(double first, double second, double tolerance)
    {
        if (double.IsNaN(first) && double.IsNaN(second))
        {
            return false;
        }

        if (double.IsNaN(first))
        {
            return true;
        }

        if (double.IsNaN(second))
        {
            return true;
        }

        return System.Math.Abs(first - second) > tolerance;
    }

    /// <summary>
    /// Returns false, leaving mean and standard deviation NaN and quality Bad, when the weighted
    /// mean cannot be calculated. The entries are enumerated twice, so the sequence must yield the
    /// same items both times; because ObservationEntry is a class, residuals written in the second
    /// pass stay on the caller's objects.
    /// </summary>
    protected static bool ComputeMeanAndQuality(System.Collections.Generic.IEnumerable<CoordinateAveraging.ObservationEntry> entries, out double mean, out double standardDeviation, out Brimeto.Vce.Coordinates.CoordQuality quality)
    {
        double value = 0.0;
        Brimeto.Vce.Coordinates.CoordQuality coordQuality = Brimeto.Vce.Coordinates.CoordQuality.Unknown;
        Brimeto.Geodetic.Math.WeightedMean weightedMean = new Brimeto.Geodetic.Math.WeightedMean(1);
        standardDeviation = double.NaN;
        mean = double.NaN;
        quality = Brimeto.Vce.Coordinates.CoordQuality.Bad;
        using (System.Collections.Generic.IEnumerator<CoordinateAveraging.ObservationEntry> enumerator = entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                CoordinateAveraging.ObservationEntry current = enumerator.Current;
                // Only observations marked Yes or DoubtfulNonInstrumentError feed the mean; a NaN
                // reference height or standard error, or a coordinate without elevation, also
                // excludes an entry.
                bool usable = current.ObservationUse == Brimeto.Vce.Data.RawData.RDTSObservationUse.Yes || current.ObservationUse == Brimeto.Vce.Data.RawData.RDTSObservationUse.DoubtfulNonInstrumentError;
                if (!usable || double.IsNaN(current.ReferenceHeight) || double.IsNaN(current.StandardError) || !current.Info.HasElevation)
                {
                    continue;
                }

                // Each observation gives the height Elevation minus ReferenceHeight, e.g. 105.40 -
                // 1.50 = 103.90.
                double num = current.Info.Elevation - current.ReferenceHeight;
                Brimeto.Geodetic.Math.SymmetricMatrix symmetricMatrix = new Brimeto.Geodetic.Math.SymmetricMatrix(1);
                // The standard error is floored at 30 before being squared into the one-by-one
                // variance, so an error of 12 weights like 30 (variance 900) while 45 gives 2025;
                // no entry's variance is below 900.
                if (current.StandardError > 30.0)
                {
                    value = current.StandardError;
                }
                else
                {
                    value = 30.0;
                }

                symmetricMatrix[0, 0] = value * value;
                weightedMean.Add(new double[]
                {
                    num
                }, symmetricMatrix);
                // Quality keeps the greatest combined value among the entries used in the mean,
                // starting from Unknown.
                Brimeto.Vce.Coordinates.CoordQuality coordQuality2 = BacksightReducer.CombineQuality(current.Info.ElevationQuality, current.Quality);
                if (coordQuality2 > coordQuality)
                {
                    coordQuality = coordQuality2;
                }
            }
        }

        Brimeto.Geodetic.Math.Vector vector;
        Brimeto.Geodetic.Math.SymmetricMatrix covariance;
        bool flag;
        if (!weightedMean.CalculateMean(out vector, out covariance, out flag))
        {
            return false;
        }

        mean = vector[0];
        // With a single observation the standard deviation stays NaN.
        if (weightedMean.NumberOfObservations > 1)
        {
            standardDeviation = System.Math.Sqrt(covariance[0, 0]);
        }

        quality = coordQuality;

        // Residuals are set for every entry that has a height, including entries excluded from the
        // mean by their ObservationUse; other entries keep NaN.
        using (System.Collections.Generic.IEnumerator<CoordinateAveraging.ObservationEntry> enumerator2 = entries.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                CoordinateAveraging.ObservationEntry current2 = enumerator2.Current;
                if (!double.IsNaN(current2.ReferenceHeight) && !double.IsNaN(current2.StandardError) && current2.Info.HasElevation)
                {
                    double height = current2.Info.Elevation - current2.ReferenceHeight;
                    current2.Residual = height - mean;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Takes the greatest HorizontalQuality and the greatest observation Quality over all entries
    /// regardless of use, and combines them; if either never rises above Unknown, including for an
    /// empty sequence, the result is Bad.
    /// </summary>
    protected static Brimeto.Vce.Coordinates.CoordQuality GetWorstPlanarQuality(System.Collections.Generic.IEnumerable<CoordinateAveraging.ObservationEntry> entries)
    {
        Brimeto.Vce.Coordinates.CoordQuality coordQuality = Brimeto.Vce.Coordinates.CoordQuality.Unknown;
        Brimeto.Vce.Data.RawData.ObservationQuality observationQuality = Brimeto.Vce.Data.RawData.ObservationQuality.Unknown;
        using (System.Collections.Generic.IEnumerator<CoordinateAveraging.ObservationEntry> enumerator = entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                CoordinateAveraging.ObservationEntry current = enumerator.Current;
                Brimeto.Vce.Coordinates.CoordQuality horizontalQuality = current.Info.HorizontalQuality;
                if (horizontalQuality > coordQuality)
                {
                    coordQuality = horizontalQuality;
                }

                if (current.Quality > observationQuality)
                {
                    observationQuality = current.Quality;
                }
            }
        }

        if (coordQuality != Brimeto.Vce.Coordinates.CoordQuality.Unknown && observationQuality != Brimeto.Vce.Data.RawData.ObservationQuality.Unknown)
        {
            return BacksightReducer.CombineQuality(coordQuality, observationQuality);
        }

        return Brimeto.Vce.Coordinates.CoordQuality.Bad;
    }

    /// <summary>
    /// Same reduction as the planar case, except that coordinate quality comes only from entries
    /// whose coordinate has an elevation.
    /// </summary>
    protected static Brimeto.Vce.Coordinates.CoordQuality GetWorstHeightQuality(System.Collections.Generic.IEnumerable<CoordinateAveraging.ObservationEntry> entries)
    {
        Brimeto.Vce.Coordinates.CoordQuality coordQuality = Brimeto.Vce.Coordinates.CoordQuality.Unknown;
        Brimeto.Vce.Data.RawData.ObservationQuality observationQuality = Brimeto.Vce.Data.RawData.ObservationQuality.Unknown;
        using (System.Collections.Generic.IEnumerator<CoordinateAveraging.ObservationEntry> enumerator = entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                CoordinateAveraging.ObservationEntry current = enumerator.Current;
                if (current.Info.HasElevation && current.Info.ElevationQuality > coordQuality)
                {
                    coordQuality = current.Info.ElevationQuality;
                }

                if (current.Quality > observationQuality)
                {
                    observationQuality = current.Quality;
                }
            }
        }

        if (coordQuality != Brimeto.Vce.Coordinates.CoordQuality.Unknown && observationQuality != Brimeto.Vce.Data.RawData.ObservationQuality.Unknown)
        {
            return BacksightReducer.CombineQuality(coordQuality, observationQuality);
        }

        return Brimeto.Vce.Coordinates.CoordQuality.Bad;
    }

    /// <summary>
    /// Pairs one raw observation with the coordinate and values the averaging needs; every field
    /// except Residual is set once in the constructor.
    /// </summary>
    protected class ObservationEntry
    {
        public ObservationEntry(Brimeto.Vce.Data.RawData.RDGenericObs rawObservation, SurveyCoordinate info, double initialValue, double standardError, double referenceHeight, Brimeto.Vce.Data.RawData.ObservationQuality quality)
        {
            RawObservation = rawObservation;
            Info = info;
            InitialValue = initialValue;
            StandardError = standardError;
            ReferenceHeight = referenceHeight;
            Quality = quality;
            // ObservationUse is copied only from total station observations and mean turned
            // angles; for any other observation type it keeps the enum default, which then decides
            // whether ComputeMeanAndQuality uses the entry.
            if (RawObservation is Brimeto.Vce.Data.RawData.RDTSObservation)
            {
                ObservationUse = ((Brimeto.Vce.Data.RawData.RDTSObservation)this.RawObservation).ObservationUse;
                return;
            }

            if (RawObservation is Brimeto.Vce.Data.RawData.RDMeanTurnedAngle)
            {
                ObservationUse = ((Brimeto.Vce.Data.RawData.RDMeanTurnedAngle)RawObservation).ObservationUse;
            }
        }

        public readonly SurveyCoordinate Info;

        public readonly Brimeto.Vce.Data.RawData.RDGenericObs RawObservation;

        public readonly Brimeto.Vce.Data.RawData.RDTSObservationUse ObservationUse;

        public readonly double InitialValue = double.NaN;

        public readonly double StandardError = double.NaN;

        public readonly double ReferenceHeight = double.NaN;

        public readonly Brimeto.Vce.Data.RawData.ObservationQuality Quality = Brimeto.Vce.Data.RawData.ObservationQuality.Poor;

        /// <summary>
        /// NaN until ComputeMeanAndQuality stores the entry's height minus the mean.
        /// </summary>
        public double Residual = double.NaN;
    }
}
