// Stand-in for the office program's CAD entities (Brimeto.Vce.ForeignCad). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.ForeignCad
{
    public class Leader
    {
    }
}
