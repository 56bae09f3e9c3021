// Stand-in for the field program's device layer (Brimeto.WinCE). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.WinCE
{
    public static class WinCEMarker
    {
    }
}
