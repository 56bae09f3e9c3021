// Stand-in for the office program's alignment parameters (Brimeto.Vce.Alignment.Parameters). Not the real one:
// only the members that the project's code uses, written from its callers. Zones as in Brimeto.Vce.Alignment.
namespace Brimeto.Vce.Alignment.Parameters
{
    public class Station : IStation
    {
        /// <summary>A station in zone 1.</summary>
        public Station(double value)
            : this(value, 1)
        {
        }

        public Station(double value, int zone)
        {
            Value = value;
            Zone = zone;
        }

        public double Value { get; }

        public int Zone { get; }

        public int UserZone => Zone;

        public bool IsUndefined => double.IsNaN(Value) || Value == -9.99e+27;
    }
}
