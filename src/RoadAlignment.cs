/*
 * Exposes a road corridor as an alignment, deriving stationing, cross-sections and offset points
 * from the corridor held by the CorridorPolyline passed to Open and from the horizontal alignment
 * that corridor names by serial number. Open must run before most members, because it builds the
 * road info that station conversion, equations and formatting read; Close or Dispose drops it
 * again. Stepping along the road picks the nearer of the next polyline vertex and the next
 * interval multiple. Every location lookup ends in ComputeOffsetPt, which builds a fresh
 * cross-section at the station and reads a point from it. Where station equations exist, stations
 * are shown and parsed as a value followed by a colon and a zone number.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Converter.Formatters;
using Brimeto.SCS900.Data.VclData;

/*************************************************************************/
internal class RoadAlignment : ShapeObject, IDisposable, IGCAlignment
{
    /// <summary>
    /// Built in Open and cleared in Close. IsOpened, the station conversions and the custom string
    /// methods all test or read it, so it marks whether the alignment is open.
    /// </summary>
    private VclRoadInfo m_pVclRoadInfo;
    /// <summary>
    /// Step used by station navigation. Open and Close reset it to a fixed literal, and
    /// FindStationPoint and GetPreviousStation refuse to step when it equals kMissingValue or is
    /// zero.
    /// </summary>
    private double      m_dStationInterval;
    /// <summary>
    /// Boundary returns this field directly; Open and Close set it to null.
    /// </summary>
    private NLBoundary  m_BoundaryCache;
    /// <summary>
    /// Source of the corridor, vertex stations and points. It is set by Open and cleared by Close,
    /// after which members that dereference it fail.
    /// </summary>
    private CorridorPolyline m_PolyLineCache;
    /// <summary>
    /// Assigned by BuildCrossSections only when its list holds items; Open and Close clear it.
    /// </summary>
    private SectionCollection m_XSectionCollection; 

    private bool m_ShouldShowRoadXSections = false;
    public bool ShouldShowRoadXSections
    {
        get { return m_ShouldShowRoadXSections; }
        set { m_ShouldShowRoadXSections = value; }
    }
    public string Name
    {
        // Read from the road info, so Open must have run first; FullName returns the same value.
        get { return m_pVclRoadInfo.ActiveRoadName; }
    }
    public string FullName
    {
        get { return m_pVclRoadInfo.ActiveRoadName; }
    }
    public bool HasRoadwayObject
    {
        get      
        { 
            // False when the alignment is not open or when the road info has no corridor.
            return m_pVclRoadInfo == null || m_pVclRoadInfo.RoadwayObject == null ? false : true; 
        }
    }
    public CorridorPolyline Alignment
    {
        get 
        { 
            return m_PolyLineCache; 
        }
    }
    public SectionCollection CrossSections
    {
        get { return m_XSectionCollection; }
    }
    public IGCAlignment OffsetPolyline
    {
        get { return null; }
    }
    public void ReversePolyline()
    {
    }
    internal IVCLCorridor Corridor
    {
        get
        {
            // Dereferences the polyline cache, so this throws after Close.
            return m_PolyLineCache.Corridor;
        }
    }
    public IGCPolyline PolyLine
    {
        get { return m_PolyLineCache; }
    }
    public NLLocation GetOffsetLocToOriginal(double dStation, double dOffset)
    {
        // The angle from ComputeOffsetPt is dropped. On failure loc holds the invalid location
        // that ComputeOffsetPt assigns first, not null.
        NLLocation loc = null;
        double dAngle;
        ComputeOffsetPt(dStation, dOffset, out loc, out dAngle);
        return loc;
    }
    public override bool IsVisible()
    {
        return true;
    }
    public override NLBoundary Boundary
    {
        get { return m_BoundaryCache; }
    }
    public override double DistanceFrom(NLLocation loc)
    {
        // An alignment without a cached polyline reports double.MaxValue, the largest possible
        // distance.
        double dist = double.MaxValue;
        if (m_PolyLineCache != null)
        {
            dist = m_PolyLineCache.DistanceFrom(loc);
        }
        return dist;
    }
    public override object this[ShapeAttribute attribute]
    {
        get { return null; }
    }
    public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
    {
        get { return null; }
    }
    /*************************************************************************/
    public RoadAlignment(VclDocument doc)
        : base(doc)
    {
        // Nothing is read from the corridor here; Open must be called before the stationing or
        // cross-section members are used.
        m_PolyLineCache = null; 
        m_XSectionCollection = null;
        m_ShouldShowRoadXSections = false;
    }
    /*************************************************************************/
    private double Compute3DOffsetZ( IVCLManifestedTemplate rTemplate )
    {
        // Finds the elevation at offset zero. The first segment with a node at zero returns that
        // node's elevation, and the first segment whose Node1 is negative and Node2 positive
        // returns a linear interpolation. For example, Node1 at offset -2 with elevation 10 and
        // Node2 at offset 2 with elevation 12 give 11. A null template or no match returns
        // kMissingValue.
        if (rTemplate != null)
        {
            foreach (IVCLManifestedTemplateSegment manifestedSegment in rTemplate.Segments)
            {
                if (Brimeto.Notelib.NLMath.IsZeroDistance(manifestedSegment.Node1.Offset))
                {
                    return manifestedSegment.Node1.Elevation;
                }
                else if (Brimeto.Notelib.NLMath.IsZeroDistance(manifestedSegment.Node2.Offset))
                {
                    return manifestedSegment.Node2.Elevation;
                }
                else if ((manifestedSegment.Node1.Offset < 0) && (manifestedSegment.Node2.Offset > 0))
                {
                    //(A X2- B X1)/(X2 - X1) = offset
                    return Brimeto.Notelib.NLMath.LinearInterpolate(manifestedSegment.Node1.Offset, manifestedSegment.Node2.Offset,
                    0, manifestedSegment.Node1.Elevation, manifestedSegment.Node2.Elevation);
                }
            }
        }
        return NLConstants.kMissingValue;
    }
    private IVCLPolyseg ComputePolyline(IVCLCorridor rFrontEndCorridor)
    {
        // Resolves the corridor's horizontal alignment through the hosting project by serial
        // number. A serial number of zero or less, or a failed lookup, gives null.
        IVCLWorldView rWorldView = rFrontEndCorridor.Site;
        IVCLProject rProject = rWorldView.HostingProject;
        if (rFrontEndCorridor.HorizontalAlignmentSerialNumber > 0)
        {
            IVCLProfileView profile = rProject.Lookup(rFrontEndCorridor.HorizontalAlignmentSerialNumber);
            if (profile != null)
            {
                return profile.ComputePolySeg();
            }
        }
        return null;
    }
    private StationPoint CreateStartingStationPoint( IVCLTemplateBase templateObect )
    {
        IVCLTemplateBase tempBase = templateObect;
        // Returns null when there is no template or no manifested template. Otherwise the point
        // sits at the manifested template's center, at the template's station distance.
        if (tempBase == null || templateObect.ManifestedTemplate == null)
            return null;

        NLLocation ptLoc = new NLLocation(templateObect.ManifestedTemplate.Center.X, templateObect.ManifestedTemplate.Center.Y, templateObect.ManifestedTemplate.Center.Z);
        return new StationPoint(ptLoc, templateObect.StationDistance);
    }
    //*************************************************************************
    public void Dispose()
    {
        // Close returns at once when the alignment is already closed, so Dispose followed by the
        // finalizer clears the state only once.
        Close();
    }
    //*************************************************************************
    ~RoadAlignment()
    {
        // The finalizer only clears references held by this object.
        Close();
    }
    //*************************************************************************
    public bool Open(CorridorPolyline polyLine)
    {
        // The polyline must not be null, because its corridor and its start and end points are
        // read below.
        m_PolyLineCache = polyLine;
        // All state cached by an earlier Open is reset before the new road info is built.
        m_dStationInterval = -9.99E27;
        m_BoundaryCache = null;
        m_XSectionCollection = null;

        IVCLPolyseg poly = null;
        StationPoint startStationPoint = m_PolyLineCache.StartStationPoint;
        // When the polyline has no start point, the first node of the computed horizontal
        // alignment supplies both the location and the station.
        if (startStationPoint == null)
        {
            poly = ComputePolyline(m_PolyLineCache.Corridor);
            startStationPoint = new StationPoint(new NLLocation(poly.FirstNode.Point.X, poly.FirstNode.Point.Y, poly.FirstNode.Point.Z), poly.FirstNode.Station);
        }

        StationPoint endStationPoint = m_PolyLineCache.EndStationPoint;
        // A missing end point likewise comes from the last node. The alignment is computed again
        // here even when the start branch has already computed it.
        if (endStationPoint == null)
        {
            poly = ComputePolyline(m_PolyLineCache.Corridor);

            endStationPoint = new StationPoint(new NLLocation(poly.LastNode.Point.X, poly.LastNode.Point.Y, poly.LastNode.Point.Z), poly.LastNode.Station);
        }

        // The corridor is cast to IVCLModel3D to obtain the road name. The two true flags and both
        // station points go into the road info that station conversion and equation lookups read
        // later. The method always returns true.
        m_pVclRoadInfo = new VclRoadInfo(m_PolyLineCache.Corridor, ((IVCLModel3D)m_PolyLineCache.Corridor).Name, true, true, startStationPoint, endStationPoint);
        return true;
    }
    //*************************************************************************
    public bool Close()
    {
        // If we are already closed just return true
        if( m_pVclRoadInfo == null )
            return true;

        // Every cached field returns to the state Open starts from, so IsOpened reports false
        // until the next Open.
        m_pVclRoadInfo = null;
        m_BoundaryCache = null;
        m_PolyLineCache = null;
        m_dStationInterval = -9.99E27;
        m_XSectionCollection = null;
        return true;
    }
    //*************************************************************************
    public bool IsOpened()
    {
        return (m_pVclRoadInfo != null) ? true : false;
    }
    //*************************************************************************
    public bool BuildCrossSections()
    {
        // If we are not already opened just return false
        if (m_pVclRoadInfo == null)
            return false;

        List<CrossSection> sections = new List<CrossSection>();
        if (sections.Count > 0)
        {
            m_XSectionCollection = new SectionCollection(sections);
            return true;
        }
        return false;
    }
    //*************************************************************************
    public StationPoint StartStationPoint
    {
        // Needs Open. The road info holds the start and end points chosen there, taken either from
        // the polyline or from the horizontal alignment's first and last nodes.
        get { return m_pVclRoadInfo.StartStationPoint; }
    }
    //*************************************************************************
    public StationPoint EndStationPoint
    {
        get { return m_pVclRoadInfo.EndStationPoint; }
    }
    //*************************************************************************
    public StationPoint HalStartStationPoint
    {
        get { return null; }
    }
    //*************************************************************************
    public StationPoint HalEndStationPoint
    {
        get { return null; }
    }
    //*************************************************************************
    public double StationInterval
    {
        get
        {
            return m_dStationInterval; 
        }
        set
        {
            m_dStationInterval = value;
        }
    }
    //*************************************************************************
    public bool StationIntervalSet
    {
        // True for any value other than kMissingValue, including zero, although stepping also
        // refuses a zero interval.
        get { return (m_dStationInterval == NLConstants.kMissingValue) ? false : true; }
    }
    //*************************************************************************
    public StationPoint GetNextStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner)
    {
        // Forward step with corner jumping turned off.
        return FindStationPoint(currentStationPt, bUseOffsetPointForInCorner, false);
    }
    //*************************************************************************
    public StationPoint FindStationPoint(StationPoint currentStationPt, bool bUseOffsetPointForInCorner, bool bAllowJumpOverCorner)
    {
        // With no usable interval there is nothing to step by. The invalid station point is
        // returned here, while null is kept for a failed location lookup further down.
        if (m_dStationInterval == NLConstants.kMissingValue)
            return StationPoint.InvalidStationPoint;

        if (NLMath.IsZeroDistance(m_dStationInterval))
            return StationPoint.InvalidStationPoint;

        // There are two candidates: the next polyline vertex station and the next interval
        // multiple, and the nearer one wins. For example, from station 120 with a vertex at 130
        // and an interval result of 150, the step lands on 130.
        double nextStation = ComputeNextStation(currentStationPt.Station);
        double intervalStation = ComputeStationInterval(currentStationPt.Station);

        double outStation;
        // kMissingValue from ComputeNextStation means no vertex lies ahead, so only the interval
        // station is used.
        if (nextStation != NLConstants.kMissingValue && nextStation <= intervalStation)
            outStation = nextStation;
        else 
            outStation = intervalStation;

        NLLocation outLoc;
        double outAzimuth;
        // The location comes from a cross-section built at the chosen station, taken on the
        // centerline at offset 0.
        if (!( ComputeOffsetPt(outStation, 0, out outLoc, out outAzimuth) ))
            return null;

        return new StationPoint(outLoc, outStation);
    }
    //******************************************************************
    public bool GetFirstTemplateStation(ref StationPoint firstTemplateStationPt, ref string firstTemplateName)
    {
        return false;
    }
    //******************************************************************
    public bool GetPrevTemplateStation(StationPoint currentStationPt, ref StationPoint prevTemplateStationPt, ref string prevTemplateName)
    {
        return false;
    }
    //******************************************************************
    public bool GetNextTemplateStation(StationPoint currentStationPt, ref StationPoint nextTemplateStationPt, ref string nextTemplateName)
    {
        return false;
    }
    //*************************************************************************
    private double ComputeNextStation(double dStation)
    {
        // Scans the vertices from index 0 and returns the first station that exceeds dStation by
        // more than the station tolerance. A vertex within tolerance of dStation counts as the
        // current position and is passed over. kMissingValue means no such vertex was found.
        double dNextStation = NLConstants.kMissingValue;
        int index = 0;
        while (index < m_PolyLineCache.PointCount)
        {
            double dStationOut = m_PolyLineCache.GetStationAt(index);
            if (dStation > dStationOut)
            {
                index += 1;
            }
            else if (NLMath.IsZeroStationDistance(dStationOut - dStation))
            {
                index += 1;
            }
            else
            {
                dNextStation = dStationOut;
                break;
            }
        }
        return dNextStation;
    }
    //*************************************************************************
    private bool ConvertAlignmentStationToDistance( double dStation, out double dDistance, out int index )
    {
        // Passes dStation through the station table's DistanceToStation and returns the resulting
        // Value, with its UserZone as index. A break anywhere in the lookup chain, an undefined
        // station or an exception gives false, with dDistance 0 and index -1.
        index = -1;
        try{
        IVCLWorldView rWorldView = m_pVclRoadInfo.RoadwayObject.Site;
        if (rWorldView != null)
        {
            IVCLProject rProject = rWorldView.HostingProject;
            if (rProject != null)
            {
                IVCLProfileView profile = rProject.Lookup(m_pVclRoadInfo.RoadwayObject.HorizontalAlignmentSerialNumber);
                if (profile != null)
                {
                    IVCLHorizontalAlignment hAlignment = profile.HorizontalAlignment;
                    if (hAlignment != null)
                    {
                       IVCLStation rStation = hAlignment.StationTable.DistanceToStation( dStation );
                       if (rStation != null && !rStation.IsUndefined)
                       {
                          dDistance = rStation.Value;
                          index = rStation.UserZone;
                          return true;
                       }
                    }
                }
            }
        }
        }catch{}
        dDistance = 0;
        return false;
    }
    //*************************************************************************
    private bool ComputeDistanceStation( VclRoadInfo roadInfo, 
                                double station, int index, out double distance )
    {
        // Reverses the conversion above: it builds a station from the value and zone index and
        // maps it through StationToDistance. It returns false only when the corridor's horizontal
        // alignment serial number is not positive. The lookup reads the serial number from
        // m_pVclRoadInfo rather than from the roadInfo argument.
        IVCLCorridor rFrontEndCorridor = roadInfo.RoadwayObject;
        distance = 0;

        IVCLWorldView rWorldView = rFrontEndCorridor.Site;
        IVCLProject rProject = rWorldView.HostingProject;
        if (rFrontEndCorridor.HorizontalAlignmentSerialNumber > 0)
        {
            IVCLProfileView rProfileView = rProject.Lookup(m_pVclRoadInfo.RoadwayObject.HorizontalAlignmentSerialNumber);
            IVCLHorizontalAlignment rProfile = rProfileView.HorizontalAlignment;
            IVCLStationEquationTable rStationEquations = rProfile.StationTable;
            IVCLStation rStation = rProfile.CreateStation(station, index);
            distance = rStationEquations.StationToDistance(rStation);
            return true;
        }
        return false;
    }
    //*************************************************************************
    private double ComputeStationInterval( double dStation )
    {
        // Finds the next interval multiple after dStation. The work is done on the converted value
        // within its zone, and the result is then mapped back.
        double dDistance = NLConstants.kMissingValue;
        int index = -1;
        if (!ConvertAlignmentStationToDistance( dStation, out dDistance, out index ))
            return dStation;

        // Rounds up to the next interval multiple. For example, 125 with an interval of 50 gives
        // floor 2, then 3, so 150. If the result lies within tolerance of the input, as when
        // 99.9999999 rounds up to 100, one more interval is added to give 150, so the step still
        // moves ahead.
        double dFloor = Math.Floor(dDistance/m_dStationInterval);
        double dStationOut = (++dFloor) * m_dStationInterval;
        if (NLMath.IsZeroStationDistance(dStationOut - dDistance))
            dStationOut = (++dFloor) * m_dStationInterval;

        double dOutStationTemp = dStation;
        // The multiple is mapped back within the same zone, and when that succeeds it is the
        // answer.
        if (ComputeDistanceStation( m_pVclRoadInfo, dStationOut, index, out dOutStationTemp ))
            return dOutStationTemp;

        // Fallback: read the equation before this zone, convert its ahead station in the next
        // zone, and recurse from just past it. An equation index out of range or a failed lookup
        // returns the input unchanged, which FindStationPoint then uses as the interval candidate.
        int iEquation = index - 1;
        if (iEquation >= GetNumberOfStationEquations())
            return dStation;

        double dBackStation = NLConstants.kMissingValue;
        double dAheadStation = NLConstants.kMissingValue;
        if (!(GetStationEquation(iEquation, ref dBackStation, ref dAheadStation)))
            return dStation;

        double dAheadStationTemp = NLConstants.kMissingValue;
        if (!(ComputeDistanceStation( m_pVclRoadInfo, dAheadStation, index + 1, out dAheadStationTemp )))
            return dStation;
        return ComputeStationInterval(dAheadStationTemp + 0.01); // add 0.01 because the exact equation stations are the same station (back station)
    }
    //*************************************************************************
    public StationPoint GetPreviousStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner)
    {
        // Mirrors FindStationPoint in the backward direction, with the same interval checks.
        if (m_dStationInterval == NLConstants.kMissingValue)
            return StationPoint.InvalidStationPoint;

        if (NLMath.IsZeroDistance(m_dStationInterval))
            return StationPoint.InvalidStationPoint;

        // The later of the previous vertex and the previous interval multiple wins. For example,
        // from 120 with a vertex at 110 and an interval result of 100, the step lands on 110.
        double prevStation = ComputePreviousStation(currentStationPt.Station);
        double intervalStation = ComputePreviousStationInterval(currentStationPt.Station);

        double outStation;
        if (prevStation != NLConstants.kMissingValue && prevStation >= intervalStation)
            outStation = prevStation;
        else
            outStation = intervalStation;

        NLLocation outLoc;
        double outAzimuth;
        if (!(ComputeOffsetPt(outStation, 0, out outLoc, out outAzimuth)))
            return null;

        return new StationPoint(outLoc, outStation);
    }
    //*************************************************************************
    private double ComputePreviousStation(double dStation )
    {
        // Scans from the last vertex backward and returns the first station that lies below
        // dStation by more than the tolerance. It returns kMissingValue when no vertex lies
        // behind.
        double dPrevStation = NLConstants.kMissingValue;
        int i = m_PolyLineCache.PointCount - 1;
        while (i >= 0)
        {
            double dStationOut = m_PolyLineCache.GetStationAt(i);
            if (dStation < dStationOut)
                i--;
            else if (NLMath.IsZeroStationDistance(dStationOut - dStation))
                i--;
            else
            {
                dPrevStation = dStationOut;
                break;
            }
        }
        return dPrevStation;

    }
    //*************************************************************************
    private double ComputePreviousStationInterval(double dStation)
    {
        double dDistance = NLConstants.kMissingValue;
        int index = -1;
        if (!ConvertAlignmentStationToDistance(dStation, out dDistance, out index))
            return dStation;

        // Ceiling, then one step back, gives the previous multiple: 125 over an interval of 50
        // gives 3, then 2, so 100. An exact multiple such as 100 gives 2, then 1, so 50. The
        // tolerance check covers values just past a multiple: 100.0000001 first yields 100 and
        // then moves on to 50.
        double dFloor = Math.Ceiling(dDistance/m_dStationInterval);
        double dStationOut = (--dFloor) * m_dStationInterval;
        if (NLMath.IsZeroStationDistance(dStationOut - dDistance))
            dStationOut = (--dFloor)*m_dStationInterval;

        double dOutStationTemp = dStation;
        if (ComputeDistanceStation(m_pVclRoadInfo, dStationOut, index, out dOutStationTemp))
            return dOutStationTemp;

        // The fallback reads equation index - 2 and converts its back station in zone index - 1
        // before recursing from just below it. Zones below 2 have no earlier equation, so they
        // return the input.
        int iEquation = index - 2;
        if (iEquation < 0)
            return dStation;

        double dBackStation = NLConstants.kMissingValue;
        double dAheadStation = NLConstants.kMissingValue;
        if (!(GetStationEquation(iEquation, ref dBackStation, ref dAheadStation)))
            return dStation;

        double dBackStationTemp = NLConstants.kMissingValue;
        if (!(ComputeDistanceStation(m_pVclRoadInfo, dBackStation, index - 1, out dBackStationTemp)))
            return dStation;
        return ComputePreviousStationInterval(dBackStationTemp - 0.01); // subtract 0.01 because the exact equation stations are the same station (back station)
    }
    //*******************************************************************
    public NLLocation ConvertPlanCoordsToXS(double dStation, NLLocation mapLoc)
    {
        // A station point with no location is enough, because GetOffsetLoc reads only the station.
        // The centerline point and azimuth of the cross-section at that station define the plane
        // that the plan point is projected onto.
        NLLocation outXSPt = NLLocation.GetInvalidLoc();
        if (GetOffsetLoc(new StationPoint((NLLocation)null, dStation), 0, out NLLocation loc, out double dAzimuth) == false)
            return null;

        IXSectionPlane pPlaneObject = new CPBasedXSectionPlane(loc, dAzimuth, false);
        if (pPlaneObject.MapPointOntoXSection(mapLoc, out NLLocation outLoc) == true)
            return outLoc;
        else
            return null; // Plan coordinates are too far from the xsection
    }
    //*******************************************************************
    public NLLocation ConvertXSCoordsToPlan(double dStation, NLLocation xLoc)
    {
        NLLocation outPlanPt = NLLocation.GetInvalidLoc();
        // Uses the same plane as ConvertPlanCoordsToXS in the other direction, turning an offset
        // and elevation pair back into plan coordinates.
        if (GetOffsetLoc(new StationPoint((NLLocation)null, dStation), 0, out NLLocation loc, out double dAzimuth) == false)
            return null;

        IXSectionPlane pPlaneObject = new CPBasedXSectionPlane(loc, dAzimuth, false);
        if (pPlaneObject.MapXSectionPtOntoMap(xLoc, out NLLocation outLoc) == true)
            return outLoc;
        else
            return null;
    }
    //*************************************************************************
    public bool IsTangentPointStation(StationPoint stationPt)
    {
        return false;
    }
    //*************************************************************************
    public bool IsCorner(StationPoint stationPt, out CornerType eCornerType)
    {
        // Corners are never reported, and the corner type is set to its zero value.
        eCornerType = 0;
        return false;
    }
    //*************************************************************************
    public bool IsCorner(double dStation, out double dAzimuth1, out double dAzimuth2, out CornerType eCornerType)
    {
        dAzimuth1 = NLConstants.kMissingValue;
        eCornerType = 0;
        dAzimuth2 = (NLConstants.kMissingValue);
        return false;
    }
    //*************************************************************************
    public bool IsSlopeCorner(StationPoint stationPt, SlopeDirectionType slopeDirection, out SlopeCorner slopeCorner)
    {
        slopeCorner = null;
        return false;
    }
    //*************************************************************************
    public bool GetOffsetLoc(StationPoint stationPt, double dOffset, out NLLocation offsetStationPt, out double dXSectionAngle)
    {
        // Only the station of stationPt is used; its location is ignored.
        return ComputeOffsetPt(stationPt.Station, dOffset, out offsetStationPt, out dXSectionAngle);
    }
    /*************************************************************************
    The azimuth is undefined here, so this function always returns true and
    sets dXSectionAngle to NLConstants.kMissingValue.                         */
    public bool GetStationAzimuth( double dStation, out double dXSectionAngle )
    {
        dXSectionAngle = NLConstants.kMissingValue;
        return true;
    }
    //*************************************************************************
    protected CrossSection BuildCrossSection(double dAlongStation)
    {
       // Builds a cross-section at dAlongStation from the corridor's manifested template. The
       // plane is centered on the template center and turned from the alignment tangent. Each
       // template segment in the active level becomes a CorridorSection with a marker for each
       // node. A null corridor, alignment or template, a station off the alignment, or a failed
       // mapping gives null.
       IVCLCorridor corridor = m_PolyLineCache.Corridor;
       if (corridor == null) 
          return null;

       IVCLPolyseg hAlignment = ComputePolyline(m_PolyLineCache.Corridor);
       if (hAlignment == null)
          return null;

       IVCLManifestedTemplate templ = m_PolyLineCache.Corridor.ManifestedTemplate(dAlongStation);
       if (templ == null) 
          return null;

       IVCLSegment hseg;
       double stArg;
       IVCLPoint3D hptArg;
       IVCLVector3D tpVector;
       if (!hAlignment.FindPointFromStation(dAlongStation, out hseg, out stArg,
          out hptArg, out tpVector))
          return null;

       // The section angle is a quarter turn less than the tangent angle. Adding 2π keeps the
       // argument positive before normalizing, so a tangent angle of 0 gives 3π/2.
       double dAngle = NLMath.Mod2PI(2 * Math.PI + tpVector.Angle - Math.PI / 2);
       IXSectionPlane pPlaneObject = new CPBasedXSectionPlane(new NLLocation( templ.Center.X, templ.Center.Y, templ.Center.Z), dAngle, false);
       // prevNodeLoc and secondLoc carry the previous segment's second node, in section
       // coordinates and plan coordinates respectively, so a shared node is mapped only once.
       NLLocation prevNodeLoc = null, secondLoc = null;
       List<CorridorSection> points = new List<CorridorSection>();

       // Iterate over each segment's node and place its virtual template
       // in the proper location.
       foreach (IVCLManifestedTemplateSegment tempSeg in templ.Segments)
       {
          // check for level opening
          if (!tempSeg.IsMemberOfLevel(m_PolyLineCache.Corridor.ActiveLevelId))
             continue;

          // The node's offset and elevation serve as the section's horizontal and vertical
          // coordinates.
          NLLocation nLoc = new NLLocation( tempSeg.Node1.Offset, tempSeg.Node1.Elevation );
          NLLocation planLoc = secondLoc;
          // When Node1 equals the previous Node2 in 2D, the plan location already computed for it
          // is reused. Otherwise it is mapped again, and a failure abandons the whole section.
          if (prevNodeLoc == null || !prevNodeLoc.IsEqual2d(nLoc))
          {
             if( !pPlaneObject.MapXSectionPtOntoMap(nLoc, out planLoc ) )
                return null;
          }

          // Each marker carries the node's template label and the station. Node1 starts a new
          // CorridorSection and Node2 is appended to it, so each CorridorSection comes from one
          // template segment.
          HiddenPoint oNodeMarker = new HiddenPoint((VclDocument)OwnerDocument, planLoc, tempSeg.Node1.VirtualNode.TemplateLabel, dAlongStation, false);
          CorridorSection rCurrentPoints = new CorridorSection(Document, m_PolyLineCache.Corridor, oNodeMarker);
          prevNodeLoc = new NLLocation( tempSeg.Node2.Offset, tempSeg.Node2.Elevation );

          if( !pPlaneObject.MapXSectionPtOntoMap(prevNodeLoc, out secondLoc) )
             return null;
          HiddenPoint node2Marker = new HiddenPoint((VclDocument)OwnerDocument, secondLoc, tempSeg.Node2.VirtualNode.TemplateLabel, dAlongStation, false);
          rCurrentPoints.AppendSegment(node2Marker);
          points.Add(rCurrentPoints);
       }
       // The center, angle and plane used to map the nodes are stored in the result, together with
       // one entry per included segment.
       return new CrossSection(Document, dAlongStation, new NLLocation(templ.Center.X, templ.Center.Y, templ.Center.Z), dAngle, pPlaneObject, points);

    }
    /*************************************************************************/
    private bool GetXSectionRow(VclRoadInfo oRoadInfo, double dAlongStation, int iUserZone, out CrossSection rXSectionRow)
    {
        // oRoadInfo and iUserZone are not read. The row is rebuilt from the corridor on every
        // call, with no caching.
        rXSectionRow = BuildCrossSection(dAlongStation);
        if (rXSectionRow == null)
            return false;
        return true;
    }

    /*************************************************************************/
    private bool ComputeOffsetPt(double dStation, double dOffset, out NLLocation outPt, out double dXSectionAngle)
    {
        // The invalid location and the missing angle are set first, so callers see them when no
        // section can be built.
        outPt = NLLocation.GetInvalidLoc();
        dXSectionAngle = NLConstants.kMissingValue;
        CrossSection row;
        // Every call builds a new cross-section through BuildCrossSection, so each station step
        // and each offset query pays for one build.
        if (!(FindXSection(m_pVclRoadInfo, dStation, out row)))
            return false;

        // The offset is taken along the section plane, and that section's plan azimuth is returned
        // as the cross-section angle.
        outPt = row.GetOffsetLoc(dOffset);
        dXSectionAngle = row.PlanAzimuth;

        return true;
    }
    /*************************************************************************/
    public bool GetStationOffsetOfPoint(NLLocation loc, out StationPoint stationPt, out double dOffset, bool bAllowPastLineEnds)
    {
        // Projects the point onto the horizontal alignment in plan, passing the elevation as
        // kMissingValue. It reports the station of the foot point and a signed offset.
        stationPt = StationPoint.InvalidStationPoint;
        dOffset = NLConstants.kMissingValue;
        IVCLWorldView rWorldView = m_PolyLineCache.Corridor.Site;
        if (rWorldView == null)
            return false;

        IVCLPolyseg hAlignment = ComputePolyline(m_PolyLineCache.Corridor);
        if (hAlignment == null)
            return false;

        NLLocation ptLoc = NLLocation.GetInvalidLoc();
        double dStat = NLConstants.kMissingValue;
        IVCLSegment seg;
        double dOffsetT;
        IVCLPoint3D pt;
        IVCLVector3D vec;
        VCLSide side;
        if (hAlignment.FindPointFromPoint((hAlignment.CreatePoint(loc.x, loc.y, NLConstants.kMissingValue)), out seg, out dOffsetT, out pt, out dStat, out vec, out dOffset, out side) == false)
            return false;

        if (!(bAllowPastLineEnds))
        {
            // Unless past-end results are allowed, a projection whose station falls before the
            // first node or after the last node is rejected.
            if ((dStat < hAlignment.FirstNode.Station) || (dStat > hAlignment.LastNode.Station))
                return false;
        }
 
        ptLoc = new NLLocation(pt.X, pt.Y, pt.Z);
      
        if (ptLoc.IsValid())
        {
            // Points on the left side come back with a negative offset and points on the right
            // with a positive one; a point 3 units to the left reports -3.
            if (side == VCLSide.vcsLeftSide)
                dOffset = -dOffset;
            stationPt = new StationPoint(ptLoc, dStat);
            return true;
        }
        return false;
    }
    /*************************************************************************/
    private bool IsXSectionValid(VclRoadInfo oRoadInfo, ref CrossSection oXSectionRow)
    {
        return true;
    }

    /*************************************************************************/
    private bool GetXSection(VclRoadInfo oRoadInfo, double dStation, out CrossSection rXSectionRow)
    {
        // The conversion acts only as a gate: its value and zone are passed on, but the row is
        // built from the original dStation. IsXSectionValid accepts every row, so this gives the
        // same result as FindXSection.
        rXSectionRow = null;
        double dAlongStation = NLConstants.kMissingValue;
        int index = -1;
        if (!ConvertAlignmentStationToDistance(dStation, out dAlongStation, out index))
            return false;

        if (!GetXSectionRow(oRoadInfo, dStation, index, out rXSectionRow))
            return false;
        
        if (!IsXSectionValid(oRoadInfo, ref rXSectionRow))
            return false;
        return true;
    }

    /*************************************************************************/
    private bool FindXSection(VclRoadInfo oRoadInfo, double dStation, out CrossSection rXSectionRow)
    {
        // Applies the same conversion gate and build as GetXSection, without the validity step.
        rXSectionRow = null;
        double dAlongStation = NLConstants.kMissingValue;
        int index = -1;
        if (!ConvertAlignmentStationToDistance(dStation, out dAlongStation, out index))
            return false;

        if (!GetXSectionRow(oRoadInfo, dStation, index, out rXSectionRow))
            return false;
        return true;
    }

    //*************************************************************************
    public IGCXSection GetXSection(StationPoint stationPt)
    {
        CrossSection rXSectionRow;
        // Returns null rather than throwing when the station cannot be converted or no section can
        // be built.
        if (!GetXSection(m_pVclRoadInfo, stationPt.Station, out rXSectionRow))
            return null;
        return rXSectionRow;
    }
    //*************************************************************************
    public IGCXSection GetXSection(StationPoint stationPt, bool bIncludeSlopes)
    {
        if (bIncludeSlopes == false)
            return GetXSection(stationPt);

        CrossSection rXSectionRow;
        if (!FindXSection(m_pVclRoadInfo, stationPt.Station, out rXSectionRow))
            return null;
        return rXSectionRow;
    }
    //*************************************************************************
    public double GetSurfaceGradeFromXSection(NLLocation loc, double dSubgrade, ShapeOffsetType subgradeType)
    {
        return NLConstants.kMissingValue;
    }
    //*************************************************************************
    public NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, object formatUnit)
    {
        // Plain formatting is used when the alignment is closed, has no station equations, or the
        // station is missing. Otherwise the converted value is formatted and followed by a colon
        // and its zone, so a value in zone 2 ends in ':2'. formatUnit must be a StationFormats
        // value, because it is cast directly.
        if (m_pVclRoadInfo == null || !m_pVclRoadInfo.HasStationEquations() || ( dStation == NLConstants.kMissingValue))
            return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);

        if (!ConvertAlignmentStationToDistance(dStation, out double dDistance, out int index))
            return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
        string sFormattedStation = FormatX.FormatPlainStation(dDistance, forEdit, (StationFormats)formatUnit).ToString();
        return NLSmartString.FromFixedText(sFormattedStation + ':' + index.ToString());
	}
    //*************************************************************************
    public NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, int precision, object formatUnit)
    {
        // Takes the same path as the overload above.
        if (m_pVclRoadInfo == null || !m_pVclRoadInfo.HasStationEquations() || (dStation == NLConstants.kMissingValue))
            return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
        if (!ConvertAlignmentStationToDistance(dStation, out double dDistance, out int index))
            return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);

        string sFormattedStation = (FormatX.FormatPlainStation(dDistance, forEdit, (StationFormats)formatUnit)).ToString();
        return NLSmartString.FromFixedText(sFormattedStation + ':' + index.ToString());
    }
	//*************************************************************************
	public double FromCustomString(string sFrom, object formatUnit)
	{
		// Parses text in the form ToCustomString writes. Without a colon the zone defaults to 1.
		// With a colon, everything after the first colon must parse as an integer zone and the
		// part before it is the station, so 'S:3' splits into 'S' and zone 3.
		string sStationEntry;
		int index = 1;
		string sEquationEntry = "";
		if (m_pVclRoadInfo == null)
			return NLConstants.kMissingValue;

		int indxPlace = sFrom.IndexOf(':'); //second index sign

		sStationEntry = sFrom;
		if( indxPlace >= 0 )
		{
            sEquationEntry = sFrom.Substring(indxPlace + 1);
            if (!int.TryParse(sEquationEntry, out index))
                return NLConstants.kMissingValue;
            sStationEntry = sFrom.Substring(0, sFrom.Length - (sEquationEntry.Length + 1));
		}

        // Zone 0 is rejected, because zone numbering starts at 1.
        if (index == 0)
            return NLConstants.kMissingValue;

        if (FormatX.ParsePlainStation(sStationEntry, (StationFormats)formatUnit, out double dStation) == false)
            return NLConstants.kMissingValue;

        // First zone needs no equations
        if (index == 1)
            return dStation;
            
        // Re-intepret for equations
        if (!m_pVclRoadInfo.HasStationEquations())
            return NLConstants.kMissingValue;

        // Other zones need station equations and are mapped through ComputeDistanceStation with
        // the parsed zone.
        if (!(ComputeDistanceStation( m_pVclRoadInfo, dStation, index, out double dDist )))
           return NLConstants.kMissingValue;
	
		return dDist;
	}
    /******************************************************************************
    Get number of station equations in current alignment.                     */
    public int GetNumberOfStationEquations()
    {
        // Delegates to the road info, so Open must have run first.
        return m_pVclRoadInfo.GetNumberOfStationEquations();
    }
    /***************************************************************************
    Get Next Index Back Station Ahead Station.                                */
    public bool GetStationEquation(int ndx, ref double backStation, ref double aheadStation)
    {
        // ndx is passed straight through. The backward and forward interval fallbacks call this
        // with the zone minus two or minus one.
        return m_pVclRoadInfo.GetStationEquation(ndx, ref backStation, ref aheadStation);
    }
   public bool IsXSectionDefined
   {
       get { return true; }
   }
   public bool IsElevationDefined
   {
       get { return true; }
   }

    //*******************************************************************
   public long XSectionLinesNum
   {
       get { return 0; }
   }
    //*******************************************************************
   public List<SCS900Polyline> GetXSectionLines()
   {
       return null; 
   }
    //*******************************************************************
   public Dictionary<StationPoint, AlignmentPointType> GetTangentStations()
    {
        // Collects one Main entry for each run of consecutive vertices whose stations are equal
        // within tolerance, keeping the first vertex of each run. For example, stations 0, 0 and
        // 50 give entries at 0 and 50.
        Dictionary<StationPoint, AlignmentPointType> mTangentStations =
                                new Dictionary<StationPoint, AlignmentPointType>();

        double oldStation = NLConstants.kMissingValue;
        int index = 0;
        while (index < m_PolyLineCache.PointCount)
        {
            double tempStation = m_PolyLineCache.GetStationAt(index);
            // The point must implement INLPointLocation, because its location is read through that
            // cast.
            IGCPoint gcPoint = m_PolyLineCache.FindPoint(index);

            // add the first point and every point whose station differs from the previous one
            if (NLConstants.IsMissingValue(oldStation) || !NLMath.IsZeroStationDistance(oldStation - tempStation))
            {
                mTangentStations.Add(
                    new StationPoint(((INLPointLocation)gcPoint).Location, tempStation), 
                    AlignmentPointType.Main
                    );
                // oldStation tracks the last added station, so only consecutive duplicates are
                // merged.
                oldStation = tempStation;
            }
            index++;
        }

        return mTangentStations;
    }
}
