// Stand-in for the office program's polyseg nodes (Brimeto.Vce.Geometry.PolySeg.Node). Not the real one:
// only the members that the project's code uses, written from its callers.
// The node kinds are nested types (Node.Point, Node.Arc), reached through a base class so that
// Node can also have a Point property.
using Brimeto.Vce.Geometry;

namespace Brimeto.Vce.Geometry.PolySeg.Node
{
    public abstract class NodeKinds
    {
        /// <summary>A vertex: the segment that ends here is a straight line.</summary>
        public class Point : Node
        {
            public Point(Point3D point)
                : base(point)
            {
            }

            internal override Node Copy()
            {
                return new Point(Point) { Index = Index };
            }
        }

        /// <summary>
        /// The end of a circular arc from the previous node about <see cref="RadiusPoint"/> (the centre).
        /// <see cref="Side"/> is Right for a counter-clockwise arc (centre on the left of the direction of
        /// travel, so that an arc under a half circle lies right of its chord) and Left for a clockwise one.
        /// </summary>
        public class Arc : Node
        {
            public Arc(Point3D point, Point3D radiusPoint, Side side)
                : base(point)
            {
                RadiusPoint = radiusPoint;
                Side = side;
            }

            public Point3D RadiusPoint { get; }

            public Side Side { get; }

            internal override Node Copy()
            {
                return new Arc(Point, RadiusPoint, Side) { Index = Index };
            }
        }
    }

    public abstract class Node : NodeKinds
    {
        protected Node(Point3D point)
        {
            Point = point;
            Index = -1;
        }

        public new Point3D Point { get; internal set; }

        /// <summary>The station of the node along its polyseg (set by the polyseg).</summary>
        public double Station { get; internal set; }

        /// <summary>A number the caller attaches to the node; offsets carry it over. -1 until set.</summary>
        public int Index { get; set; }

        internal abstract Node Copy();
    }
}
