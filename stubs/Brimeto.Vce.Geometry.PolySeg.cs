// Stand-in for the office program's polylines of segments (Brimeto.Vce.Geometry.PolySeg). Not the real one.
namespace Brimeto.Vce.Geometry.PolySeg
{
    public class PolySeg
    {
    }
}
