// Stand-in for the office program's polyseg segments (Brimeto.Vce.Geometry.PolySeg.Segment). Not the real one:
// only the members that the project's code uses, written from its callers.
// Segments are made by their PolySeg from its nodes; lengths and stations are in plan.
using System;
using Brimeto.Vce.Geometry;

namespace Brimeto.Vce.Geometry.PolySeg.Segment
{
    public enum Type
    {
        NONE = 0,
        ACSS = 1,
        LINE = 2,
        Line = LINE,
        ARC = 3,
        Arc = ARC,
        CLOTHOID = 4,
        PAR = 5,
        VERTICAL_CC = 6,
        CUBIC_SPLINE = 7,
    }

    public abstract class Segment
    {
        protected Segment(Point3D beginPoint, Point3D endPoint)
        {
            BeginPoint = beginPoint;
            EndPoint = endPoint;
            Visible = true;
        }

        public abstract Type Type { get; }

        public Point3D BeginPoint { get; }

        public Point3D EndPoint { get; }

        public double BeginStation { get; internal set; }

        public double EndStation { get; internal set; }

        public bool Visible { get; set; }

        /// <summary>On for a line; for an arc see Node.Arc.</summary>
        public virtual Side Side => Side.On;

        /// <summary>The plan length.</summary>
        internal abstract double PlanLength { get; }

        /// <summary>The unit plan tangent at a distance from the begin point (0..PlanLength).</summary>
        internal abstract Vector3D TangentAt(double along);

        /// <summary>The point at a distance from the begin point; outside 0..PlanLength it runs on along the end tangents.</summary>
        internal Point3D PointAt(double along)
        {
            double length = PlanLength;
            if (along < 0.0)
            {
                return Shift(BeginPoint, TangentAt(0.0), along);
            }
            if (along > length)
            {
                return Shift(EndPoint, TangentAt(length), along - length);
            }
            Point3D p = PlanPointOn(along);
            double f = length > 0.0 ? along / length : 0.0;
            p.Z = BeginPoint.Z + f * (EndPoint.Z - BeginPoint.Z);
            return p;
        }

        /// <summary>
        /// The distance from the begin point of the foot of <paramref name="p"/> on the segment, kept within
        /// the segment unless the segment may be run on before its begin or after its end.
        /// </summary>
        internal abstract double Project(Point3D p, bool extendBefore, bool extendAfter);

        protected abstract Point3D PlanPointOn(double along);

        private static Point3D Shift(Point3D p, Vector3D tangent, double distance)
        {
            return new Point3D(p.X + distance * tangent.X, p.Y + distance * tangent.Y, p.Z);
        }
    }

    public class Line : Segment
    {
        public Line(Point3D beginPoint, Point3D endPoint)
            : base(beginPoint, endPoint)
        {
        }

        public override Type Type => Type.LINE;

        internal override double PlanLength => (EndPoint - BeginPoint).Length2D;

        internal override Vector3D TangentAt(double along)
        {
            Vector3D d = EndPoint - BeginPoint;
            double length = d.Length2D;
            return length > 0.0 ? new Vector3D(d.X / length, d.Y / length, 0.0) : new Vector3D(1.0, 0.0, 0.0);
        }

        internal override double Project(Point3D p, bool extendBefore, bool extendAfter)
        {
            Vector3D t = TangentAt(0.0);
            double along = (p.X - BeginPoint.X) * t.X + (p.Y - BeginPoint.Y) * t.Y;
            if (along < 0.0 && !extendBefore)
            {
                along = 0.0;
            }
            if (along > PlanLength && !extendAfter)
            {
                along = PlanLength;
            }
            return along;
        }

        protected override Point3D PlanPointOn(double along)
        {
            Vector3D t = TangentAt(0.0);
            return new Point3D(BeginPoint.X + along * t.X, BeginPoint.Y + along * t.Y, 0.0);
        }
    }

    public class Arc : Segment
    {
        private readonly Side side;

        public Arc(Point3D beginPoint, Point3D endPoint, Point3D radiusPoint, Side side)
            : base(beginPoint, endPoint)
        {
            RadiusPoint = radiusPoint;
            this.side = side;
        }

        public override Type Type => Type.ARC;

        /// <summary>The centre.</summary>
        public Point3D RadiusPoint { get; }

        /// <summary>Right for a counter-clockwise arc, Left for a clockwise one (see Node.Arc).</summary>
        public override Side Side => side;

        internal double Radius => (BeginPoint - RadiusPoint).Length2D;

        /// <summary>+1 counter-clockwise, -1 clockwise.</summary>
        private double Turn => side == Side.Right ? 1.0 : -1.0;

        private double StartAngle => Math.Atan2(BeginPoint.Y - RadiusPoint.Y, BeginPoint.X - RadiusPoint.X);

        private double Sweep => Normalize(Turn * (Math.Atan2(EndPoint.Y - RadiusPoint.Y, EndPoint.X - RadiusPoint.X) - StartAngle));

        internal override double PlanLength => Radius * Sweep;

        internal override Vector3D TangentAt(double along)
        {
            double a = StartAngle + Turn * along / Radius;
            return new Vector3D(-Turn * Math.Sin(a), Turn * Math.Cos(a), 0.0);
        }

        internal override double Project(Point3D p, bool extendBefore, bool extendAfter)
        {
            double toPoint = Normalize(Turn * (Math.Atan2(p.Y - RadiusPoint.Y, p.X - RadiusPoint.X) - StartAngle));
            double sweep = Sweep;
            if (toPoint <= sweep)
            {
                return Radius * toPoint;
            }
            double length = PlanLength;
            bool nearerEnd = toPoint - sweep < 2.0 * Math.PI - toPoint;
            if (nearerEnd)
            {
                if (!extendAfter)
                {
                    return length;
                }
                Vector3D t = TangentAt(length);
                return length + Math.Max(0.0, (p.X - EndPoint.X) * t.X + (p.Y - EndPoint.Y) * t.Y);
            }
            if (!extendBefore)
            {
                return 0.0;
            }
            Vector3D t0 = TangentAt(0.0);
            return Math.Min(0.0, (p.X - BeginPoint.X) * t0.X + (p.Y - BeginPoint.Y) * t0.Y);
        }

        protected override Point3D PlanPointOn(double along)
        {
            double a = StartAngle + Turn * along / Radius;
            double r = Radius;
            return new Point3D(RadiusPoint.X + r * Math.Cos(a), RadiusPoint.Y + r * Math.Sin(a), 0.0);
        }

        private static double Normalize(double angle)
        {
            double twoPi = 2.0 * Math.PI;
            double result = angle % twoPi;
            return result < 0.0 ? result + twoPi : result;
        }
    }
}
