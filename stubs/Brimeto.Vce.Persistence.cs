// Stand-in for the office program's persistence interfaces (Brimeto.Vce.Persistence). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Persistence
{
    public interface IPersistentComponentSource
    {
    }

    public interface IPersistentComponentSink
    {
    }

    public interface IStorableObject
    {
        void ReadBody(IPersistentComponentSource source);

        void WriteBody(IPersistentComponentSink sink);
    }
}
