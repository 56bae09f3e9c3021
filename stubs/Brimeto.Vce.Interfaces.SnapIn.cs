// Stand-in for the office program's snap-in interfaces (Brimeto.Vce.Interfaces.SnapIn). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Collections;

namespace Brimeto.Vce.Interfaces.SnapIn
{
    public interface IMemberManagement : IEnumerable
    {
    }

    public interface ICollectionOfEntities
    {
    }

    public interface ISnapIn
    {
    }
}
