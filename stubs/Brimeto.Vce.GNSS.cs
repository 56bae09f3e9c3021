// Stand-in for the office program's GNSS definitions (Brimeto.Vce.GNSS). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.GNSS
{
    public static class GNSSMarker
    {
    }
}
