// Stand-in for the office program's polylines of segments (Brimeto.Vce.Geometry.PolySeg). Not the real one:
// only the members that the project's code uses, written from its callers.
// A PolySeg is a chain of nodes; the segment that ends at a Node.Arc is a circular arc, every other
// one a line. Stations run along the plan length from StartStation and are kept up to date. The
// coordinates are world coordinates (ConvertToWCS leaves them as they are). Sides and offsets are
// taken looking along the direction of travel; X is to the right and Y up.
// A vertical polyseg (the profile that Linearize takes) holds X = station and Y = elevation.
using System;
using System.Collections.Generic;
using Brimeto.Vce.Geometry;
using GeomNode = Brimeto.Vce.Geometry.PolySeg.Node.Node;
using GeomSegment = Brimeto.Vce.Geometry.PolySeg.Segment.Segment;
using LineSegment = Brimeto.Vce.Geometry.PolySeg.Segment.Line;
using ArcSegment = Brimeto.Vce.Geometry.PolySeg.Segment.Arc;

namespace Brimeto.Vce.Geometry.PolySeg
{
    public class PolySeg
    {
        private const double StationTolerance = 1e-6;

        private readonly List<GeomNode> nodes = new List<GeomNode>();

        private readonly List<GeomSegment> segments = new List<GeomSegment>();

        private double startStation;

        /// <summary>The station of the first node.</summary>
        public double StartStation
        {
            get
            {
                return startStation;
            }
            set
            {
                startStation = value;
                ComputeStationing();
            }
        }

        public int NumberOfNodes => nodes.Count;

        /// <summary>The node at <paramref name="index"/>, or null outside the polyseg.</summary>
        public GeomNode this[int index] => index >= 0 && index < nodes.Count ? nodes[index] : null;

        public GeomNode FirstNode => nodes.Count > 0 ? nodes[0] : null;

        public GeomNode LastNode => nodes.Count > 0 ? nodes[nodes.Count - 1] : null;

        public GeomSegment FirstSegment => segments.Count > 0 ? segments[0] : null;

        public GeomSegment LastSegment => segments.Count > 0 ? segments[segments.Count - 1] : null;

        public GeomSegment Next(GeomSegment segment)
        {
            int i = segments.IndexOf(segment);
            return i >= 0 && i + 1 < segments.Count ? segments[i + 1] : null;
        }

        /// <summary>Appends a vertex for each point.</summary>
        public void Add(Point3D[] points)
        {
            foreach (Point3D point in points)
            {
                nodes.Add(new GeomNode.Point(point));
            }
            Rebuild();
        }

        /// <summary>Inserts <paramref name="node"/> after <paramref name="previous"/>, or first when previous is null.</summary>
        public bool Insert(GeomNode previous, GeomNode node)
        {
            int at = 0;
            if (previous != null)
            {
                at = nodes.IndexOf(previous) + 1;
                if (at == 0)
                {
                    return false;
                }
            }
            nodes.Insert(at, node);
            Rebuild();
            return true;
        }

        /// <summary>Sets the stations of the nodes and segments, running from StartStation.</summary>
        public void ComputeStationing()
        {
            double station = startStation;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (i > 0)
                {
                    GeomSegment segment = segments[i - 1];
                    segment.BeginStation = station;
                    station += segment.PlanLength;
                    segment.EndStation = station;
                }
                nodes[i].Station = station;
            }
        }

        /// <summary>The plan length.</summary>
        public double Length()
        {
            double length = 0.0;
            foreach (GeomSegment segment in segments)
            {
                length += segment.PlanLength;
            }
            return length;
        }

        public void ConvertToWCS(ref Point3D point)
        {
        }

        /// <summary>
        /// A copy made of lines only: arcs become chords that stay within <paramref name="horizontalTolerance"/>
        /// of the arc, no line is longer than <paramref name="maximumLength"/>, and when a vertical polyseg
        /// is given every vertex takes its elevation from it (with a vertex added at each of its breaks, its
        /// arcs chorded within <paramref name="verticalTolerance"/>).
        /// </summary>
        /// <param name="option">Kept for the callers' signature; it changes nothing here.</param>
        public PolySeg Linearize(double horizontalTolerance, double verticalTolerance, double maximumLength, PolySeg verticalPolySeg, bool option)
        {
            List<double> stations = new List<double>();
            List<Point3D> points = new List<Point3D>();
            if (nodes.Count > 0)
            {
                stations.Add(nodes[0].Station);
                points.Add(nodes[0].Point);
            }
            foreach (GeomSegment segment in segments)
            {
                double length = segment.PlanLength;
                int pieces = 1;
                ArcSegment arc = segment as ArcSegment;
                if (arc != null)
                {
                    pieces = ChordCount(arc.Radius, length, horizontalTolerance);
                }
                if (maximumLength > 0.0)
                {
                    pieces = Math.Max(pieces, (int)Math.Ceiling(length / maximumLength));
                }
                for (int k = 1; k <= pieces; k++)
                {
                    double along = length * k / pieces;
                    stations.Add(segment.BeginStation + along);
                    points.Add(k == pieces ? segment.EndPoint : segment.PointAt(along));
                }
            }

            if (verticalPolySeg != null && verticalPolySeg.NumberOfNodes > 0)
            {
                PolySeg profile = verticalPolySeg.Linearize(verticalTolerance, verticalTolerance, 0.0, null, false);
                double first = stations.Count > 0 ? stations[0] : 0.0;
                double last = stations.Count > 0 ? stations[stations.Count - 1] : 0.0;
                for (int i = 0; i < profile.NumberOfNodes; i++)
                {
                    double station = profile[i].Point.X;
                    if (station <= first || station >= last || stations.Contains(station))
                    {
                        continue;
                    }
                    int at = stations.FindIndex(s => s > station);
                    Point3D a = points[at - 1];
                    Point3D b = points[at];
                    double f = (station - stations[at - 1]) / (stations[at] - stations[at - 1]);
                    stations.Insert(at, station);
                    points.Insert(at, new Point3D(a.X + f * (b.X - a.X), a.Y + f * (b.Y - a.Y), a.Z + f * (b.Z - a.Z)));
                }
                for (int i = 0; i < points.Count; i++)
                {
                    Point3D p = points[i];
                    p.Z = profile.ProfileElevation(stations[i]);
                    points[i] = p;
                }
            }

            PolySeg result = new PolySeg();
            result.startStation = startStation;
            result.Add(points.ToArray());
            return result;
        }

        /// <summary>
        /// The point at <paramref name="station"/>: its segment, the fraction <paramref name="t"/> (0..1) along it,
        /// the point and the unit plan tangent. False when the station lies off the polyseg.
        /// </summary>
        public bool FindPointFromStation(double station, out GeomSegment segment, out double t, out Point3D point, out Vector3D tangent)
        {
            segment = null;
            t = 0.0;
            point = new Point3D(double.NaN, double.NaN, double.NaN);
            tangent = Vector3D.Invalid;
            if (segments.Count == 0
                || station < segments[0].BeginStation - StationTolerance
                || station > segments[segments.Count - 1].EndStation + StationTolerance)
            {
                return false;
            }
            segment = segments[segments.Count - 1];
            foreach (GeomSegment candidate in segments)
            {
                if (station <= candidate.EndStation)
                {
                    segment = candidate;
                    break;
                }
            }
            double along = station - segment.BeginStation;
            double length = segment.PlanLength;
            t = length > 0.0 ? along / length : 0.0;
            point = segment.PointAt(along);
            tangent = segment.TangentAt(Math.Max(0.0, Math.Min(length, along)));
            return true;
        }

        /// <summary>
        /// The nearest point in plan to <paramref name="point"/>, the first and last segments being run on
        /// along their end tangents: its segment, fraction, point, station, unit tangent, plan distance and
        /// the side of the polyseg <paramref name="point"/> lies on. False for a polyseg without segments.
        /// </summary>
        public bool FindPointFromPoint(Point3D point, out GeomSegment segment, out double t, out Point3D pointOnLine, out double station, out Vector3D tangent, out double distance, out Side side)
        {
            segment = null;
            t = 0.0;
            pointOnLine = new Point3D(double.NaN, double.NaN, double.NaN);
            station = double.NaN;
            tangent = Vector3D.Invalid;
            distance = double.NaN;
            side = Side.On;
            if (segments.Count == 0)
            {
                return false;
            }
            double best = double.MaxValue;
            double bestAlong = 0.0;
            for (int i = 0; i < segments.Count; i++)
            {
                GeomSegment candidate = segments[i];
                double along = candidate.Project(point, i == 0, i == segments.Count - 1);
                Point3D foot = candidate.PointAt(along);
                double d = Math.Sqrt((point.X - foot.X) * (point.X - foot.X) + (point.Y - foot.Y) * (point.Y - foot.Y));
                if (d < best)
                {
                    best = d;
                    bestAlong = along;
                    segment = candidate;
                }
            }
            double length = segment.PlanLength;
            t = length > 0.0 ? bestAlong / length : 0.0;
            pointOnLine = segment.PointAt(bestAlong);
            station = segment.BeginStation + bestAlong;
            tangent = segment.TangentAt(Math.Max(0.0, Math.Min(length, bestAlong)));
            distance = best;
            double cross = tangent.X * (point.Y - pointOnLine.Y) - tangent.Y * (point.X - pointOnLine.X);
            side = distance < StationTolerance ? Side.On : (cross > 0.0 ? Side.Left : Side.Right);
            return true;
        }

        /// <summary>The nearest point in plan to <paramref name="point"/> and its station (see the long overload).</summary>
        public bool FindPointFromPoint(Point3D point, out Point3D pointOnLine, out double station)
        {
            return FindPointFromPoint(point, out GeomSegment _, out double _, out pointOnLine, out station, out Vector3D _, out double _, out Side _);
        }

        /// <summary>
        /// A polyseg parallel to this one, |<paramref name="distance"/>| away on <paramref name="side"/>: one node
        /// for each node, of the same kind and Index (arcs keep their centres). False when it cannot be
        /// made (fewer than two nodes, no side, an arc shrinking to nothing, a line folding back).
        /// </summary>
        public bool Offset(Side side, double distance, out PolySeg offsetPolySeg)
        {
            offsetPolySeg = null;
            if (nodes.Count < 2 || (side != Side.Left && side != Side.Right))
            {
                return false;
            }
            double d = Math.Abs(distance);
            double sign = side == Side.Left ? 1.0 : -1.0;
            PolySeg result = new PolySeg();
            result.startStation = startStation;
            for (int i = 0; i < nodes.Count; i++)
            {
                Vector3D normalIn = i > 0 ? Normal(segments[i - 1].TangentAt(segments[i - 1].PlanLength), sign) : Vector3D.Invalid;
                Vector3D normalOut = i < segments.Count ? Normal(segments[i].TangentAt(0.0), sign) : Vector3D.Invalid;
                Vector3D shift;
                if (!normalIn.IsValid)
                {
                    shift = normalOut;
                }
                else if (!normalOut.IsValid)
                {
                    shift = normalIn;
                }
                else
                {
                    double denominator = 1.0 + normalIn.X * normalOut.X + normalIn.Y * normalOut.Y;
                    if (denominator < 1e-9)
                    {
                        return false;
                    }
                    shift = (normalIn + normalOut) / denominator;
                }
                GeomNode node = nodes[i].Copy();
                Point3D p = node.Point;
                node.Point = new Point3D(p.X + d * shift.X, p.Y + d * shift.Y, p.Z);
                result.nodes.Add(node);
            }
            foreach (GeomSegment segment in segments)
            {
                ArcSegment arc = segment as ArcSegment;
                if (arc != null && arc.Radius + (arc.Side == Side.Right ? -sign : sign) * d <= 0.0)
                {
                    return false;
                }
            }
            result.Rebuild();
            offsetPolySeg = result;
            return true;
        }

        /// <summary>A copy with its own nodes.</summary>
        internal PolySeg Copy()
        {
            PolySeg copy = new PolySeg();
            copy.startStation = startStation;
            foreach (GeomNode node in nodes)
            {
                copy.nodes.Add(node.Copy());
            }
            copy.Rebuild();
            return copy;
        }

        /// <summary>Sets the elevation of each node from a vertical polyseg (X = station, Y = elevation).</summary>
        internal void ApplyProfile(PolySeg verticalPolySeg)
        {
            PolySeg profile = verticalPolySeg.Linearize(1e-4, 1e-4, 0.0, null, false);
            foreach (GeomNode node in nodes)
            {
                Point3D p = node.Point;
                p.Z = profile.ProfileElevation(node.Station);
                node.Point = p;
            }
            Rebuild();
        }

        /// <summary>For a vertical polyseg of lines: the elevation (Y) at a station (X), held level past its ends.</summary>
        internal double ProfileElevation(double station)
        {
            if (nodes.Count == 0)
            {
                return double.NaN;
            }
            if (station <= nodes[0].Point.X)
            {
                return nodes[0].Point.Y;
            }
            for (int i = 1; i < nodes.Count; i++)
            {
                Point3D a = nodes[i - 1].Point;
                Point3D b = nodes[i].Point;
                if (station <= b.X)
                {
                    return b.X == a.X ? b.Y : a.Y + (station - a.X) * (b.Y - a.Y) / (b.X - a.X);
                }
            }
            return nodes[nodes.Count - 1].Point.Y;
        }

        private static int ChordCount(double radius, double length, double tolerance)
        {
            if (radius <= 0.0 || length <= 0.0)
            {
                return 1;
            }
            double maxAngle = tolerance > 0.0 && tolerance < radius ? 2.0 * Math.Acos(1.0 - tolerance / radius) : Math.PI / 2.0;
            maxAngle = Math.Min(maxAngle, Math.PI / 2.0);
            return Math.Max(1, (int)Math.Ceiling(length / radius / maxAngle));
        }

        private static Vector3D Normal(Vector3D tangent, double sign)
        {
            return new Vector3D(-sign * tangent.Y, sign * tangent.X, 0.0);
        }

        private void Rebuild()
        {
            segments.Clear();
            for (int i = 1; i < nodes.Count; i++)
            {
                GeomNode.Arc arcNode = nodes[i] as GeomNode.Arc;
                if (arcNode != null)
                {
                    segments.Add(new ArcSegment(nodes[i - 1].Point, nodes[i].Point, arcNode.RadiusPoint, arcNode.Side));
                }
                else
                {
                    segments.Add(new LineSegment(nodes[i - 1].Point, nodes[i].Point));
                }
            }
            ComputeStationing();
        }
    }
}
