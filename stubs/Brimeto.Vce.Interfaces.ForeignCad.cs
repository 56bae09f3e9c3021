// Stand-in for the office program's CAD interfaces (Brimeto.Vce.Interfaces.ForeignCad). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Interfaces.ForeignCad
{
    public static class ForeignCadInterfacesMarker
    {
    }
}
