// Stand-in for the office program's SCS data (Brimeto.Vce.Data.SCS). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Data.SCS
{
    public static class SCSDataMarker
    {
    }
}
