// Stand-in for the field program's geometry library (Brimeto.Notelib). Not the real one:
// only the members that the project's code uses, written from its callers.
// Plan axes: x to the right (east), y up (north). Angles (bearings) are radians, counter-clockwise
// from +x: Inverse(out az) gives atan2(dy, dx) and Traverse2D(az, d) walks d along it. A missing
// value is NLConstants.kMissingValue (-9.99e27).
using System;
using System.Collections.Generic;

namespace Brimeto.Notelib
{
    public static class NLConstants
    {
        public const double kMissingValue = -9.99e+27;

        public static bool IsMissingValue(double value)
        {
            return value == kMissingValue;
        }
    }

    public static class NLMath
    {
        private const double DistanceTolerance = 1e-6;

        private const double StationTolerance = 1e-4;

        public enum SideType
        {
            kLeftSide,
            kRightSide,
        }

        /// <summary>The angle brought into [0, 2π).</summary>
        public static double Mod2PI(double angle)
        {
            double twoPi = 2.0 * Math.PI;
            double result = angle % twoPi;
            if (result < 0.0)
            {
                result += twoPi;
            }
            return result >= twoPi ? 0.0 : result;
        }

        public static bool IsZeroDistance(double distance)
        {
            return Math.Abs(distance) < DistanceTolerance;
        }

        public static bool IsSameDistance(double a, double b)
        {
            return IsZeroDistance(a - b);
        }

        public static bool IsZeroStationDistance(double stationDifference)
        {
            return Math.Abs(stationDifference) < StationTolerance;
        }

        /// <summary>The y at <paramref name="x"/> on the line through (x1, y1) and (x2, y2).</summary>
        public static double LinearInterpolate(double x1, double x2, double x, double y1, double y2)
        {
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        /// <summary>The zenith angle of a vertical angle measured up from the horizontal.</summary>
        public static double ZenithFromVerticalAngle(double verticalAngle)
        {
            return 0.5 * Math.PI - verticalAngle;
        }

        /// <summary>
        /// Projects <paramref name="p"/> onto the line from <paramref name="a"/> to <paramref name="b"/> in plan:
        /// <paramref name="along"/> is the distance from a to the foot, <paramref name="offset"/> the signed
        /// perpendicular distance, positive to the right of a→b and negative to the left.
        /// </summary>
        public static void ComputeDownAndOut(NLLocation a, NLLocation b, NLLocation p, out double along, out double offset)
        {
            double dx = b.x - a.x;
            double dy = b.y - a.y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double px = p.x - a.x;
            double py = p.y - a.y;
            along = (px * dx + py * dy) / length;
            offset = (px * dy - py * dx) / length;
        }
    }

    public class NLLocation
    {
        public double x;
        public double y;
        public double z;

        public NLLocation(double x, double y)
            : this(x, y, NLConstants.kMissingValue)
        {
        }

        public NLLocation(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static NLLocation GetInvalidLoc()
        {
            return new NLLocation(NLConstants.kMissingValue, NLConstants.kMissingValue, NLConstants.kMissingValue);
        }

        /// <summary>x and y are set.</summary>
        public bool IsValid()
        {
            return IsSet(x) && IsSet(y);
        }

        /// <summary>x, y and z are set.</summary>
        public bool Is3d()
        {
            return IsValid() && IsSet(z);
        }

        public bool IsEqual2d(NLLocation other)
        {
            return NLMath.IsZeroDistance(Inverse(other));
        }

        /// <summary>The plan distance to <paramref name="other"/>.</summary>
        public double Inverse(NLLocation other)
        {
            double dx = other.x - x;
            double dy = other.y - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The plan distance to <paramref name="other"/>, and the bearing to it in [0, 2π)
        /// (kMissingValue when the two coincide).
        /// </summary>
        public double Inverse(NLLocation other, out double azimuth)
        {
            double dx = other.x - x;
            double dy = other.y - y;
            double distance = Math.Sqrt(dx * dx + dy * dy);
            azimuth = distance == 0.0 ? NLConstants.kMissingValue : NLMath.Mod2PI(Math.Atan2(dy, dx));
            return distance;
        }

        /// <summary>The location <paramref name="distance"/> away along the bearing <paramref name="azimuth"/>, same z.</summary>
        public NLLocation Traverse2D(double azimuth, double distance)
        {
            return new NLLocation(x + distance * Math.Cos(azimuth), y + distance * Math.Sin(azimuth), z);
        }

        /// <summary>The location <paramref name="distance"/> away in the plan direction (<paramref name="dirX"/>, <paramref name="dirY"/>), same z.</summary>
        public NLLocation Offset(double distance, double dirX, double dirY)
        {
            double length = Math.Sqrt(dirX * dirX + dirY * dirY);
            return new NLLocation(x + distance * dirX / length, y + distance * dirY / length, z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
        }

        private static bool IsSet(double value)
        {
            return !double.IsNaN(value) && value != NLConstants.kMissingValue;
        }
    }

    public class NLSmartString
    {
        private readonly string text;

        private NLSmartString(string text)
        {
            this.text = text;
        }

        public static NLSmartString FromFixedText(string text)
        {
            return new NLSmartString(text);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public interface INLFormattableSmartString
    {
        NLSmartString ToSmartString();
    }

    /// <summary>A plan box; MinLoc and MaxLoc hold the smallest and largest x, y and z.</summary>
    public class NLBoundary
    {
        public NLBoundary(NLLocation corner1, NLLocation corner2)
        {
            MinLoc = new NLLocation(Math.Min(corner1.x, corner2.x), Math.Min(corner1.y, corner2.y), Math.Min(corner1.z, corner2.z));
            MaxLoc = new NLLocation(Math.Max(corner1.x, corner2.x), Math.Max(corner1.y, corner2.y), Math.Max(corner1.z, corner2.z));
        }

        /// <summary>The box of two corners; the corners are always ordered, whatever <paramref name="ordered"/> says.</summary>
        public NLBoundary(NLLocation corner1, NLLocation corner2, bool ordered)
            : this(corner1, corner2)
        {
        }

        /// <summary>The box <paramref name="boundary"/> grown to hold <paramref name="location"/>.</summary>
        public NLBoundary(NLBoundary boundary, NLLocation location)
            : this(new NLBoundary(boundary.MinLoc, location).MinLoc, new NLBoundary(boundary.MaxLoc, location).MaxLoc)
        {
        }

        public NLLocation MinLoc { get; }

        public NLLocation MaxLoc { get; }

        public bool PointWithinBoundary2D(NLLocation location)
        {
            return location.x >= MinLoc.x && location.x <= MaxLoc.x && location.y >= MinLoc.y && location.y <= MaxLoc.y;
        }
    }

    /// <summary>A plan box: Left/Right bound x, Bottom/Top bound y. Empty until a point is added.</summary>
    public class NLExtents
    {
        public NLExtents()
        {
            Left = double.MaxValue;
            Bottom = double.MaxValue;
            Right = double.MinValue;
            Top = double.MinValue;
        }

        public NLExtents(double bottom, double top, double left, double right)
        {
            Bottom = bottom;
            Top = top;
            Left = left;
            Right = right;
        }

        public double Left { get; private set; }

        public double Right { get; private set; }

        public double Top { get; private set; }

        public double Bottom { get; private set; }

        public void AddPoint(NLLocation location)
        {
            AddPoint(location.x, location.y);
        }

        public void AddPoint(double x, double y)
        {
            Left = Math.Min(Left, x);
            Right = Math.Max(Right, x);
            Bottom = Math.Min(Bottom, y);
            Top = Math.Max(Top, y);
        }

        public void UnionExtents(NLExtents other)
        {
            Left = Math.Min(Left, other.Left);
            Right = Math.Max(Right, other.Right);
            Bottom = Math.Min(Bottom, other.Bottom);
            Top = Math.Max(Top, other.Top);
        }
    }

    /// <summary>A stationed plan segment of an SCS900Polyline.</summary>
    public abstract class NLSegment
    {
        protected NLSegment(NLLocation start, NLLocation end, double startStation, double endStation)
        {
            StartLocation = start;
            EndLocation = end;
            StartStation = startStation;
            EndStation = endStation;
        }

        public NLLocation StartLocation { get; }

        public NLLocation EndLocation { get; }

        public double StartStation { get; }

        public double EndStation { get; }

        /// <summary>The plan distance from <paramref name="location"/> to the nearest point of the segment.</summary>
        public abstract double DistanceFrom(NLLocation location);
    }

    public class NLLineSegment : NLSegment
    {
        /// <param name="reserved">Kept for the callers' signature; it changes nothing here.</param>
        public NLLineSegment(NLLocation start, NLLocation end, bool reserved, double startStation, double endStation)
            : base(start, end, startStation, endStation)
        {
        }

        public override double DistanceFrom(NLLocation location)
        {
            double dx = EndLocation.x - StartLocation.x;
            double dy = EndLocation.y - StartLocation.y;
            double length2 = dx * dx + dy * dy;
            double t = length2 == 0.0 ? 0.0 : ((location.x - StartLocation.x) * dx + (location.y - StartLocation.y) * dy) / length2;
            t = Math.Max(0.0, Math.Min(1.0, t));
            return new NLLocation(StartLocation.x + t * dx, StartLocation.y + t * dy).Inverse(location);
        }
    }

    public class NLArcSegment : NLSegment
    {
        /// <param name="left">True when the centre lies left of the direction of travel (the arc turns counter-clockwise).</param>
        /// <param name="reserved">Kept for the callers' signature; it changes nothing here.</param>
        public NLArcSegment(NLLocation start, NLLocation centre, NLLocation end, bool left, bool reserved, double startStation, double endStation)
            : base(start, end, startStation, endStation)
        {
            Centre = centre;
            Left = left;
        }

        public NLLocation Centre { get; }

        public bool Left { get; }

        public override double DistanceFrom(NLLocation location)
        {
            double radius = Centre.Inverse(StartLocation);
            double a0 = Math.Atan2(StartLocation.y - Centre.y, StartLocation.x - Centre.x);
            double a1 = Math.Atan2(EndLocation.y - Centre.y, EndLocation.x - Centre.x);
            double ap = Math.Atan2(location.y - Centre.y, location.x - Centre.x);
            double sweep = Left ? NLMath.Mod2PI(a1 - a0) : NLMath.Mod2PI(a0 - a1);
            double toPoint = Left ? NLMath.Mod2PI(ap - a0) : NLMath.Mod2PI(a0 - ap);
            if (toPoint <= sweep)
            {
                return Math.Abs(Centre.Inverse(location) - radius);
            }
            return Math.Min(StartLocation.Inverse(location), EndLocation.Inverse(location));
        }
    }

    /// <summary>A chain of stationed plan segments.</summary>
    public class SCS900Polyline
    {
        private readonly List<NLSegment> segments = new List<NLSegment>();

        public bool IsReversed { get; set; }

        public double StationOrigin { get; private set; }

        public IList<NLSegment> Segments => segments.AsReadOnly();

        public void AddSegment(NLSegment segment)
        {
            segments.Add(segment);
        }

        public void SetStationOrigin(double station)
        {
            StationOrigin = station;
        }

        /// <summary>The start of each segment, then the end of the last one.</summary>
        public IEnumerable<NLLocation> GetNodes()
        {
            for (int i = 0; i < segments.Count; i++)
            {
                yield return segments[i].StartLocation;
            }
            if (segments.Count > 0)
            {
                yield return segments[segments.Count - 1].EndLocation;
            }
        }

        /// <summary>Whether <paramref name="location"/> lies inside the plan polygon of the nodes (closed back to the first).</summary>
        public bool IsPointInside(NLLocation location)
        {
            List<NLLocation> nodes = new List<NLLocation>(GetNodes());
            if (nodes.Count < 3)
            {
                return false;
            }
            NetTopologySuite.Geometries.Coordinate[] ring = new NetTopologySuite.Geometries.Coordinate[nodes.Count + 1];
            for (int i = 0; i < nodes.Count; i++)
            {
                ring[i] = new NetTopologySuite.Geometries.Coordinate(nodes[i].x, nodes[i].y);
            }
            ring[nodes.Count] = ring[0];
            NetTopologySuite.Geometries.Location where = NetTopologySuite.Algorithm.PointLocation.LocateInRing(
                new NetTopologySuite.Geometries.Coordinate(location.x, location.y), ring);
            return where != NetTopologySuite.Geometries.Location.Exterior;
        }
    }
}
