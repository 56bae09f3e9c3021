// Stand-in for the office program's core interfaces (Brimeto.Vce.Interfaces.Core). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Collections;

namespace Brimeto.Vce.Interfaces.Core
{
    /// <summary>Finds the project's entities by serial number.</summary>
    public interface IConcordanceAccess
    {
        object this[uint serialNumber] { get; }

        object Lookup(uint serialNumber);

        IEnumerable GetIsObservedBy(uint stationSerial);
    }
}
