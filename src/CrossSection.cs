/*
 * Represents one corridor cross-section at a station: a station location, a plan azimuth, a
 * section plane, an ordered list of corridor polylines and any slopes added later. Positions move
 * between map and section coordinates through the plane's MapPointOntoXSection and
 * MapXSectionPtOntoMap. Section x is the offset across the corridor, with 0 as the centre line,
 * and section y is the height used for slopes. Extents are built from the polylines on first use
 * and cached, and Boundary maps them back to the map. Segment offsets, elevations and spans build
 * a fresh plane from the station and azimuth, while extents, the centre line, grade offsets and
 * slopes use the stored plane. Failed lookups give null, an invalid location or the -9.99e+27
 * marker.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Data.VclData;

internal class CrossSection : ShapeObject, IGCXSection
{
    // member variables

    private NLExtents m_XSectionExtent;

    private double m_Station;
    private NLLocation m_StationLoc;
    private double m_PlanAzimuth;
    private IXSectionPlane m_CrossSection;
    /// <summary>
    /// Holds the section's corridor polylines; the constructor stores the caller's list itself, and
    /// extents, the centre line, elevations and offsets all walk it in order.
    /// </summary>
    private List<CorridorSection> m_lstXPoints;
    /// <summary>
    /// Filled only through AddSlope; GetSlopes hands back just the entries whose Enable flag is
    /// set.
    /// </summary>
    private List<IXSectionSlope> m_lstXSectionSlopes;

    // Properties

    public double Station
    {
        get { return m_Station; }
        private set { m_Station = value; }
    }

    public NLLocation StationLoc
    {
        get { return m_StationLoc; }
        private set { m_StationLoc = value; }
    }

    public double PlanAzimuth
    {
        get { return m_PlanAzimuth; }
        private set { m_PlanAzimuth = value; }
    }

    public IXSectionPlane XSectionPlane
    {
        get { return m_CrossSection; }
        private set { m_CrossSection = value; }
    }

    public virtual List<CorridorSection> Elements
    {
        get { return m_lstXPoints; }
        private set { m_lstXPoints = value; }
    }

    // accessing data

    public IEnumerable<IGCPolyline> GetPolylines(uint segType)
    {
        // segType is ignored: every element is yielded whatever type is asked for, and
        // GetBasePolylines behaves the same.
        foreach (CorridorSection line in Elements)
        {
            yield return line;
        }
        yield break;
    }

    public virtual IEnumerable<IGCPolyline> GetBasePolylines(uint segType)
    {
        foreach (CorridorSection line in Elements)
        {
            yield return line;
        }

        yield break;
    }

    private List<IXSectionSlope> SlopeList
    {
        get { return m_lstXSectionSlopes; }
        set { m_lstXSectionSlopes = value; }
    }

    public IEnumerable<IXSectionSlope> GetSlopes(uint segType)
    {
        foreach (IXSectionSlope slope in SlopeList)
        {
            // Each stored slope is cast to BasedXSectionSlope to read its Enable flag; disabled
            // slopes are skipped, and segType plays no part.
            if (((BasedXSectionSlope)slope).Enable)
                yield return slope;
        }

        yield break;
    }

    public int ElementCount
    {
        get { return Elements.Count; }
    }

    public CorridorSection GetElement(int nIndex)
    {
        // Out-of-range indices, negatives included, give null instead of throwing.
        if ((nIndex < 0) || (nIndex >= ElementCount))
            return null;

        return Elements[nIndex];
    }

    public override bool IsVisible()
    {
        return true;
    }


    // Constructors

    public CrossSection(VclDocument sCS900Document, double dStation, NLLocation locStation, double dPlanAzimuth,
        IXSectionPlane crossSection, List<CorridorSection> lstPoints)
        : base(sCS900Document)
    {
        Station = dStation;
        // The extent cache starts empty so that the first GetXSectionExtent call builds it from
        // the values set here.
        m_XSectionExtent = null;
        m_lstXSectionSlopes = new List<IXSectionSlope>();
        StationLoc = locStation;
        PlanAzimuth = dPlanAzimuth;
        XSectionPlane = crossSection;
        Elements = lstPoints;
    }
    public void AddSlope(IXSectionSlope slope)
    {
        SlopeList.Add(slope);
    }

    // calculated properties
    public override NLBoundary Boundary
    {
        get
        {
            // Both extent corners are mapped from section space back to the map, and the result is returned
            // as a max/min pair: top-right first, then bottom-left.
            NLExtents returnExtent = GetFullXSectionExtents();

            NLLocation loc3, loc2, igcLoc1, igcLoc2;
            loc3 = new NLLocation(returnExtent.Right, returnExtent.Top);
            XSectionPlane.MapXSectionPtOntoMap(loc3, out igcLoc2);

            loc2 =new NLLocation(returnExtent.Left, returnExtent.Bottom);
            XSectionPlane.MapXSectionPtOntoMap(loc2, out igcLoc1);

            return new NLBoundary(igcLoc2, igcLoc1);
        }
    }

    public virtual NLExtents GetXSectionExtent()
    {
        // Computed once and then reused; nothing shown resets m_XSectionExtent, so later changes
        // to the Elements list are not reflected. The station is included only when it carries an
        // elevation (Is3d), and each element with a boundary adds both of its corners mapped into
        // section coordinates.
        if (m_XSectionExtent == null)
        {
            m_XSectionExtent = new NLExtents();

            if (StationLoc.Is3d())
            {
                NLLocation loc;

                XSectionPlane.MapPointOntoXSection(StationLoc, out loc);

                m_XSectionExtent.AddPoint(loc);
            }

            foreach (CorridorSection line in Elements)
            {
                NLBoundary closureExtent = line.Boundary;
                if (closureExtent != null)
                {
                    NLLocation loc;

                    XSectionPlane.MapPointOntoXSection(line.Boundary.MaxLoc, out loc);
                    m_XSectionExtent.AddPoint(loc);

                    NLLocation dleftloc;
                    XSectionPlane.MapPointOntoXSection(line.Boundary.MinLoc, out dleftloc);
                    m_XSectionExtent.AddPoint(dleftloc);
                }
            }
        }

        return m_XSectionExtent;
    }

    public virtual NLExtents GetBaseXSectionExtent()
    {
        // Base and full extents are the same cached section extent here; subclasses can override
        // them.
        return GetXSectionExtent();
    }

    public virtual NLExtents GetFullXSectionExtents()
    {
        return GetXSectionExtent();
    }

    public NLLocation GetOffsetLoc(double dOffset)
    {
        // A zero offset returns the station location itself, with its own elevation.
        if (NLMath.IsZeroDistance(dOffset))
            return StationLoc;

        // The plan position moves from the station along PlanAzimuth by dOffset; the height comes
        // from the first element that can interpolate there, and stays -9.99e+27 when none can.
        NLLocation tl = StationLoc.Traverse2D(PlanAzimuth, dOffset);
        double z = GetElevationAt(dOffset);
        NLLocation offsetLoc = new NLLocation(tl.x, tl.y, z);

        return offsetLoc;
    }

    public NLLocation GetCenterLineLocation()
    {
        // find the point with a X value of 0.0

        IGCPoint centerLine = null;

        // Walks each polyline segment in section coordinates and returns the first place where x
        // reaches 0. A vertex with x exactly 0 is returned as stored, while a crossing from
        // negative to positive x is interpolated at x = 0 and mapped back onto the map. Crossings
        // from positive to negative x are not matched.
        foreach (CorridorSection line in GetPolylines(2u))
        {
            for (int i = 0; i < (line.PointCount - 1); i++)
            {
                NLLocation loc;
                this.XSectionPlane.MapPointOntoXSection(((INLPointLocation)line.GetPoint(i)).Location, out loc);

                NLLocation nextLoc;
                this.XSectionPlane.MapPointOntoXSection(((INLPointLocation)line.GetPoint(i + 1)).Location, out nextLoc);

                if (loc.x == 0.0)
                {
                    return ((INLPointLocation)line.GetPoint(i)).Location;
                }

                if (nextLoc.x == 0.0)
                {
                    return ((INLPointLocation)line.GetPoint(i + 1)).Location;
                }

                if (loc.x < 0.0 && nextLoc.x > 0.0)
                {
                    NLLocation crossLoc = new NLLocation(0, NLMath.LinearInterpolate(loc.x, nextLoc.x, 0, loc.y, nextLoc.y));
                    NLLocation map;
                    this.XSectionPlane.MapXSectionPtOntoMap(crossLoc, out map);

                    return map;
                }

                // centerLine holds the last vertex of the previous polyline, so on the first
                // segment of the next polyline the gap between the two is also tested for a
                // negative-to-positive crossing. A polyline with fewer than two points never
                // enters this loop, so the gap before it is not tested.
                if ((centerLine != null) && (i == 0))
                {
                    NLLocation prevLoc;
                    this.XSectionPlane.MapPointOntoXSection(((INLPointLocation)centerLine).Location, out prevLoc);

                    if ((prevLoc.x < 0.0) && (loc.x > 0.0))
                    {
                        NLLocation crossLoc = new NLLocation(0, NLMath.LinearInterpolate(prevLoc.x, loc.x, 0, prevLoc.y, loc.y));
                        NLLocation map;
                        this.XSectionPlane.MapXSectionPtOntoMap(crossLoc, out map);

                        return map;
                    }
                }
            }
            centerLine = line.GetPoint(line.PointCount - 1);
        }

        // No zero crossing in any polyline gives the invalid location.
        return NLLocation.GetInvalidLoc();
    }

    public bool GetXSectionSegmentLoc(double dOffset, out NLLocation loc1, out NLLocation loc2)
    {
        loc1 = NLLocation.GetInvalidLoc();
        loc2 = NLLocation.GetInvalidLoc();

        // Uses a plane rebuilt from the station and azimuth, not XSectionPlane.
        IXSectionPlane p = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

        // The first element whose TryGetSectionSpan succeeds supplies both ends. When all of them
        // fail, loc1 and loc2 hold whatever the last call wrote, and they stay invalid only when
        // Elements is empty.
        foreach (CorridorSection line in Elements)
        {
            if (line.TryGetSectionSpan(dOffset, p, out loc1, out loc2))
                return true;
        }

        return false;
    }

    #region IGCXSection Members

    public IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptXsection, bool bUseBasePolylines)
    {
        // Only a query against this same section is answered, by handing the query point back
        // unchanged; any other section gives null.
        if (ptQuery == null || ptXsection == null)
            return null;
        else if (ptXsection == this)
            return ptQuery;

        return null;
    }

    #endregion

    #region IGCXSection Members


    public IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptXsection)
    {
        if (ptQuery == null || ptXsection == null)
            return null;
        else if (ptXsection == this)
            return ptQuery;

        return null;
    }

    #endregion

    public IGCPoint GetSimilarPoint(IGCPoint ptQuery)
    {
        if (ptQuery == null)
            return null;

        // All polylines are scanned. The same reference returns the query itself; otherwise a
        // vertex at zero distance with an equal name is the match, and the stored vertex is
        // returned instead of the query.
        foreach (CorridorSection pts in GetPolylines(uint.MaxValue))
        {
            int i;
            for (i = 0; i < pts.PointCount; ++i)
            {
                if (ptQuery == pts.GetPoint(i))
                    return ptQuery;

                if (NLMath.IsZeroDistance(((INLPointLocation)ptQuery).Location.Inverse(((INLPointLocation)pts.GetPoint(i)).Location)) &&
                    ptQuery.Name.Equals(pts.GetPoint(i).Name))
                {
                    return pts.GetPoint(i);
                }
            }
        }
        return null;
    }

    public IGCSegment GetSimilarSegment(IGCSegment segQuery, IGCXSection ptQueryXsection)
    {
        // No segment matching is done; this always returns null.
        return null;
    }

    #region IShapeAttributes members

    public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
    {
        // Attribute lookups return null for every request.
        get { return null; }
    }

    public override object this[ShapeAttribute attribute]
    {
        get { return null; }
    }

    #endregion


    public IGCXSection CreateGradeOffsetXSection(double dGradeOffset, ShapeOffsetType eType)
    {
        List<CorridorSection> newLines = new List<CorridorSection>();

        foreach (CorridorSection line in this.Elements)
        {
            // Each element is offset within XSectionPlane, and elements that give no result are
            // dropped. The survivors are wrapped in a MergedXSection tied to this section, or null
            // is returned when none survive.
            CorridorSection newLine = line.CreateOffsetCorridor(dGradeOffset, eType, this.XSectionPlane);

            if (newLine != null)
            {
                newLines.Add(newLine);
            }
        }

        if (newLines.Count > 0)
            return new MergedXSection(Document, this, newLines);
        else
            return null;
    }

    // private methods

    private double GetElevationAt(double dOffset)
    {
        // -9.99e+27 marks "no elevation". The loop keeps the first element whose InterpolateHeight
        // returns anything else, so element order decides which line wins where several overlap.
        // An empty Elements list returns the marker.
        double dElevation = -9.99e+27;   // use -9.99e+27 as the invalid value

        IXSectionPlane xsecPlane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

        foreach (CorridorSection line in this.Elements)
        {
            if ((dElevation = line.InterpolateHeight(dOffset, xsecPlane)) != -9.99e+27)
                break;
        }

        return dElevation;
    }

    #region IGCXSection Members


    public IGCSegment OffsetXSectionSegment(IGCSegment segment, double dOffset, ShapeOffsetType eType)
    {
        if (segment == null)
            return null;

        // Endpoints are projected into a plane built from the station and azimuth; any failed
        // mapping here or below makes the method return null.
        IXSectionPlane xSecPlane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

        NLLocation loc1;
        if (!xSecPlane.MapPointOntoXSection(((INLPointLocation)segment.Point1).Location, out loc1))
            return null;

        NLLocation loc2;
        if (!xSecPlane.MapPointOntoXSection(((INLPointLocation)segment.Point2).Location, out loc2))
            return null;

        SegmentBase segNew = null;
        // DeltaElevation applies loc.Offset(dOffset, 0.0, 1.0) to each section point before
        // mapping it back. The new second point carries the map distance between the two new
        // points, and the first carries 0.
        if (eType == ShapeOffsetType.DeltaElevation)
        {
            if (!xSecPlane.MapXSectionPtOntoMap(loc1.Offset(dOffset, 0.0, 1.0), out loc1))
                return null;
            if (!xSecPlane.MapXSectionPtOntoMap(loc2.Offset(dOffset, 0.0, 1.0), out loc2))
                return null;

            double inverse = loc1.Inverse(loc2);

            ShapePoint newPt1 = new ShapePoint(Document, loc1, segment.Point1.Name.ToString(), 0.0);
            ShapePoint newPt2 = new ShapePoint(Document, loc2, segment.Point2.Name.ToString(), inverse);

            segNew = new SegmentBase(newPt1, newPt2);
        }
        else
        {
            // Other types move both ends perpendicular to the segment. The azimuth always runs
            // from the lower-x end to the higher-x end, so the side that a positive dOffset moves
            // to does not depend on which endpoint is Point1.
            double dAz;
            if (loc1.x <= loc2.x)
                loc1.Inverse(loc2, out dAz);
            else
                loc2.Inverse(loc1, out dAz);

            NLLocation left = loc1.Traverse2D(dAz + Math.PI / 2.0, dOffset);

            // loc1 is reused to hold the mapped result after left has been built from it; loc2 is
            // still in section coordinates when right is built.
            if (!xSecPlane.MapXSectionPtOntoMap(left, out loc1))
                return null;

            NLLocation right = loc2.Traverse2D(dAz + Math.PI / 2.0, dOffset);

            if (!xSecPlane.MapXSectionPtOntoMap(right, out right))
                return null;

            // The stored distance is measured between the two mapped points.
            double inverse = loc1.Inverse(right);

            ShapePoint pt1 = new ShapePoint(Document, loc1, segment.Point1.Name.ToString(), 0.0);
            ShapePoint pt2 = new ShapePoint(Document, right, segment.Point2.Name.ToString(), inverse);

            segNew = new SegmentBase(pt1, pt2);
        }

        return segNew;
    }

    public IGCSegment OffsetXSectionSegment(IGCPoint point1, IGCPoint point2, double dOffset, ShapeOffsetType eType)
    {
        if ((point1 == null) || (point2 == null))
            return null;

        // Null points, or the same point passed twice, give no segment.
        if (point1 == point2)
            return null;

        IXSectionPlane xSecPlane = new CPBasedXSectionPlane(StationLoc, PlanAzimuth, false);

        NLLocation loc1;
        if (!xSecPlane.MapPointOntoXSection(((INLPointLocation)point1).Location, out loc1))
            return null;
        
        NLLocation loc2;
        if (!xSecPlane.MapPointOntoXSection(((INLPointLocation)point2).Location, out loc2))
            return null;

        double inverse;
        SegmentBase segNew = null;
        if (eType == ShapeOffsetType.DeltaElevation)
        {
            if (!xSecPlane.MapXSectionPtOntoMap(loc1.Offset(dOffset, 0.0, 1.0), out loc1))
                return null;
            if (!xSecPlane.MapXSectionPtOntoMap(loc2.Offset(dOffset, 0.0, 1.0), out loc2))
                return null;

            inverse = loc1.Inverse(loc2);

            ShapePoint newPt1 = new ShapePoint(Document, loc1, point1.Name.ToString(), 0.0); ;
            ShapePoint newPt2 = new ShapePoint(Document, loc2, point2.Name.ToString(), inverse);

            segNew = new SegmentBase(newPt1, newPt2);
        }
        else
        {
            double dAz;
            // Unlike the single-segment overload, the distance stored on the second point here is
            // measured between the original endpoints in section coordinates, by the same Inverse
            // call that yields the azimuth.
            inverse = loc1.x <= loc2.x ? loc1.Inverse(loc2, out dAz) : loc2.Inverse(loc1, out dAz);

            NLLocation left = loc1.Traverse2D(dAz + Math.PI / 2.0, dOffset);

            NLLocation right = loc2.Traverse2D(dAz + Math.PI / 2.0, dOffset);

            if (!xSecPlane.MapXSectionPtOntoMap(left, out left))
                return null;

            if (!xSecPlane.MapXSectionPtOntoMap(right, out right))
                return null;

            ShapePoint pt1 = new ShapePoint(Document, left, point1.Name.ToString(), 0.0);
            ShapePoint pt2 = new ShapePoint(Document, right, point2.Name.ToString(), inverse);

            segNew = new SegmentBase(pt1, pt2);
        }

        return segNew;
    }

    public double GetSegmentSlope(IGCSegment segment, double dXOrign, out double dSplitRight)
    {
        double tmp = -9.99e+27;

        dSplitRight = tmp;

        // A null segment returns the -9.99e+27 marker, with dSplitRight also left at the marker.
        if (segment == null)
            return -9.99e+27;

        return GetSegmentSlope(((INLPointLocation)segment.Point1).Location, ((INLPointLocation)segment.Point2).Location, dXOrign, out dSplitRight);
    }

    public double GetSegmentSlope(NLLocation segLoc1, NLLocation segLoc2, double dXOrign, out double dSplitRight)
    {
        double dtmp = -9.99e+27;
        dSplitRight = dtmp;
        if (!segLoc1.IsValid() || !segLoc2.IsValid())
            return -9.99e+27;

        NLLocation xsPoint1;
        // Uses the stored XSectionPlane, unlike the offset methods.
        if (!XSectionPlane.MapPointOntoXSection(segLoc1, out xsPoint1))
            return -9.99e+27;

        NLLocation xsPoint2;
        if (!XSectionPlane.MapPointOntoXSection(segLoc2, out xsPoint2))
            return -9.99e+27;

        // A segment with no horizontal extent in the section (same x at both ends) has no slope
        // and returns the marker.
        if (NLMath.IsSameDistance(xsPoint1.x, xsPoint2.x))
            return -9.99e+27;

        double dSlope = -9.99e+27;
        double dz;

        NLLocation left, right;

        if (xsPoint1.x <= xsPoint2.x)
        {
            left = xsPoint1;
            right = xsPoint2;
        }
        else
        {
            left = xsPoint2;
            right = xsPoint1;
        }

        // An x within 1e-6 of the centre is snapped to exactly 0, so the left-side test below
        // treats ends lying almost on the centre line as on it.
        if (left.x == 0.0 || Math.Abs(left.x)<1e-6)
            left = new NLLocation(0, left.y);

        if (right.x == 0.0 || Math.Abs(right.x) < 1e-6)
            right = new NLLocation(0, right.y);

        // When dXOrign splits the segment, dz is the height at dXOrign. dSlope is the left part's
        // slope negated so that it reads outward from the origin, and dSplitRight is the right
        // part's slope. Example: left (-4, 10), right (6, 15), dXOrign 0 gives dz = 12, dSlope =
        // -0.5 and dSplitRight = 0.5.
        if (left.x < dXOrign && right.x > dXOrign)
        {
            double dxOrign = dXOrign;
            dz = left.y + (dxOrign - left.x) * ((right.y - left.y) / (right.x - left.x));
            dSlope = -(dz - left.y) / (dxOrign - left.x);
            dSplitRight = ((right.y - dz) / (right.x - dxOrign));
        }
        else
        {
            // Otherwise the plain rise over run is used. It is negated when the segment lies
            // wholly left of x = 0 (0, not dXOrign), so slopes read outward from the centre.
            // Example: (-6, 10) to (-2, 12) gives 0.5, which is returned as -0.5, and dSplitRight
            // stays the marker.
            dSlope = (right.y - left.y) / (right.x - left.x);
            if (left.x < 0.0 && right.x <= 0.0)
                dSlope = -dSlope;
        }

        return dSlope;
    }

    public IXSectionSlope GetSimilarSlope(IXSectionSlope slope, IGCXSection ptXSection)
    {
        // No slope matching is done; this always returns null.
        return null;
    }

    #endregion
}
