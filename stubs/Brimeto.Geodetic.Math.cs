// Stand-in for the office program's geodetic math (Brimeto.Geodetic.Math). Not the real one:
// only the members that the project's code uses, written from its callers.
// Horizontal pairs are (northing, easting): slot [0] = northing, slot [1] = easting.
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Geometry;
using LA = MathNet.Numerics.LinearAlgebra;

namespace Brimeto.Geodetic.Math
{
    public static class Angle
    {
        private const double TwoPi = 2.0 * System.Math.PI;

        /// <summary>The angle (radians) brought into [0, 2π); NaN stays NaN.</summary>
        public static double WholeCircle(double angle)
        {
            double result = angle % TwoPi;
            if (result < 0.0)
            {
                result += TwoPi;
            }
            if (result >= TwoPi)
            {
                result -= TwoPi;
            }
            return result;
        }

        /// <summary>The angle (radians) brought into (-π, π]; NaN stays NaN.</summary>
        public static double HalfCircle(double angle)
        {
            double result = WholeCircle(angle);
            if (result > System.Math.PI)
            {
                result -= TwoPi;
            }
            return result;
        }

        /// <summary>The circular mean of the angles (radians), in [0, 2π).</summary>
        /// <exception cref="InvalidOperationException">No angle is given.</exception>
        public static double AngleMeanValue(double[] angles)
        {
            return CircularMean(angles);
        }

        /// <summary>The circular mean of the angles (radians), in [0, 2π).</summary>
        /// <exception cref="InvalidOperationException">No angle is given.</exception>
        public static double AngleMeanValue(List<double> angles)
        {
            return CircularMean(angles);
        }

        /// <summary>The circular mean of the angles (radians), in [0, 2π).</summary>
        /// <exception cref="InvalidOperationException">No angle is given.</exception>
        public static double AngleMeanValue(IEnumerable<double> angles)
        {
            return CircularMean(angles);
        }

        /// <summary>The circular mean of the angles (radians, any numeric boxes), in [0, 2π).</summary>
        /// <exception cref="InvalidOperationException">No angle is given.</exception>
        public static double AngleMeanValue(IList angles)
        {
            return CircularMean(ToDoubles(angles));
        }

        /// <summary>
        /// The circular mean, the standard deviation of one angle about it and the standard error of
        /// the mean (both NaN for fewer than two angles).
        /// </summary>
        /// <exception cref="InvalidOperationException">No angle is given.</exception>
        public static void AngleMeanValue(List<double> angles, out double mean, out double standardDeviation, out double meanError)
        {
            mean = CircularMean(angles);
            standardDeviation = double.NaN;
            meanError = double.NaN;
            if (angles.Count < 2)
            {
                return;
            }
            double sum = 0.0;
            foreach (double angle in angles)
            {
                double residual = HalfCircle(angle - mean);
                sum += residual * residual;
            }
            standardDeviation = System.Math.Sqrt(sum / (angles.Count - 1));
            meanError = standardDeviation / System.Math.Sqrt(angles.Count);
        }

        /// <summary>
        /// The circular mean of the angles; <paramref name="maxDifferenceFound"/> is the largest
        /// difference between two of them.
        /// </summary>
        /// <exception cref="InvalidOperationException">No angle is given, or two angles differ by more than <paramref name="maxDifference"/>.</exception>
        public static void AngleMeanValue(IList angles, out double mean, double maxDifference, out double maxDifferenceFound)
        {
            List<double> values = ToDoubles(angles);
            mean = CircularMean(values);
            maxDifferenceFound = 0.0;
            for (int i = 0; i < values.Count; i++)
            {
                for (int j = i + 1; j < values.Count; j++)
                {
                    double difference = System.Math.Abs(HalfCircle(values[i] - values[j]));
                    if (difference > maxDifferenceFound)
                    {
                        maxDifferenceFound = difference;
                    }
                }
            }
            if (maxDifferenceFound > maxDifference)
            {
                throw new InvalidOperationException();
            }
        }

        private static List<double> ToDoubles(IList angles)
        {
            List<double> values = new List<double>(angles.Count);
            foreach (object angle in angles)
            {
                values.Add(Convert.ToDouble(angle));
            }
            return values;
        }

        private static double CircularMean(IEnumerable<double> angles)
        {
            double sumSin = 0.0;
            double sumCos = 0.0;
            int count = 0;
            foreach (double angle in angles)
            {
                sumSin += System.Math.Sin(angle);
                sumCos += System.Math.Cos(angle);
                count++;
            }
            if (count == 0)
            {
                throw new InvalidOperationException();
            }
            return WholeCircle(System.Math.Atan2(sumSin, sumCos));
        }
    }

    public static class DoubleComparer
    {
        /// <summary>Number of significant digits; the value is the digit count.</summary>
        public enum SignificantDigits
        {
            Ten = 10,
            E12 = 12,
        }

        public enum Precision
        {
            Fine = 0,
        }

        /// <summary>True when a and b agree to 12 significant digits, or are both NaN.</summary>
        public static bool Equals(double a, double b)
        {
            if (double.IsNaN(a) && double.IsNaN(b))
            {
                return true;
            }
            return Equals(a, b, SignificantDigits.E12);
        }

        /// <summary>True when a and b agree to the given number of decimal places.</summary>
        public static bool Equals(double a, double b, int digits)
        {
            if (a == b)
            {
                return true;
            }
            return System.Math.Abs(a - b) < 0.5 * System.Math.Pow(10.0, -digits);
        }

        /// <summary>True when a and b agree to the given number of significant digits
        /// (relative to the larger magnitude, and absolutely for magnitudes below 1).</summary>
        public static bool Equals(double a, double b, SignificantDigits digits)
        {
            if (a == b)
            {
                return true;
            }
            double scale = System.Math.Max(1.0, System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)));
            return System.Math.Abs(a - b) < 0.5 * System.Math.Pow(10.0, -(int)digits) * scale;
        }

        /// <summary>Precision.Fine compares to 12 significant digits.</summary>
        public static bool Equals(double a, double b, Precision precision)
        {
            return Equals(a, b, SignificantDigits.E12);
        }
    }

    public static class GeodeticMath
    {
        public static class DoubleEpsilon
        {
            public const string DoubleEpsilon_15_2ZeroStringFormat = "0.00";
        }
    }

    public class GPSTime
    {
        public GPSTime(int week, double seconds)
        {
            Week = week;
            Seconds = seconds;
        }

        public int Week { get; }

        public double Seconds { get; }
    }

    /// <summary>A distance precision: a constant part (metres) and a part proportional to the distance (ppm).</summary>
    public class ProportionalError
    {
        public ProportionalError(double offset, double scale)
        {
            Offset = offset;
            Scale = scale;
        }

        public double Offset { get; }

        /// <summary>Parts per million of the distance.</summary>
        public double Scale { get; }
    }

    public class SymmetricMatrix
    {
        private readonly int size;
        private readonly double[] values;

        public SymmetricMatrix(int size)
        {
            this.size = size;
            values = new double[size * (size + 1) / 2];
        }

        public double this[int row, int column]
        {
            get { return values[IndexOf(row, column)]; }
            set { values[IndexOf(row, column)] = value; }
        }

        public void SetAllElementsTo(double value)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = value;
            }
        }

        internal int Size => size;

        internal LA.Matrix<double> ToMatrix()
        {
            LA.Matrix<double> matrix = LA.Matrix<double>.Build.Dense(size, size);
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    matrix[row, column] = this[row, column];
                }
            }
            return matrix;
        }

        internal static SymmetricMatrix FromMatrix(LA.Matrix<double> matrix)
        {
            SymmetricMatrix result = new SymmetricMatrix(matrix.RowCount);
            for (int row = 0; row < matrix.RowCount; row++)
            {
                for (int column = 0; column <= row; column++)
                {
                    result[row, column] = 0.5 * (matrix[row, column] + matrix[column, row]);
                }
            }
            return result;
        }

        private int IndexOf(int row, int column)
        {
            if (row < 0 || column < 0 || row >= size || column >= size)
            {
                throw new IndexOutOfRangeException();
            }
            int high = System.Math.Max(row, column);
            int low = System.Math.Min(row, column);
            return high * (high + 1) / 2 + low;
        }
    }

    public class Vector
    {
        private readonly double[] values;

        public Vector(double[] values)
        {
            this.values = (double[])values.Clone();
        }

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        /// <summary>The Euclidean length.</summary>
        public double Distance
        {
            get
            {
                double sum = 0.0;
                foreach (double value in values)
                {
                    sum += value * value;
                }
                return System.Math.Sqrt(sum);
            }
        }

        public double[] ToArray => (double[])values.Clone();

        public static Vector operator +(Vector a, Vector b)
        {
            double[] result = new double[a.values.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = a.values[i] + b.values[i];
            }
            return new Vector(result);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            double[] result = new double[a.values.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = a.values[i] - b.values[i];
            }
            return new Vector(result);
        }

        /// <summary>The dot product.</summary>
        public static double operator *(Vector a, Vector b)
        {
            double sum = 0.0;
            for (int i = 0; i < a.values.Length; i++)
            {
                sum += a.values[i] * b.values[i];
            }
            return sum;
        }

        public static Vector operator *(double factor, Vector v)
        {
            double[] result = new double[v.values.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = factor * v.values[i];
            }
            return new Vector(result);
        }

        public static Vector operator *(Vector v, double factor)
        {
            return factor * v;
        }
    }

    /// <summary>
    /// Inverse-covariance weighted mean of vectors. With more than one observation the covariance of
    /// the mean is scaled by the a-posteriori variance factor; with one it is the input covariance.
    /// </summary>
    public class WeightedMean
    {
        private readonly int dimension;
        private readonly bool angular;
        private readonly List<double[]> observations = new List<double[]>();
        private readonly List<LA.Matrix<double>> weights = new List<LA.Matrix<double>>();
        private double[] reference;

        public WeightedMean(int dimension)
            : this(dimension, false)
        {
        }

        /// <param name="dimension">The number of components of each observation.</param>
        /// <param name="angular">The components are angles (radians): they are averaged across the 0/2π seam and the mean is in [0, 2π).</param>
        public WeightedMean(int dimension, bool angular)
        {
            this.dimension = dimension;
            this.angular = angular;
        }

        public int NumberOfObservations => observations.Count;

        /// <summary>Adds an observation; false when it has a NaN or its covariance cannot be inverted.</summary>
        public bool Add(double[] values, SymmetricMatrix covariance)
        {
            if (values == null || covariance == null || values.Length != dimension || covariance.Size != dimension)
            {
                return false;
            }
            foreach (double value in values)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    return false;
                }
            }
            LA.Matrix<double> weight;
            if (!SymmetricInverse.TryInvert(covariance.ToMatrix(), out weight))
            {
                return false;
            }
            double[] copy = (double[])values.Clone();
            if (angular)
            {
                if (reference == null)
                {
                    reference = (double[])values.Clone();
                }
                for (int i = 0; i < dimension; i++)
                {
                    copy[i] = reference[i] + Angle.HalfCircle(values[i] - reference[i]);
                }
            }
            observations.Add(copy);
            weights.Add(weight);
            return true;
        }

        /// <summary>The weighted mean and its covariance; false when there is no observation.</summary>
        public bool CalculateMean(out Vector mean, out SymmetricMatrix covariance, out bool forcedConvergence)
        {
            mean = null;
            covariance = null;
            forcedConvergence = false;
            int count = observations.Count;
            if (count == 0)
            {
                return false;
            }
            LA.Matrix<double> sumWeights = LA.Matrix<double>.Build.Dense(dimension, dimension);
            LA.Vector<double> sumWeighted = LA.Vector<double>.Build.Dense(dimension);
            for (int i = 0; i < count; i++)
            {
                sumWeights += weights[i];
                sumWeighted += weights[i] * LA.Vector<double>.Build.DenseOfArray(observations[i]);
            }
            LA.Matrix<double> cofactor;
            if (!SymmetricInverse.TryInvert(sumWeights, out cofactor))
            {
                return false;
            }
            LA.Vector<double> result = cofactor * sumWeighted;
            LA.Matrix<double> resultCovariance = cofactor;
            if (count > 1)
            {
                double sum = 0.0;
                for (int i = 0; i < count; i++)
                {
                    LA.Vector<double> residual = LA.Vector<double>.Build.DenseOfArray(observations[i]) - result;
                    sum += residual * (weights[i] * residual);
                }
                double varianceFactor = sum / (dimension * (count - 1));
                resultCovariance = cofactor * varianceFactor;
            }
            double[] meanValues = result.ToArray();
            if (angular)
            {
                for (int i = 0; i < dimension; i++)
                {
                    meanValues[i] = Angle.WholeCircle(meanValues[i]);
                }
            }
            mean = new Vector(meanValues);
            covariance = SymmetricMatrix.FromMatrix(resultCovariance);
            return true;
        }
    }

    internal static class SymmetricInverse
    {
        /// <summary>The inverse of a symmetric positive definite matrix; false when it is not (numerically) one.</summary>
        internal static bool TryInvert(LA.Matrix<double> matrix, out LA.Matrix<double> inverse)
        {
            inverse = null;
            double largest = 0.0;
            for (int row = 0; row < matrix.RowCount; row++)
            {
                for (int column = 0; column < matrix.ColumnCount; column++)
                {
                    if (double.IsNaN(matrix[row, column]) || double.IsInfinity(matrix[row, column]))
                    {
                        return false;
                    }
                }
                largest = System.Math.Max(largest, System.Math.Abs(matrix[row, row]));
            }
            if (largest == 0.0)
            {
                return false;
            }
            LA.Factorization.Cholesky<double> cholesky;
            try
            {
                cholesky = matrix.Cholesky();
            }
            catch (ArgumentException)
            {
                return false;
            }
            for (int i = 0; i < matrix.RowCount; i++)
            {
                double pivot = cholesky.Factor[i, i];
                if (!(pivot * pivot > 1e-12 * matrix[i, i]))
                {
                    return false;
                }
            }
            inverse = cholesky.Solve(LA.Matrix<double>.Build.DenseIdentity(matrix.RowCount));
            return true;
        }
    }

    /// <summary>
    /// Rotates 3x3 covariances between the earth-centred (X, Y, Z) frame and the local
    /// (north, east, up) frame at a latitude and longitude (radians).
    /// </summary>
    public class RotateToLocalSystem
    {
        private readonly LA.Matrix<double> rotation;

        public RotateToLocalSystem(double latitude, double longitude)
        {
            double sinLat = System.Math.Sin(latitude);
            double cosLat = System.Math.Cos(latitude);
            double sinLon = System.Math.Sin(longitude);
            double cosLon = System.Math.Cos(longitude);
            rotation = LA.Matrix<double>.Build.DenseOfArray(new double[,]
            {
                { -sinLat * cosLon, -sinLat * sinLon, cosLat },
                { -sinLon, cosLon, 0.0 },
                { cosLat * cosLon, cosLat * sinLon, sinLat },
            });
        }

        /// <summary>R·C·Rᵀ: an (X, Y, Z) covariance as a (north, east, up) covariance.</summary>
        public SymmetricMatrix RotateToLocal(SymmetricMatrix covariance)
        {
            return SymmetricMatrix.FromMatrix(rotation * covariance.ToMatrix() * rotation.Transpose());
        }

        /// <summary>Rᵀ·C·R: a (north, east, up) covariance as an (X, Y, Z) covariance.</summary>
        public SymmetricMatrix RotateFromLocal(SymmetricMatrix covariance)
        {
            return SymmetricMatrix.FromMatrix(rotation.Transpose() * covariance.ToMatrix() * rotation);
        }
    }

    /// <summary>
    /// Plane similarity (Helmert) fit of polar sightings from an instrument onto known points.
    /// A sighting (direction d, distance s) lands at X = Cx + m·s·cos(R + d), Y = Cy + m·s·sin(R + d),
    /// so R is the orientation (azimuth of the circle zero, measured from the X axis towards Y)
    /// and (Cx, Cy) the instrument point, in the frame of the known points.
    /// </summary>
    public class HelmertTransformation
    {
        private readonly List<uint> ids = new List<uint>();
        private readonly Dictionary<uint, double[]> pairs = new Dictionary<uint, double[]>();
        private readonly Dictionary<uint, double[]> results = new Dictionary<uint, double[]>();

        public HelmertTransformation()
        {
            Center_X = double.NaN;
            Center_Y = double.NaN;
            Rotation = double.NaN;
            RotationSdev = double.NaN;
            ScaleFactor = double.NaN;
            ScaleFactorSdev = double.NaN;
            StdError_InsrumentPoint = double.NaN;
        }

        public double Center_X { get; private set; }

        public double Center_Y { get; private set; }

        public double Rotation { get; private set; }

        public double RotationSdev { get; private set; }

        public double ScaleFactor { get; private set; }

        public double ScaleFactorSdev { get; private set; }

        /// <summary>Standard error of one coordinate of the instrument point.</summary>
        public double StdError_InsrumentPoint { get; private set; }

        public IEnumerable<uint> PointPairIDs => ids;

        /// <param name="id">The identifier of the pair.</param>
        /// <param name="x">The known X of the point (slot [0] of the horizontal component).</param>
        /// <param name="y">The known Y of the point (slot [1]).</param>
        /// <param name="direction">The observed direction (radians).</param>
        /// <param name="distance">The observed horizontal distance.</param>
        public void AddCommonPointPlanar(uint id, double x, double y, double direction, double distance)
        {
            if (!pairs.ContainsKey(id))
            {
                ids.Add(id);
            }
            pairs[id] = new double[] { x, y, distance * System.Math.Cos(direction), distance * System.Math.Sin(direction) };
        }

        /// <summary>
        /// Fits the pairs. With <paramref name="solveScale"/> the scale is estimated, otherwise it is
        /// held at <paramref name="scale"/> (1 when that is not a positive number). False when fewer
        /// than two pairs are given or the geometry does not fix the fit.
        /// </summary>
        public bool Compute(bool solveScale, double scale)
        {
            results.Clear();
            int count = ids.Count;
            if (count < 2)
            {
                return false;
            }
            double fixedScale = (double.IsNaN(scale) || scale <= 0.0) ? 1.0 : scale;

            double meanX = 0.0, meanY = 0.0, meanU = 0.0, meanV = 0.0;
            foreach (uint id in ids)
            {
                double[] p = pairs[id];
                meanX += p[0];
                meanY += p[1];
                meanU += p[2];
                meanV += p[3];
            }
            meanX /= count;
            meanY /= count;
            meanU /= count;
            meanV /= count;

            double sumUU = 0.0, sumDot = 0.0, sumCross = 0.0;
            foreach (uint id in ids)
            {
                double[] p = pairs[id];
                double dx = p[0] - meanX, dy = p[1] - meanY, du = p[2] - meanU, dv = p[3] - meanV;
                sumUU += du * du + dv * dv;
                sumDot += du * dx + dv * dy;
                sumCross += du * dy - dv * dx;
            }
            if (sumUU <= 0.0 || (sumDot == 0.0 && sumCross == 0.0))
            {
                return false;
            }

            double rotation = System.Math.Atan2(sumCross, sumDot);
            double m = solveScale ? System.Math.Sqrt(sumDot * sumDot + sumCross * sumCross) / sumUU : fixedScale;
            double a = m * System.Math.Cos(rotation);
            double b = m * System.Math.Sin(rotation);
            double centerX = meanX - (a * meanU - b * meanV);
            double centerY = meanY - (b * meanU + a * meanV);

            int unknowns = solveScale ? 4 : 3;
            LA.Matrix<double> design = LA.Matrix<double>.Build.Dense(2 * count, unknowns);
            double sumSquares = 0.0;
            int row = 0;
            foreach (uint id in ids)
            {
                double[] p = pairs[id];
                double computedX = centerX + a * p[2] - b * p[3];
                double computedY = centerY + b * p[2] + a * p[3];
                double residualX = p[0] - computedX;
                double residualY = p[1] - computedY;
                results[id] = new double[] { computedX, computedY, residualX, residualY };
                sumSquares += residualX * residualX + residualY * residualY;

                design[row, 0] = 1.0;
                design[row + 1, 1] = 1.0;
                if (solveScale)
                {
                    design[row, 2] = p[2];
                    design[row, 3] = -p[3];
                    design[row + 1, 2] = p[3];
                    design[row + 1, 3] = p[2];
                }
                else
                {
                    design[row, 2] = -(b * p[2] + a * p[3]);
                    design[row + 1, 2] = a * p[2] - b * p[3];
                }
                row += 2;
            }

            LA.Matrix<double> cofactor;
            if (!SymmetricInverse.TryInvert(design.TransposeThisAndMultiply(design), out cofactor))
            {
                results.Clear();
                return false;
            }
            int redundancy = 2 * count - unknowns;
            double variance = redundancy > 0 ? sumSquares / redundancy : double.NaN;

            Center_X = centerX;
            Center_Y = centerY;
            Rotation = Angle.WholeCircle(rotation);
            ScaleFactor = m;
            StdError_InsrumentPoint = System.Math.Sqrt(variance * 0.5 * (cofactor[0, 0] + cofactor[1, 1]));
            if (solveScale)
            {
                double m2 = m * m;
                double varA = variance * cofactor[2, 2];
                double varB = variance * cofactor[3, 3];
                double covAB = variance * cofactor[2, 3];
                RotationSdev = System.Math.Sqrt((b * b * varA + a * a * varB - 2.0 * a * b * covAB) / (m2 * m2));
                ScaleFactorSdev = System.Math.Sqrt((a * a * varA + b * b * varB + 2.0 * a * b * covAB) / m2);
            }
            else
            {
                RotationSdev = System.Math.Sqrt(variance * cofactor[2, 2]);
                ScaleFactorSdev = 0.0;
            }
            return true;
        }

        /// <summary>
        /// The fitted position of a pair's sighting and the residuals (known minus fitted); false
        /// when the pair is unknown or the fit has not been computed.
        /// </summary>
        public bool GetResult(uint id, out double x, out double y, out double xResidual, out double yResidual)
        {
            double[] result;
            if (!results.TryGetValue(id, out result))
            {
                x = y = xResidual = yResidual = double.NaN;
                return false;
            }
            x = result[0];
            y = result[1];
            xResidual = result[2];
            yResidual = result[3];
            return true;
        }
    }

    /// <summary>
    /// The weighted least-squares point closest to a set of rays. A ray whose direction has a NaN Z
    /// is horizontal-only and constrains X and Y alone.
    /// </summary>
    public class LeastSquaresIntersection
    {
        private readonly bool solveHeight;
        private readonly List<Vector3D> directions = new List<Vector3D>();
        private readonly List<Vector3D> origins = new List<Vector3D>();
        private readonly List<double> rayWeights = new List<double>();
        private LA.Matrix<double> cofactor;
        private Vector3D intersection = Vector3D.Invalid;
        private int unknowns;

        /// <param name="solveHeight">Solve Z too, when the rays fix it.</param>
        public LeastSquaresIntersection(bool solveHeight)
        {
            this.solveHeight = solveHeight;
        }

        public void AddObseration(Vector3D direction, Vector3D origin, double weight)
        {
            directions.Add(direction);
            origins.Add(origin);
            rayWeights.Add(weight);
        }

        /// <summary>The intersection point; all NaN when the rays do not fix it (Z NaN when only the plan position is fixed).</summary>
        public Vector3D ComputeIntersection()
        {
            cofactor = null;
            intersection = Vector3D.Invalid;
            unknowns = 2;
            if (solveHeight)
            {
                foreach (Vector3D direction in directions)
                {
                    if (!double.IsNaN(direction.Z))
                    {
                        unknowns = 3;
                    }
                }
            }
            LA.Matrix<double> normal = LA.Matrix<double>.Build.Dense(3, 3);
            LA.Vector<double> right = LA.Vector<double>.Build.Dense(3);
            for (int i = 0; i < directions.Count; i++)
            {
                bool useHeight;
                LA.Matrix<double> projection = RayProjection(i, out useHeight);
                if (projection == null)
                {
                    continue;
                }
                normal += rayWeights[i] * projection;
                right += rayWeights[i] * (projection * OriginOf(origins[i], useHeight));
            }
            LA.Matrix<double> inverse;
            if (!SymmetricInverse.TryInvert(normal.SubMatrix(0, unknowns, 0, unknowns), out inverse))
            {
                return intersection;
            }
            LA.Vector<double> solution = inverse * right.SubVector(0, unknowns);
            cofactor = inverse;
            intersection = new Vector3D(solution[0], solution[1], unknowns == 3 ? solution[2] : double.NaN);
            return intersection;
        }

        /// <summary>
        /// The covariance of the last intersection (a-posteriori variance factor times the cofactor
        /// matrix; NaN without redundancy) and the strength of figure: the root of the trace of the
        /// cofactor matrix scaled by the mean ray weight (about 1.4 for two perpendicular plan rays,
        /// larger for weaker geometry).
        /// </summary>
        public void Analyze(out SymmetricMatrix covariance, out double strengthOfFigure)
        {
            covariance = null;
            strengthOfFigure = double.NaN;
            if (cofactor == null)
            {
                return;
            }
            LA.Vector<double> point = LA.Vector<double>.Build.DenseOfArray(new double[] { intersection.X, intersection.Y, unknowns == 3 ? intersection.Z : 0.0 });
            double sum = 0.0;
            double weightSum = 0.0;
            int equations = 0;
            int used = 0;
            for (int i = 0; i < directions.Count; i++)
            {
                bool useHeight;
                LA.Matrix<double> projection = RayProjection(i, out useHeight);
                if (projection == null)
                {
                    continue;
                }
                LA.Vector<double> offset = point - OriginOf(origins[i], useHeight);
                sum += rayWeights[i] * (offset * (projection * offset));
                weightSum += rayWeights[i];
                equations += useHeight ? 2 : 1;
                used++;
            }
            int redundancy = equations - unknowns;
            double variance = redundancy > 0 ? sum / redundancy : double.NaN;
            covariance = SymmetricMatrix.FromMatrix(cofactor * variance);
            strengthOfFigure = System.Math.Sqrt(cofactor.Trace() * weightSum / used);
        }

        private LA.Matrix<double> RayProjection(int index, out bool useHeight)
        {
            Vector3D direction = directions[index];
            useHeight = unknowns == 3 && !double.IsNaN(direction.Z);
            double weight = rayWeights[index];
            if (double.IsNaN(weight) || double.IsInfinity(weight))
            {
                return null;
            }
            Vector3D unit = useHeight ? direction : new Vector3D(direction.X, direction.Y, 0.0);
            double length = unit.Magnitude;
            if (double.IsNaN(length) || length == 0.0)
            {
                return null;
            }
            double[] d = { unit.X / length, unit.Y / length, unit.Z / length };
            LA.Matrix<double> projection = LA.Matrix<double>.Build.Dense(3, 3);
            int size = useHeight ? 3 : 2;
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    projection[i, j] = (i == j ? 1.0 : 0.0) - d[i] * d[j];
                }
            }
            return projection;
        }

        private static LA.Vector<double> OriginOf(Vector3D origin, bool spatial)
        {
            return LA.Vector<double>.Build.DenseOfArray(new double[] { origin.X, origin.Y, spatial ? origin.Z : 0.0 });
        }
    }
}
