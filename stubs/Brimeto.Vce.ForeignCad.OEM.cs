// Stand-in for the office program's CAD import back ends (Brimeto.Vce.ForeignCad.OEM). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.ForeignCad.OEM
{
    public static class ForeignCadOEMMarker
    {
    }
}
