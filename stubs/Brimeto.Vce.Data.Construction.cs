// Stand-in for the office program's construction data (Brimeto.Vce.Data.Construction). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Data.Construction
{
    public static class ConstructionDataMarker
    {
    }
}
