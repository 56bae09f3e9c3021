// Stand-in for the office program's observation reductions (Brimeto.Geodetic.Reductions). Not the real one:
// only the members that the project's code uses, written from its callers.
// Horizontal components are (northing, easting): slot [0] = northing, slot [1] = easting.
// Azimuths are clockwise from north; a "bearing" is the mathematical angle, counter-clockwise from east,
// so azimuth = π/2 − bearing.
// Curvature and refraction follow the usual total-station reduction: with X = S·cos z and Y = S·sin z,
// horizontal distance = Y − (1 − k/2)/R · X·Y and height difference = X + (1 − k)/(2R) · Y².
using System;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;

namespace Brimeto.Geodetic.Reductions
{
    public enum ReductionStyles
    {
        Geodetic1 = 0,
    }

    public enum CalculationStatus
    {
        OK = 0,
        Error = 1,
        CONVERSION_INVALID = Error,
    }

    /// <summary>A reduction to sea level was asked for while the mean project height is not set.</summary>
    public class MeanProjectHeightNeededException : Exception
    {
        public MeanProjectHeightNeededException()
        {
        }
    }

    public static class Factory
    {
        public static IReductions Create(ReductionStyles style)
        {
            return new GeodeticReductions();
        }
    }

    public interface IReductions
    {
        /// <summary>The azimuth (clockwise from north) of a mathematical bearing, in [0, 2π).</summary>
        double ConvertBearingToAzimuth(double bearing);

        /// <summary>The mathematical bearing (counter-clockwise from east) of an azimuth, in [0, 2π).</summary>
        double ConvertAzimuthToBearing(double azimuth);

        /// <summary>The mathematical bearing from one coordinate to another; NaN when either lacks a horizontal component.</summary>
        double MathBrgByCoord(ICoordinate from, ICoordinate to);

        /// <summary>
        /// The grid horizontal distance of a slope distance and zenith angle: reduced to the horizontal
        /// (with curvature and refraction when asked), to sea level at the mean project elevation when
        /// asked, and by the line scale factor of the transformer.
        /// </summary>
        CalculationStatus CalculateGridHorizontalDistance(ITransformer transformer, ICoordinate from, ICoordinate to, double zenithAngle,
            bool applySeaLevelReduction, double meanProjectElevation, double refractionCoefficient, bool applyCurvature,
            double slopeDistance, out double gridHorizontalDistance);

        /// <summary>
        /// The height difference from the ground mark under the instrument to the ground mark under the target:
        /// S·cos z + instrument height − target height (+ curvature and refraction). Without a slope distance
        /// the horizontal distance is taken from <paramref name="gridHorizontalDistance"/>, or else from the two
        /// coordinates, and brought back to the ground before use.
        /// </summary>
        CalculationStatus CalculateElevationDifference(ITransformer transformer, ICoordinate from, ICoordinate to, double zenithAngle,
            double slopeDistance, double gridHorizontalDistance, double instrumentHeight, double targetHeight,
            bool applySeaLevelReduction, double meanProjectElevation, double earthRadius, double refractionCoefficient,
            bool applyCurvature, out double elevationDifference);

        /// <summary>The grid distance of a ground horizontal distance (by the line scale factor).</summary>
        CalculationStatus GridHorizontalDistance_FromGroundHorizontalDistance(ITransformer transformer, ICoordinate from, ICoordinate to,
            double groundHorizontalDistance, double verticalDistance, out double gridHorizontalDistance);

        /// <summary>
        /// The height difference from the instrument's ground mark to the target's ground mark:
        /// S·cos z + instrument height − target height (+ curvature and refraction when asked).
        /// </summary>
        CalculationStatus CalculateElevationDifference_FromVerticalAngleAndSlopeDistance(double zenithAngle, double slopeDistance,
            double stationElevation, double instrumentHeight, double targetHeight, double earthRadius, bool applySeaLevelReduction,
            double refractionCoefficient, bool applyCurvature, out double elevationDifference);

        /// <summary>
        /// The standard deviation of S·sin z from the slope distance precision (constant and ppm parts),
        /// the zenith angle standard deviation and the two centering errors.
        /// </summary>
        double CalculateHorizontalDistanceStandardDeviation(double slopeDistance, ProportionalError slopeDistanceError,
            double zenithAngle, double zenithAngleSdev, double instrumentCentering, double targetCentering);
    }

    internal sealed class GeodeticReductions : IReductions
    {
        private const double MeanEarthRadius = 6371000.0;

        public double ConvertBearingToAzimuth(double bearing)
        {
            return Angle.WholeCircle(0.5 * System.Math.PI - bearing);
        }

        public double ConvertAzimuthToBearing(double azimuth)
        {
            return Angle.WholeCircle(0.5 * System.Math.PI - azimuth);
        }

        public double MathBrgByCoord(ICoordinate from, ICoordinate to)
        {
            double fromNorthing, fromEasting, toNorthing, toEasting;
            if (!TryGetHorizontal(from, out fromNorthing, out fromEasting) || !TryGetHorizontal(to, out toNorthing, out toEasting))
            {
                return double.NaN;
            }
            return System.Math.Atan2(toNorthing - fromNorthing, toEasting - fromEasting);
        }

        public CalculationStatus CalculateGridHorizontalDistance(ITransformer transformer, ICoordinate from, ICoordinate to, double zenithAngle,
            bool applySeaLevelReduction, double meanProjectElevation, double refractionCoefficient, bool applyCurvature,
            double slopeDistance, out double gridHorizontalDistance)
        {
            gridHorizontalDistance = double.NaN;
            double radius = RadiusBetween(transformer, from, to);
            double x = slopeDistance * System.Math.Cos(zenithAngle);
            double y = slopeDistance * System.Math.Sin(zenithAngle);
            double horizontal = y;
            if (applyCurvature)
            {
                horizontal = y - (1.0 - 0.5 * Refraction(refractionCoefficient)) / radius * x * y;
            }
            double factor;
            if (!GroundToGridFactor(transformer, from, to, applySeaLevelReduction, meanProjectElevation, radius, out factor))
            {
                return CalculationStatus.CONVERSION_INVALID;
            }
            double result = horizontal * factor;
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                return CalculationStatus.Error;
            }
            gridHorizontalDistance = result;
            return CalculationStatus.OK;
        }

        public CalculationStatus CalculateElevationDifference(ITransformer transformer, ICoordinate from, ICoordinate to, double zenithAngle,
            double slopeDistance, double gridHorizontalDistance, double instrumentHeight, double targetHeight,
            bool applySeaLevelReduction, double meanProjectElevation, double earthRadius, double refractionCoefficient,
            bool applyCurvature, out double elevationDifference)
        {
            elevationDifference = double.NaN;
            double x;
            double y;
            if (!double.IsNaN(slopeDistance))
            {
                x = slopeDistance * System.Math.Cos(zenithAngle);
                y = slopeDistance * System.Math.Sin(zenithAngle);
            }
            else
            {
                double grid = gridHorizontalDistance;
                if (double.IsNaN(grid))
                {
                    double fromNorthing, fromEasting, toNorthing, toEasting;
                    if (!TryGetHorizontal(from, out fromNorthing, out fromEasting) || !TryGetHorizontal(to, out toNorthing, out toEasting))
                    {
                        return CalculationStatus.Error;
                    }
                    grid = System.Math.Sqrt((toNorthing - fromNorthing) * (toNorthing - fromNorthing) + (toEasting - fromEasting) * (toEasting - fromEasting));
                }
                double factor;
                if (!GroundToGridFactor(transformer, from, to, applySeaLevelReduction, meanProjectElevation, RadiusBetween(transformer, from, to), out factor))
                {
                    return CalculationStatus.CONVERSION_INVALID;
                }
                y = grid / factor;
                x = y * System.Math.Cos(zenithAngle) / System.Math.Sin(zenithAngle);
            }
            double result = x + instrumentHeight - targetHeight;
            if (applyCurvature)
            {
                double radius = earthRadius > 0.0 ? earthRadius : RadiusBetween(transformer, from, to);
                result += (1.0 - Refraction(refractionCoefficient)) / (2.0 * radius) * y * y;
            }
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                return CalculationStatus.Error;
            }
            elevationDifference = result;
            return CalculationStatus.OK;
        }

        public CalculationStatus GridHorizontalDistance_FromGroundHorizontalDistance(ITransformer transformer, ICoordinate from, ICoordinate to,
            double groundHorizontalDistance, double verticalDistance, out double gridHorizontalDistance)
        {
            gridHorizontalDistance = double.NaN;
            double factor;
            if (!GroundToGridFactor(transformer, from, to, false, double.NaN, double.NaN, out factor))
            {
                return CalculationStatus.CONVERSION_INVALID;
            }
            double result = groundHorizontalDistance * factor;
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                return CalculationStatus.Error;
            }
            gridHorizontalDistance = result;
            return CalculationStatus.OK;
        }

        public CalculationStatus CalculateElevationDifference_FromVerticalAngleAndSlopeDistance(double zenithAngle, double slopeDistance,
            double stationElevation, double instrumentHeight, double targetHeight, double earthRadius, bool applySeaLevelReduction,
            double refractionCoefficient, bool applyCurvature, out double elevationDifference)
        {
            elevationDifference = double.NaN;
            double x = slopeDistance * System.Math.Cos(zenithAngle);
            double y = slopeDistance * System.Math.Sin(zenithAngle);
            double result = x + instrumentHeight - targetHeight;
            if (applyCurvature)
            {
                double radius = earthRadius > 0.0 ? earthRadius : MeanEarthRadius;
                result += (1.0 - Refraction(refractionCoefficient)) / (2.0 * radius) * y * y;
            }
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                return CalculationStatus.Error;
            }
            elevationDifference = result;
            return CalculationStatus.OK;
        }

        public double CalculateHorizontalDistanceStandardDeviation(double slopeDistance, ProportionalError slopeDistanceError,
            double zenithAngle, double zenithAngleSdev, double instrumentCentering, double targetCentering)
        {
            double offset = slopeDistanceError != null ? slopeDistanceError.Offset : 0.0;
            double proportional = slopeDistanceError != null ? slopeDistanceError.Scale * 1e-6 * slopeDistance : 0.0;
            double distanceVariance = offset * offset + proportional * proportional;
            double sinZenith = System.Math.Sin(zenithAngle);
            double cosZenith = System.Math.Cos(zenithAngle);
            double variance = sinZenith * sinZenith * distanceVariance
                + slopeDistance * slopeDistance * cosZenith * cosZenith * zenithAngleSdev * zenithAngleSdev
                + instrumentCentering * instrumentCentering
                + targetCentering * targetCentering;
            return System.Math.Sqrt(variance);
        }

        /// <summary>An unknown refraction coefficient counts as none.</summary>
        private static double Refraction(double refractionCoefficient)
        {
            return double.IsNaN(refractionCoefficient) ? 0.0 : refractionCoefficient;
        }

        private static double RadiusBetween(ITransformer transformer, ICoordinate from, ICoordinate to)
        {
            if (transformer != null)
            {
                double radius;
                transformer.RadiusInDirection(from, to, out radius);
                if (radius > 0.0)
                {
                    return radius;
                }
            }
            return MeanEarthRadius;
        }

        /// <summary>
        /// The factor from a horizontal ground distance to a grid distance: the sea-level factor
        /// R/(R + h) when asked for, times the line scale factor of the transformer.
        /// </summary>
        private static bool GroundToGridFactor(ITransformer transformer, ICoordinate from, ICoordinate to,
            bool applySeaLevelReduction, double meanProjectElevation, double radius, out double factor)
        {
            factor = 1.0;
            if (applySeaLevelReduction)
            {
                if (double.IsNaN(meanProjectElevation))
                {
                    throw new MeanProjectHeightNeededException();
                }
                factor *= radius / (radius + meanProjectElevation);
            }
            if (transformer != null)
            {
                double lineScaleFactor;
                if (!transformer.LineScaleFactor(from, to, out lineScaleFactor) || double.IsNaN(lineScaleFactor) || lineScaleFactor <= 0.0)
                {
                    return false;
                }
                factor *= lineScaleFactor;
            }
            return true;
        }

        private static bool TryGetHorizontal(ICoordinate coordinate, out double northing, out double easting)
        {
            northing = double.NaN;
            easting = double.NaN;
            if (coordinate == null || !coordinate.HasHorizontal)
            {
                return false;
            }
            Component horizontal = coordinate.GetComponent(CoordComponentType.Horizontal);
            if (horizontal == null)
            {
                return false;
            }
            northing = horizontal[0];
            easting = horizontal[1];
            return !double.IsNaN(northing) && !double.IsNaN(easting);
        }
    }
}
