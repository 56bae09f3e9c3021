// Stand-in for the office program's COGO data (Brimeto.Vce.Data.COGO). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Interfaces.Client;

namespace Brimeto.Vce.Data.COGO
{
    /// <summary>A point averaged from other points of the project.</summary>
    public class AveragePoint
    {
        private readonly List<uint> referencedPoints = new List<uint>();
        private readonly List<uint> disabledPoints = new List<uint>();

        public AveragePoint(Point outputPoint)
        {
            OutputPoint = outputPoint;
        }

        public Point OutputPoint { get; }

        public void AddReferencedPoint(uint pointSerial, bool enabled)
        {
            referencedPoints.Add(pointSerial);
            if (!enabled)
            {
                disabledPoints.Add(pointSerial);
            }
        }

        public IEnumerable<uint> GetEnabledReferencedPointsSerial()
        {
            List<uint> enabled = new List<uint>();
            foreach (uint serial in referencedPoints)
            {
                if (!disabledPoints.Contains(serial))
                {
                    enabled.Add(serial);
                }
            }
            return enabled;
        }
    }

    /// <summary>The average points of a project.</summary>
    public class AveragePointCollection : IEnumerable
    {
        private static readonly ConditionalWeakTable<IProject, AveragePointCollection> collections = new ConditionalWeakTable<IProject, AveragePointCollection>();

        private readonly List<AveragePoint> averagePoints = new List<AveragePoint>();

        public static AveragePointCollection ProvideAveragePointCollection(IProject project)
        {
            return collections.GetValue(project, p => new AveragePointCollection());
        }

        public void Add(AveragePoint averagePoint)
        {
            averagePoints.Add(averagePoint);
        }

        public IEnumerator GetEnumerator()
        {
            return averagePoints.GetEnumerator();
        }
    }
}
