// Stand-in for the office program's least-squares adjustment (Brimeto.Geodetic.Math.Adjustment). Not the real one:
// only the members that the project's code uses, written from its callers.
// Model: observed − computed = A·dx + v, with A[i, j] = ∂Computed(i)/∂unknown(j) and weights P = C⁻¹ per set of
// correlated observations; iterated (Gauss–Newton) until the corrections vanish.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LA = MathNet.Numerics.LinearAlgebra;

namespace Brimeto.Geodetic.Math.Adjustment
{
    /// <summary>The adjustment cannot be solved (singular normal equations, no convergence, NaN values, singular weights).</summary>
    public class LeastSquaresException : Exception
    {
        public LeastSquaresException(string message)
            : base(message)
        {
        }
    }

    /// <summary>An adjustment object was asked for something it does not have, such as an unknown index out of range.</summary>
    public class InvalidAdjustmentOperationException : InvalidOperationException
    {
        public InvalidAdjustmentOperationException()
        {
        }
    }

    /// <summary>
    /// Identifies an unknown: unknowns with equal keys (same identifiers and same type) are one
    /// unknown of the adjustment. Keys sort by their identifiers, then by <see cref="SortByType"/>.
    /// </summary>
    public class UnknownKey : IComparable<UnknownKey>, IEquatable<UnknownKey>
    {
        private readonly List<uint> ids;
        private readonly Type type;

        public UnknownKey(List<uint> ids, Type type)
        {
            this.ids = new List<uint>(ids);
            this.type = type;
        }

        public int CompareTo(UnknownKey other)
        {
            int count = System.Math.Min(ids.Count, other.ids.Count);
            for (int i = 0; i < count; i++)
            {
                int result = ids[i].CompareTo(other.ids[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            if (ids.Count != other.ids.Count)
            {
                return ids.Count.CompareTo(other.ids.Count);
            }
            return type == other.type ? 0 : SortByType(type, other.type);
        }

        public bool Equals(UnknownKey other)
        {
            if (other == null || type != other.type || ids.Count != other.ids.Count)
            {
                return false;
            }
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] != other.ids[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UnknownKey);
        }

        public override int GetHashCode()
        {
            int hash = type == null ? 0 : type.GetHashCode();
            foreach (uint id in ids)
            {
                hash = hash * 31 + id.GetHashCode();
            }
            return hash;
        }

        protected virtual int SortByType(Type t1, Type t2)
        {
            return string.CompareOrdinal(t1 == null ? null : t1.FullName, t2 == null ? null : t2.FullName);
        }
    }

    public class Unknown
    {
        public Unknown(UnknownKey key, string name, double initialValue, bool isFixed)
        {
            Key = key;
            Name = name;
            Value = initialValue;
            IsFixed = isFixed;
        }

        public double Value { get; internal set; }

        internal UnknownKey Key { get; }

        internal string Name { get; }

        /// <summary>A fixed unknown keeps its value in the adjustment.</summary>
        internal bool IsFixed { get; }
    }

    public abstract class Observation
    {
        private readonly List<Unknown> unknowns = new List<Unknown>();

        protected Observation(uint id, string name)
        {
            Id = id;
            Name = name;
        }

        public uint Id { get; }

        /// <summary>The unknowns of this observation, in the order they were added.</summary>
        public IList<Unknown> Unknowns => unknowns.AsReadOnly();

        /// <summary>The value computed from the current unknowns.</summary>
        public abstract double Computed { get; }

        public abstract double ObservedMinusComputed { get; }

        /// <summary>∂Computed/∂unknown for the unknown at the given index of <see cref="Unknowns"/>.</summary>
        public abstract double PartialDerivativeForUnknown(int unknownIndex);

        internal string Name { get; }

        protected void AddUnknown(Unknown unknown)
        {
            unknowns.Add(unknown);
        }
    }

    /// <summary>A set of observations with one variance-covariance matrix, in one variance group.</summary>
    public class CorrelatedObservations
    {
        private readonly SymmetricMatrix varianceCovariance;

        public CorrelatedObservations(IList<Observation> observations, SymmetricMatrix varianceCovariance, string varianceGroupName)
        {
            Observations = new ReadOnlyCollection<Observation>(new List<Observation>(observations));
            this.varianceCovariance = varianceCovariance;
            VarianceGroupName = varianceGroupName;
        }

        public IList<Observation> Observations { get; }

        internal string VarianceGroupName { get; }

        internal SymmetricMatrix VarianceCovariance => varianceCovariance;

        /// <summary>A copy of the variance-covariance matrix given to this set (before any adjustment).</summary>
        public SymmetricMatrix InputVarianceCovariance(VarianceGroup group)
        {
            SymmetricMatrix copy = new SymmetricMatrix(varianceCovariance.Size);
            for (int row = 0; row < varianceCovariance.Size; row++)
            {
                for (int column = 0; column <= row; column++)
                {
                    copy[row, column] = varianceCovariance[row, column];
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// The observations that share one a-posteriori reference factor. After an adjustment,
    /// <see cref="GroupRedundancyNumber"/> is the sum of the redundancy numbers of its observations and
    /// <see cref="ReferenceFactor"/> is sqrt(vᵀPv / redundancy), NaN without redundancy.
    /// </summary>
    public class VarianceGroup
    {
        internal VarianceGroup(string name)
        {
            Name = name;
            ReferenceFactor = double.NaN;
        }

        public double ReferenceFactor { get; internal set; }

        public double GroupRedundancyNumber { get; internal set; }

        internal string Name { get; }
    }

    /// <summary>An adjusted unknown with its cofactor matrix (inverse of the normal matrix; zero for a fixed unknown).</summary>
    public class CorrelatedUnknowns
    {
        internal CorrelatedUnknowns(Unknown unknown, double cofactor)
        {
            Unknowns = new ReadOnlyCollection<Unknown>(new List<Unknown> { unknown });
            SymmetricMatrix matrix = new SymmetricMatrix(1);
            matrix[0, 0] = cofactor;
            AdjustedVarianceCovariance = matrix;
        }

        public IList<Unknown> Unknowns { get; }

        public SymmetricMatrix AdjustedVarianceCovariance { get; }
    }

    public class LeastSquaresAdjustment
    {
        private const int MaximumIterations = 100;
        private const double ConvergenceTolerance = 1e-10;

        private readonly Dictionary<string, VarianceGroup> varianceGroups = new Dictionary<string, VarianceGroup>();
        private readonly List<CorrelatedObservations> observationSets = new List<CorrelatedObservations>();
        private readonly List<CorrelatedUnknowns> adjustedUnknowns = new List<CorrelatedUnknowns>();

        /// <param name="varianceGroupNames">The variance groups the observation sets will name.</param>
        public LeastSquaresAdjustment(params string[] varianceGroupNames)
        {
            foreach (string name in varianceGroupNames)
            {
                if (!varianceGroups.ContainsKey(name))
                {
                    varianceGroups.Add(name, new VarianceGroup(name));
                }
            }
        }

        public IReadOnlyDictionary<string, VarianceGroup> VarianceGroups => varianceGroups;

        public IList<CorrelatedObservations> CorrelatedObservations => observationSets.AsReadOnly();

        /// <summary>One entry per distinct unknown after <see cref="Adjust"/>.</summary>
        public IList<CorrelatedUnknowns> CorrelatedUnknowns => adjustedUnknowns.AsReadOnly();

        public void AddCorrelatedObservations(CorrelatedObservations observations)
        {
            if (!varianceGroups.ContainsKey(observations.VarianceGroupName))
            {
                varianceGroups.Add(observations.VarianceGroupName, new VarianceGroup(observations.VarianceGroupName));
            }
            observationSets.Add(observations);
        }

        /// <exception cref="LeastSquaresException">The adjustment cannot be solved.</exception>
        public void Adjust()
        {
            adjustedUnknowns.Clear();

            SortedDictionary<UnknownKey, List<Unknown>> instancesByKey = new SortedDictionary<UnknownKey, List<Unknown>>();
            foreach (CorrelatedObservations set in observationSets)
            {
                foreach (Observation observation in set.Observations)
                {
                    foreach (Unknown unknown in observation.Unknowns)
                    {
                        List<Unknown> instances;
                        if (!instancesByKey.TryGetValue(unknown.Key, out instances))
                        {
                            instances = new List<Unknown>();
                            instancesByKey.Add(unknown.Key, instances);
                        }
                        if (!instances.Contains(unknown))
                        {
                            instances.Add(unknown);
                        }
                    }
                }
            }

            List<List<Unknown>> parameters = new List<List<Unknown>>();
            Dictionary<UnknownKey, int> columnOf = new Dictionary<UnknownKey, int>();
            foreach (KeyValuePair<UnknownKey, List<Unknown>> pair in instancesByKey)
            {
                double initialValue = pair.Value[0].Value;
                bool isFixed = false;
                foreach (Unknown instance in pair.Value)
                {
                    instance.Value = initialValue;
                    isFixed |= instance.IsFixed;
                }
                if (!isFixed)
                {
                    columnOf.Add(pair.Key, parameters.Count);
                    parameters.Add(pair.Value);
                }
            }

            List<LA.Matrix<double>> setWeights = new List<LA.Matrix<double>>();
            int rowCount = 0;
            foreach (CorrelatedObservations set in observationSets)
            {
                LA.Matrix<double> weight;
                if (set.VarianceCovariance.Size != set.Observations.Count
                    || !SymmetricInverse.TryInvert(set.VarianceCovariance.ToMatrix(), out weight))
                {
                    throw new LeastSquaresException("The variance-covariance matrix of an observation set cannot be inverted.");
                }
                setWeights.Add(weight);
                rowCount += set.Observations.Count;
            }

            int columnCount = parameters.Count;
            foreach (VarianceGroup group in varianceGroups.Values)
            {
                group.GroupRedundancyNumber = 0.0;
                group.ReferenceFactor = double.NaN;
            }
            if (rowCount == 0)
            {
                foreach (KeyValuePair<UnknownKey, List<Unknown>> pair in instancesByKey)
                {
                    adjustedUnknowns.Add(new CorrelatedUnknowns(pair.Value[0], 0.0));
                }
                return;
            }

            LA.Matrix<double> weights = LA.Matrix<double>.Build.Sparse(rowCount, rowCount);
            int offset = 0;
            for (int s = 0; s < observationSets.Count; s++)
            {
                weights.SetSubMatrix(offset, offset, setWeights[s]);
                offset += observationSets[s].Observations.Count;
            }

            LA.Matrix<double> design = null;
            LA.Vector<double> misclosure = null;
            LA.Matrix<double> cofactor = null;
            if (columnCount > 0)
            {
                bool converged = false;
                for (int iteration = 0; iteration < MaximumIterations && !converged; iteration++)
                {
                    Linearize(columnOf, rowCount, columnCount, out design, out misclosure);
                    LA.Matrix<double> normal = design.TransposeThisAndMultiply(weights * design);
                    if (!SymmetricInverse.TryInvert(normal, out cofactor))
                    {
                        throw new LeastSquaresException("The normal equations are singular.");
                    }
                    LA.Vector<double> correction = cofactor * design.TransposeThisAndMultiply(weights * misclosure);
                    converged = true;
                    for (int j = 0; j < columnCount; j++)
                    {
                        double value = parameters[j][0].Value + correction[j];
                        if (double.IsNaN(value) || double.IsInfinity(value))
                        {
                            throw new LeastSquaresException("The adjustment diverged.");
                        }
                        foreach (Unknown instance in parameters[j])
                        {
                            instance.Value = value;
                        }
                        if (System.Math.Abs(correction[j]) > ConvergenceTolerance * System.Math.Max(1.0, System.Math.Abs(value)))
                        {
                            converged = false;
                        }
                    }
                }
                if (!converged)
                {
                    throw new LeastSquaresException("The adjustment did not converge.");
                }
            }
            Linearize(columnOf, rowCount, columnCount, out design, out misclosure);
            if (columnCount > 0)
            {
                LA.Matrix<double> normal = design.TransposeThisAndMultiply(weights * design);
                if (!SymmetricInverse.TryInvert(normal, out cofactor))
                {
                    throw new LeastSquaresException("The normal equations are singular.");
                }
            }

            Dictionary<string, double> weightedSquares = new Dictionary<string, double>();
            offset = 0;
            for (int s = 0; s < observationSets.Count; s++)
            {
                CorrelatedObservations set = observationSets[s];
                int count = set.Observations.Count;
                LA.Vector<double> residuals = misclosure.SubVector(offset, count);
                double redundancy = count;
                if (columnCount > 0)
                {
                    LA.Matrix<double> setDesign = design.SubMatrix(offset, count, 0, columnCount);
                    redundancy -= (setDesign * cofactor * setDesign.Transpose() * setWeights[s]).Trace();
                }
                double squares = residuals * (setWeights[s] * residuals);
                VarianceGroup group = varianceGroups[set.VarianceGroupName];
                group.GroupRedundancyNumber += redundancy;
                double sum;
                weightedSquares.TryGetValue(set.VarianceGroupName, out sum);
                weightedSquares[set.VarianceGroupName] = sum + squares;
                offset += count;
            }
            foreach (KeyValuePair<string, double> pair in weightedSquares)
            {
                VarianceGroup group = varianceGroups[pair.Key];
                if (group.GroupRedundancyNumber > 1e-12)
                {
                    group.ReferenceFactor = System.Math.Sqrt(pair.Value / group.GroupRedundancyNumber);
                }
            }

            foreach (KeyValuePair<UnknownKey, List<Unknown>> pair in instancesByKey)
            {
                int column;
                double unknownCofactor = columnOf.TryGetValue(pair.Key, out column) ? cofactor[column, column] : 0.0;
                adjustedUnknowns.Add(new CorrelatedUnknowns(pair.Value[0], unknownCofactor));
            }
        }

        private void Linearize(Dictionary<UnknownKey, int> columnOf, int rowCount, int columnCount,
            out LA.Matrix<double> design, out LA.Vector<double> misclosure)
        {
            design = columnCount > 0 ? LA.Matrix<double>.Build.Dense(rowCount, columnCount) : null;
            misclosure = LA.Vector<double>.Build.Dense(rowCount);
            int row = 0;
            foreach (CorrelatedObservations set in observationSets)
            {
                foreach (Observation observation in set.Observations)
                {
                    double value = observation.ObservedMinusComputed;
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        throw new LeastSquaresException("An observation cannot be computed.");
                    }
                    misclosure[row] = value;
                    IList<Unknown> unknowns = observation.Unknowns;
                    for (int index = 0; index < unknowns.Count; index++)
                    {
                        int column;
                        if (!columnOf.TryGetValue(unknowns[index].Key, out column))
                        {
                            continue;
                        }
                        double derivative = observation.PartialDerivativeForUnknown(index);
                        if (double.IsNaN(derivative) || double.IsInfinity(derivative))
                        {
                            throw new LeastSquaresException("A partial derivative cannot be computed.");
                        }
                        design[row, column] += derivative;
                    }
                    row++;
                }
            }
        }
    }
}
