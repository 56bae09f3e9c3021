/*
 * Adapts VCL document data into point, segment and polyline shapes exposed through IGC interfaces.
 * A junction-box node reads its dimensions from a material record found at construction, and a
 * hidden point fixes its visibility when it is built. Line and arc segments join two shape points
 * and take each end's station from that point's Size. Polyline keeps a list of these segments,
 * which AddSegment fills, and derives point indices, stations, closure and distance from that
 * list. Its start and end locations come instead from the IVCLPolyseg array given to its
 * constructor, and ConvertToPolySeg rebuilds the list as an SCS900Polyline of NL segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Notelib;
using Brimeto.Vce.Data.Construction;
using Brimeto.Vce.Utility;
using Brimeto.Vce.Features;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Gem;
using System.Drawing;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Alignment;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.Coordinates;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Utility node point whose junction-box getters all read through to the single JunctionBox
    /// material matched in the constructor.
    /// </summary>
    internal class JunctionBoxNode : UtilityNodePoint, IGCPoint, IGCUtilityNodePoint, IGCUtilityNodeJunctionBox
    {
        JunctionBox jnnBox;

        public JunctionBoxNode(VclDocument document, double x, double y, double z, string pointCode, string uniqueId, Brimeto.Vce.Utility.UtilityNode utilityNode)
            : base(document, x, y, z, pointCode, uniqueId, utilityNode)
        {
            // The lookup uses the node's material properties in its project's collection. A match
            // of another type makes the cast throw InvalidCastException, while a null match passes
            // the cast and fails on the first getter.
            SiteImprovementMaterialCollection materialCollection = TakeoffSettings.ProvideSiteImprovementMaterialCollection(utilityNode.MyProject()); ;
            jnnBox = (JunctionBox)materialCollection.Lookup(utilityNode.MaterialProperties);
        }


        #region IGCUtilityNodeJunctionBox Members

        public double CenterAngle
        {
            get { return this.jnnBox.CenterAngle; }
        }

        public double CenterDiatance
        {
            get { return this.jnnBox.CenterDistance; }
        }

        public bool CenterEntrance
        {
            get { return this.jnnBox.CenterEntrance; }
        }

        public double Length
        {
            get { return this.jnnBox.Length; }
        }

        public double Thickness
        {
            get { return this.jnnBox.Thickness; }
        }

        public double Width
        {
            get { return this.jnnBox.Width; }
        }

        #endregion
    }

    /// <summary>
    /// Visibility is set once from isHidden, so passing true makes IsVisible return false for the
    /// life of the point.
    /// </summary>
    internal class HiddenPoint : ShapePoint
    {
        private readonly bool hideElement;

        public override bool IsVisible()
        {
            return !hideElement;
        }

        public HiddenPoint(VclDocument document, NLLocation loc, string pointCode, double rotation, bool isHidden)
            : base(document, loc, pointCode, rotation)
        {
            hideElement = isHidden;
        }
    }

    /// <summary>
    /// Segment between two shape points: Point1 and StartPoint return the same object, as do Point2
    /// and EndPoint, and each end's station is that point's Size.
    /// </summary>
    internal class SegmentBase : IGCSegment
    {
        private readonly ShapePoint _myBegin;
        private readonly ShapePoint _myEnd;

        public IGCPoint Point1
        {
            get { return _myBegin; }
        }

        public IGCPoint Point2
        {
            get { return _myEnd; }
        }

        public ShapePoint StartPoint
        {
            get { return _myBegin; }
        }

        public ShapePoint EndPoint
        {
            get { return _myEnd; }
        }

        public SegmentBase(ShapePoint startPoint, ShapePoint endPoint)
        {
            _myBegin = startPoint;
            _myEnd = endPoint;
        }

        public virtual SegmentType Type
        {
            get { return SegmentType.NLLine; }
        }

        /// <summary>
        /// Stations are not computed from geometry; they are whatever Size values the two points
        /// carry.
        /// </summary>
        public double StartStation
        {
            get { return _myBegin.Size; }
        }

        public double EndStation
        {
            get { return _myEnd.Size; }
        }

        /// <summary>
        /// Nothing in this class assigns the field, so SegmentColor stays Color.Empty.
        /// </summary>
        Color _color = Color.Empty;

        #region IGCSegment Members


        /// <summary>
        /// Measures against a temporary NLLineSegment built from the two end locations, with both
        /// stations passed as zero.
        /// </summary>
        public virtual double DistanceFrom(NLLocation loc)
        {
            NLLineSegment seg = new NLLineSegment(_myBegin.Location, _myEnd.Location,
                                    false, 0.0, 0.0);
            return seg.DistanceFrom(loc);
        }

        /// <summary>
        /// Adds the XY of both end points to the caller's extents and always returns true.
        /// </summary>
        public virtual bool ExpandExtents(NLExtents theExtents)
        {
            NLExtents theExtent = theExtents;
            theExtent.AddPoint(_myBegin.X, _myBegin.Y);
            theExtents.AddPoint(_myEnd.X, _myEnd.Y);
            return true;
        }

        public Color SegmentColor
        {
            get { return this._color; }
        }

        #endregion
    }

    /// <summary>
    /// Distinct type so that ConvertToPolySeg can detect it and emit an NLLineSegment.
    /// </summary>
    internal class LineSegment : SegmentBase, IGCLineSegment
    {
        public LineSegment(ShapePoint startPoint, ShapePoint endPoint)
            : base(startPoint, endPoint)
        {
        }

        public override SegmentType Type
        {
            get { return SegmentType.NLLine; }
        }
    }

    /// <summary>
    /// Circular arc described by its start point, its radius (center) point, its end point and a
    /// side flag.
    /// </summary>
    internal class ArcSegment : SegmentBase, IGCArcSegment
    {
        protected NLLocation radiusLocation;
        protected bool left;
        protected double radius;

        public bool Left
        {
            get { return this.left; }
            // The side is fixed at construction; any assignment throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public NLLocation RadiusPoint
        {
            get { return radiusLocation; }
        }

        public double Radius
        {
            get { return radius; }
        }

        public override SegmentType Type
        {
            get { return SegmentType.NLCircularArc; }
        }

        public ArcSegment(ShapePoint startPoint, NLLocation radiusPoint, ShapePoint endPoint, bool left)
            : base(startPoint, endPoint)
        {
            radiusLocation = radiusPoint;
            this.left = left;
            // just need the distance from the radius point to start point
            radius = this.Point1.Location.Inverse(radiusPoint);
        }

        public override double DistanceFrom(NLLocation loc)
        {
            // Unlike the base, this passes the segment's real start and end stations into the NL
            // arc.
            NLArcSegment seg = new NLArcSegment(Point1.Location, radiusLocation, Point2.Location,
                                    Left, false, this.StartStation, this.EndStation);
            return seg.DistanceFrom(loc);
        }
    }

    class Polyline : ShapeObject, IGCPolyline
    {
        protected List<SegmentBase> segments;
        protected NLBoundary boundary;
        protected IVCLPolyseg[] polysegs;
        private bool _isMarked;
        private string _label;

        public virtual bool IsReversed
        {
            get { return false; }
        }

        public virtual PolylineType Type
        {
            get { return PolylineType.HorizontalAlignment; }
        }

        public SourceFileType FileType { get { return SourceFileType.BrimetoSurveyProcessing; } }

        public int VerticalSegCount
        {
            get { return 0; }
        }

        public IGCSegment GetVSegment(int index)
        {
            return null;
        }

        public IGCAlignment Alignment
        {
            get { return null; }
        }

        /// <summary>
        /// The List indexer throws ArgumentOutOfRangeException when no segment has been added yet.
        /// </summary>
        public virtual double StationOrigin
        {
            get
            {
                SegmentBase first = segments[0] as SegmentBase;
                return first.StartStation;
            }
        }

        public StationPoint StartStationPoint
        {
            // The location comes from polysegs while the station comes from the segment list; the
            // two are not checked against each other here.
            get { return new StationPoint(StartLocation, StationOrigin); }
        }

        public virtual double EndStation
        {
            get
            {
                SegmentBase end = segments[segments.Count - 1] as SegmentBase;
                return end.EndStation;
            }
        }

        public StationPoint EndStationPoint
        {
            get
            {
                // The location is the last node of the last polyseg, so polysegs must be non-null
                // and non-empty.
                IVCLPolyseg last = polysegs[polysegs.Length - 1];
                return new StationPoint(new NLLocation(last.LastNode.Point.X, last.LastNode.Point.Y, last.LastNode.Point.Z), EndStation);
            }
        }

        public bool IsSameObjectForSelection(IGCPolyline other)
        {
            return Equals(other);
        }

        public void RemoveSegmentAt(int at)
        {
            // do nothing
        }

        public void ClearSegments()
        {
            segments.Clear();
        }

        public NLLocation StartLocation
        {
            // Reads the first node of polysegs[0]. If the constructor received null, polysegs
            // stays null and this throws NullReferenceException.
            get { return new NLLocation(polysegs[0].FirstNode.Point.X, polysegs[0].FirstNode.Point.Y, polysegs[0].FirstNode.Point.Z); }
        }

        public override bool IsVisible()
        {
            // A polyline with no layer counts as visible.
            return GetLayer() == null ? true : GetLayer().Visible;
        }

        public override NLBoundary Boundary
        {
            get
            {
                return boundary;
            }
        }

        /// <summary>
        /// Counts the segments as a chain, so n segments give n+1 points.
        /// </summary>
        public int PointCount
        {
            get { return (segments.Count + 1); }
        }

        public int SegmentCount
        {
            get { return (segments.Count); }
        }

        public bool Closed
        {
            get
            {
                // Fewer than three segments are never closed. Otherwise the first start is
                // compared with the last end through IsEqual2d.
                if (segments.Count < 3)
                    return false;
                SegmentBase first = segments[0] as SegmentBase;
                SegmentBase last = segments[segments.Count - 1] as SegmentBase;
                return first.Point1.Location.IsEqual2d(last.Point2.Location);
            }
        }

        public IGCSegment GetSegment(int index)
        {
            if (index < 0 || index >= SegmentCount)
            {
                return null;
            }
            return segments[index];
        }

        /// <summary>
        /// Indices 0 to SegmentCount-1 map to segment starts and index SegmentCount maps to the
        /// last segment's end. With 3 segments, index 2 is segments[2].Point1, index 3 is
        /// segments[2].Point2, and -1 or 4 return null.
        /// </summary>
        internal IGCPoint FindPoint(int index)
        {
            if (index < 0 || index >= PointCount || SegmentCount == 0)
            {
                return null;
            }
            if (index <= SegmentCount - 1)
            {
                return segments[index].Point1;
            }
            return segments[index - 1].Point2;
        }

        /// <summary>
        /// Uses the same index mapping as FindPoint but returns stations. Bad indices or an empty
        /// list return the sentinel -9.99e+27 instead of throwing.
        /// </summary>
        internal double GetStationAt(int index)
        {
            if (index < 0 || index >= PointCount || SegmentCount == 0)
            {
                return -9.99e+27;
            }
            if (index <= SegmentCount - 1)
            {
                return segments[index].StartStation;
            }
            return segments[index - 1].EndStation;
        }

        public IGCPoint GetPoint(int index)
        {
            return FindPoint(index);
        }

        /// <summary>
        /// Takes the minimum over all segments; an empty list yields double.MaxValue.
        /// </summary>
        public override double DistanceFrom(NLLocation loc)
        {
            double distance = double.MaxValue;

            foreach (SegmentBase testSeg in segments)
            {
                distance = Math.Min(distance, testSeg.DistanceFrom(loc));
            }

            return (distance);
        }

        /// <summary>
        /// An empty list returns null. Each segment is converted by its runtime type, and one that
        /// is neither LineSegment nor ArcSegment is silently left out.
        /// </summary>
        public SCS900Polyline ConvertToPolySeg()
        {
            int count = segments.Count;
            if (count <= 0)
            {
                return (null);
            }
            SCS900Polyline thePoly = new SCS900Polyline();
            thePoly.IsReversed = this.IsReversed;
            foreach (SegmentBase theseg in segments)
            {
                LineSegment theline = theseg as LineSegment;
                if (theline != null)
                {
                    NLLineSegment theNLLine = new NLLineSegment(theseg.Point1.Location,
                                                            theseg.Point2.Location,
                                                            false,
                                                            theline.StartStation,
                                                            theline.EndStation);
                    thePoly.AddSegment(theNLLine);
                }
                ArcSegment thearc = theseg as ArcSegment;
                if (thearc != null)
                {
                    NLArcSegment theNLArc = new NLArcSegment(theseg.Point1.Location, thearc.RadiusPoint,
                                                         theseg.Point2.Location, thearc.Left, false,
                                                         thearc.StartStation, thearc.EndStation);
                    thePoly.AddSegment(theNLArc);
                }
            }
            // The origin is taken from the first stored segment, not from polysegs.
            thePoly.SetStationOrigin(segments.First().StartStation);
            return (thePoly);
        }

        public void UpdateStationOrigin()
        {
            // nothing to do
        }

        public bool IsMarked
        {
            get
            {
                return _isMarked;
            }
            set
            {
                _isMarked = value;
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        internal IVCLPolyseg[] Polysegs
        {
            get { return polysegs; }
        }

        /// <summary>
        /// Wraps the single polyseg in a one-element array.
        /// </summary>
        public Polyline(VclDocument document, IVCLPolyseg seg) : this(document, new IVCLPolyseg[] { seg })
        {
        }

        /// <summary>
        /// The constructor only stores the polysegs; the segment list starts empty and the boundary
        /// starts null.
        /// </summary>
        public Polyline(VclDocument document, IVCLPolyseg[] segs)
            : base(document)
        {
            segments = new List<SegmentBase>();
            boundary = null;
            if (segs != null)
            {
                polysegs = segs;
                // A non-null segs must have at least one element, or segs[0] throws
                // IndexOutOfRangeException.
                if (segs[0] != null)
                {
                    if (segs[0].FirstSegment != null)
                    {
                        if (segs[0].FirstSegment.BeginPoint != null)
                        {
                            // Flagged becomes true when the first begin point has a NaN elevation.
                            // Any null along this path leaves Flagged unchanged.
                            Flagged = double.IsNaN(segs[0].FirstSegment.BeginPoint.Z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The segment is stored through an as-cast, so an IGCSegment that is not a SegmentBase is
        /// stored as null.
        /// </summary>
        public void AddSegment(IGCSegment segment)
        {
            segments.Add(segment as SegmentBase);
            if (boundary == null)
            {
                // The first segment seeds the boundary with copies of both its end points.
                boundary = new NLBoundary(new NLLocation(segment.Point1.Location.x, segment.Point1.Location.y, segment.Point1.Location.z),
                                         new NLLocation(segment.Point2.Location.x, segment.Point2.Location.y, segment.Point2.Location.z));
            }
            else
            {
                // Later segments test only their end point, since their start should equal the
                // previous end. Adding (0,0)-(5,0) and then (5,0)-(5,3) widens the boundary to
                // take in (5,3), but an arc's bulge is never included.
                NLLocation newEnd = new NLLocation(segment.Point2.Location.x, segment.Point2.Location.y, segment.Point2.Location.z);
                if (!boundary.PointWithinBoundary2D(newEnd))
                {
                    boundary = new NLBoundary(boundary, newEnd);
                }
            }
        }

        /// <summary>
        /// Description is the only attribute answered; it returns Label, and every other attribute
        /// returns null.
        /// </summary>
        public override object this[ShapeAttribute attribute]
        {
            get
            {
                if (attribute == PolylineAttributes.Description)
                {
                    return (Label);
                }
                return (null);
            }
        }

        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
        {
            get { return null; }
        }

        #region IGCPolyline Members


        /// <summary>
        /// The setter discards the value; write Label to change the description.
        /// </summary>
        public virtual string Description
        {
            get { return Label; }
            set { /* nothing to do */ }
        }

        #endregion

        public override string ToString()
        {
            return Label;
        }
    }
}
