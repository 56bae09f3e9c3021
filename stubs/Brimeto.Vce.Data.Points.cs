// Stand-in for the office program's points (Brimeto.Vce.Data.Points). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Data.Points
{
    public static class PointsMarker
    {
    }
}
