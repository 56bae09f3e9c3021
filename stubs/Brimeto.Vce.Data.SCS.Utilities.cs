// Stand-in for the office program's SCS data utilities (Brimeto.Vce.Data.SCS.Utilities). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Data.SCS.Utilities
{
    public static class SCSDataUtilitiesMarker
    {
    }
}
