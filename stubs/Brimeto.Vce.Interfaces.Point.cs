// Stand-in for the office program's point interface (Brimeto.Vce.Interfaces.Point). Not the real one:
// only the members that the project's code uses, written from its callers.
using Brimeto.Vce.Geometry;

namespace Brimeto.Vce.Interfaces.Point
{
    public interface IPoint
    {
        string PointID { get; }

        Point3D Position { get; }
    }
}
