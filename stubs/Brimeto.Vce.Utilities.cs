// Stand-in for the office program's utilities (Brimeto.Vce.Utilities). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Utilities
{
    public static class UtilitiesMarker
    {
    }
}
