// Stand-in for the field program's framework (Brimeto.SCS900.Framework.Data). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Notelib;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.SCS900.Framework.Data
{
    public enum LoggingLevels
    {
        Debug,
        Info,
        Information = Info,
        Warning,
        Error,
        ERROR = Error,
    }

    public interface IApplicationLogger
    {
        bool IsLevelEnabled(LoggingLevels level);
        void Log(LoggingLevels level, object message);
        void Log(LoggingLevels level, object message, Exception e);
        void LogFormatted(LoggingLevels level, string formattedMessage, params object[] values);
    }

    /// <summary>The side of a line, with the same values 0..9 as Brimeto.Vce.Geometry.Side.</summary>
    public enum VCLSide
    {
        CENTER = 0,
        VCLSide_Left = 1,
        vcsLeftSide = VCLSide_Left,
        VCLSide_Right = 2,
    }

    public enum SupportedNetworkType
    {
        Gravity,
        Pressurized,
        Cable,
        Unknown,
    }

    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }

        public override bool Equals(object obj)
        {
            Tuple<T1, T2> other = obj as Tuple<T1, T2>;
            return other != null && Equals(Item1, other.Item1) && Equals(Item2, other.Item2);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Item1, Item2);
        }
    }

    public class Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }

        public T3 Item3 { get; }

        public override bool Equals(object obj)
        {
            Tuple<T1, T2, T3> other = obj as Tuple<T1, T2, T3>;
            return other != null && Equals(Item1, other.Item1) && Equals(Item2, other.Item2) && Equals(Item3, other.Item3);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Item1, Item2, Item3);
        }
    }

    public enum VCLType
    {
        NONE,
        ACSS,
        LINE,
        ARC,
        CLOTHOID,
        PAR,
        VERTICAL_CC,
        C_SPLINE,
    }

    public enum PolylineType
    {
        HorizontalAlignment,
        CorridorLine,
        UtilityLine,
        kCompound,
    }

    public enum SourceFileType
    {
        BrimetoSurveyProcessing,
    }

    public enum SegmentType
    {
        NLLine,
        NLCircularArc,
    }

    public enum ShapeOffsetType
    {
        DeltaElevation,
        kOffsetFromPlane,
    }

    public enum GCDocumentType
    {
        GCDocType_VCL,
    }

    [Flags]
    public enum SupportedUtilityLineType
    {
        Circular = 1,
        Rectangular = 2,
        UserDefined = 4,
        Unsupported = 8,
    }

    public enum SupportedUtilityNodeType
    {
        Fitting,
        Headwall,
        Manhole,
        ManholeEccentric,
        JunctionBox,
        Unknown,
    }

    /// <summary>Numbered from 1, so that a value made without a sub-type reads 0.</summary>
    public enum DesignValueSubTypes
    {
        Crown = 1,
        Invert,
        Flowline,
        SlopeRatio,
        SlopePercent,
        DseInvert,
        DseRim,
        DseHorizontal,
        DseWidth,
    }

    /// <summary>What a DesignValue holds.</summary>
    public enum DesignValueTypes
    {
        Text,
        Color,
        Distance,
        Grade,
        Elevation,
        NE,
        Length,
        Width,
        Bearing,
        Diameter,
        Unrecognized,
    }

    public enum AlignmentPointType
    {
        Main,
    }

    public enum CornerType
    {
    }

    public enum SlopeDirectionType
    {
    }

    public enum jobDataGroup
    {
        DG_INSPECTION_DESIGN,
    }

    public enum jobInspectionResultType
    {
        INSPECTION_PASSED,
        INSPECTION_FAILED,
        INSPECTION_UNKNOWN,
    }

    public enum jobInspectionMeasureType
    {
        FACILITY_POINT,
        SHELF_BRACKET,
        INVESTIGATION_HOLE,
        UNKNOWN,
    }

    public enum jobPointRecType
    {
        REC_CONTROL_ASSOCIATED,
    }

    public enum jobPrecisionType
    {
        PREC_UNKNOWN,
    }

    public enum jobPointSubType
    {
        SUBTYPE_UNINITIALISED,
    }

    public struct JOB_VCL_OBJ_REF
    {
        public Guid gObject;
        public Guid gProject;
    }

    public struct JOB_LINKED_RESULT_ID
    {
        public Guid gInspectionID;
    }

    public struct JOB_INSPECTION_ID
    {
        public Guid gInspectionID;
    }

    public struct JOB_INSPECTION_RESULT_GROUP
    {
        public Guid gSyncId;
        public jobInspectionResultType eInspectionResult;
        public string wzNote;
        public string wzPhotos;
    }

    public struct JOB_INSPECTION_INFO
    {
        public Guid gInspectionDesignPointID;
        public jobInspectionMeasureType eInspectionMeasurementType;
    }

    public struct JOB_POINT_RECORD_TYPE
    {
        public jobPointRecType ePointRecType;
        public jobPrecisionType ePointPrecisionType;
        public jobPointSubType ePointRecSubType;
    }

    public static class ColorHelper
    {
        /// <summary>Opaque black as an ARGB value.</summary>
        public const int BlackColor = unchecked((int)0xFF000000);
    }

    /// <summary>The key of one attribute of a shape; keys are compared by reference.</summary>
    public class ShapeAttribute
    {
        public ShapeAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class PointAttributes
    {
        public static readonly ShapeAttribute Description = new ShapeAttribute(nameof(Description));
        public static readonly ShapeAttribute Name = new ShapeAttribute(nameof(Name));
        public static readonly ShapeAttribute VclDesignRef = new ShapeAttribute(nameof(VclDesignRef));
        public static readonly ShapeAttribute LinkedResultID = new ShapeAttribute(nameof(LinkedResultID));
        public static readonly ShapeAttribute InspectionID = new ShapeAttribute(nameof(InspectionID));
        public static readonly ShapeAttribute DataGroup = new ShapeAttribute(nameof(DataGroup));
        public static readonly ShapeAttribute RecordType = new ShapeAttribute(nameof(RecordType));
        public static readonly ShapeAttribute InspectionResultGroup = new ShapeAttribute(nameof(InspectionResultGroup));
        public static readonly ShapeAttribute InspectionInfo = new ShapeAttribute(nameof(InspectionInfo));
    }

    public static class PolylineAttributes
    {
        public static readonly ShapeAttribute Description = new ShapeAttribute(nameof(Description));
    }

    public interface IShapeAttributeMap
    {
        object this[ShapeAttribute attribute] { get; set; }
    }

    public class ShapeAttributeMap : IShapeAttributeMap
    {
        private readonly Dictionary<ShapeAttribute, object> values = new Dictionary<ShapeAttribute, object>();

        public object this[ShapeAttribute attribute]
        {
            get { return values.TryGetValue(attribute, out object value) ? value : null; }
            set { values[attribute] = value; }
        }
    }

    /// <summary>A design value of an inspection criterion, as the criterion made it.</summary>
    public struct DesignValue
    {
        public DesignValueTypes Type { get; private set; }

        public DesignValueSubTypes DesignValueSubType { get; private set; }

        /// <summary>The number; for an NE value, the northing.</summary>
        public double AsDouble { get; private set; }

        /// <summary>The easting of an NE value.</summary>
        public double Easting { get; private set; }

        public string Text { get; private set; }

        public Color Color { get; private set; }

        public NLLocation DesignLocation { get; private set; }

        public double? Tolerance { get; private set; }

        public static DesignValue CreateTextValue(string text)
        {
            return new DesignValue { Type = DesignValueTypes.Text, Text = text };
        }

        public static DesignValue CreateUnrecognizedValue(string text)
        {
            return new DesignValue { Type = DesignValueTypes.Unrecognized, Text = text };
        }

        public static DesignValue CreateColorValue(Color color)
        {
            return new DesignValue { Type = DesignValueTypes.Color, Color = color };
        }

        public static DesignValue CreateDistanceValue(double value, double? tolerance)
        {
            return new DesignValue { Type = DesignValueTypes.Distance, AsDouble = value, Tolerance = tolerance };
        }

        public static DesignValue CreateDistanceValue(DesignValueSubTypes subType, double value, double? tolerance)
        {
            return Create(DesignValueTypes.Distance, subType, value, null, tolerance);
        }

        public static DesignValue CreateLengthValue(DesignValueSubTypes subType, double value, double? tolerance)
        {
            return Create(DesignValueTypes.Length, subType, value, null, tolerance);
        }

        public static DesignValue CreateWidthValue(DesignValueSubTypes subType, double value, double? tolerance)
        {
            return Create(DesignValueTypes.Width, subType, value, null, tolerance);
        }

        public static DesignValue CreateBearingValue(DesignValueSubTypes subType, double value, double? tolerance)
        {
            return Create(DesignValueTypes.Bearing, subType, value, null, tolerance);
        }

        public static DesignValue CreateDiameterValue(DesignValueSubTypes subType, double value, double? tolerance)
        {
            return Create(DesignValueTypes.Diameter, subType, value, null, tolerance);
        }

        public static DesignValue CreateElevationValue(DesignValueSubTypes subType, double value, NLLocation designLocation, double? tolerance)
        {
            return Create(DesignValueTypes.Elevation, subType, value, designLocation, tolerance);
        }

        public static DesignValue CreateGradeValue(DesignValueSubTypes subType, double value, NLLocation designLocation, double? tolerance)
        {
            return Create(DesignValueTypes.Grade, subType, value, designLocation, tolerance);
        }

        public static DesignValue CreateNEValue(double northing, double easting, NLLocation designLocation, double? tolerance)
        {
            return new DesignValue { Type = DesignValueTypes.NE, AsDouble = northing, Easting = easting, DesignLocation = designLocation, Tolerance = tolerance };
        }

        private static DesignValue Create(DesignValueTypes type, DesignValueSubTypes subType, double value, NLLocation designLocation, double? tolerance)
        {
            return new DesignValue { Type = type, DesignValueSubType = subType, AsDouble = value, DesignLocation = designLocation, Tolerance = tolerance };
        }
    }

    /// <summary>A station along an alignment and its plan location.</summary>
    public class StationPoint
    {
        public static readonly StationPoint InvalidStationPoint = new StationPoint(NLLocation.GetInvalidLoc(), NLConstants.kMissingValue);

        public StationPoint(NLLocation location, double station)
        {
            Location = location;
            Station = station;
        }

        public NLLocation Location { get; }

        public double Station { get; }
    }

    public interface IXSectionPlane
    {
        /// <summary>Map location to section coordinates: x = offset along the section, y = elevation.</summary>
        bool MapPointOntoXSection(NLLocation mapLocation, out NLLocation xSectionLocation);

        /// <summary>Section coordinates (x = offset, y = elevation) to a map location.</summary>
        bool MapXSectionPtOntoMap(NLLocation xSectionLocation, out NLLocation mapLocation);
    }

    /// <summary>
    /// A vertical section plane through a centre point. Its x axis runs in plan along the bearing
    /// <c>angle</c> (radians, counter-clockwise from +x, as NLLocation.Traverse2D takes it), so offset o lies
    /// at origin.Traverse2D(angle, o); its y axis is the elevation. A map point is projected onto the plane
    /// square to it. Mapping fails only for a map location without x and y, or a section location without x.
    /// </summary>
    public class CPBasedXSectionPlane : IXSectionPlane
    {
        private readonly NLLocation origin;
        private readonly double cos;
        private readonly double sin;

        /// <param name="reserved">Kept for the callers' signature; it changes nothing here.</param>
        public CPBasedXSectionPlane(NLLocation origin, double angle, bool reserved)
        {
            this.origin = origin;
            Angle = angle;
            cos = Math.Cos(angle);
            sin = Math.Sin(angle);
        }

        public NLLocation Origin => origin;

        public double Angle { get; }

        public bool MapPointOntoXSection(NLLocation mapLocation, out NLLocation xSectionLocation)
        {
            if (mapLocation == null || !mapLocation.IsValid() || origin == null || !origin.IsValid())
            {
                xSectionLocation = NLLocation.GetInvalidLoc();
                return false;
            }
            double dx = mapLocation.x - origin.x;
            double dy = mapLocation.y - origin.y;
            xSectionLocation = new NLLocation(dx * cos + dy * sin, mapLocation.z);
            return true;
        }

        public bool MapXSectionPtOntoMap(NLLocation xSectionLocation, out NLLocation mapLocation)
        {
            if (xSectionLocation == null || !IsSet(xSectionLocation.x) || origin == null || !origin.IsValid())
            {
                mapLocation = NLLocation.GetInvalidLoc();
                return false;
            }
            mapLocation = new NLLocation(origin.x + xSectionLocation.x * cos, origin.y + xSectionLocation.x * sin, xSectionLocation.y);
            return true;
        }

        private static bool IsSet(double value)
        {
            return !double.IsNaN(value) && !NLConstants.IsMissingValue(value);
        }
    }

    public interface IXSectionSlope
    {
    }

    public class BasedXSectionSlope : IXSectionSlope
    {
        public bool Enable { get; set; }
    }

    public class SlopeCorner
    {
    }

    public interface INLPointLocation
    {
        NLLocation Location { get; set; }
    }

    public interface IGCShapeLayer
    {
        bool Visible { get; set; }

        string LayerName();
    }

    public interface IGCShapeObject
    {
        IGCShapeLayer GetLayer();

        Color GetColor();

        void SetColor(Color color);

        void ResetToInitialColor();

        int ZOrder { get; set; }

        IGCShapeObjectDocument OwnerDocument { get; }

        NLBoundary Boundary { get; }

        double DistanceFrom(NLLocation loc);

        bool IsFlagged { get; set; }

        bool IsVisible();

        object this[ShapeAttribute attribute] { get; }

        IShapeAttributeMap this[params ShapeAttribute[] attributes] { get; }

        int LoadTimePoint { get; set; }

        NLSmartString ToFixedSmartString();
    }

    public interface IGCPoint : IGCShapeObject, INLPointLocation
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        int PrimaryIndex { get; set; }

        int SecondaryIndex { get; set; }

        bool IsMarked { get; set; }

        bool IsPlotted { get; set; }

        Color DisplayColor { get; set; }

        bool ExpandExtents(NLExtents extents);

        string Name { get; set; }

        string Description { get; set; }

        bool IsControlPoint();

        bool IsStakeoutPoint();

        double Size { get; set; }
    }

    public interface IGCEntityPoint
    {
    }

    public interface IGCSegment
    {
        IGCPoint Point1 { get; }

        IGCPoint Point2 { get; }

        SegmentType Type { get; }

        double StartStation { get; }

        double EndStation { get; }

        double DistanceFrom(NLLocation loc);

        bool ExpandExtents(NLExtents extents);

        Color SegmentColor { get; }
    }

    public interface IGCLineSegment : IGCSegment
    {
    }

    public interface IGCArcSegment : IGCSegment
    {
        bool Left { get; set; }

        NLLocation RadiusPoint { get; }

        double Radius { get; }
    }

    public interface IGCPolyline : IGCShapeObject
    {
        bool IsReversed { get; }

        PolylineType Type { get; }

        SourceFileType FileType { get; }

        int VerticalSegCount { get; }

        IGCSegment GetVSegment(int index);

        IGCAlignment Alignment { get; }

        double StationOrigin { get; }

        StationPoint StartStationPoint { get; }

        double EndStation { get; }

        StationPoint EndStationPoint { get; }

        bool IsSameObjectForSelection(IGCPolyline other);

        void RemoveSegmentAt(int at);

        void ClearSegments();

        NLLocation StartLocation { get; }

        int PointCount { get; }

        int SegmentCount { get; }

        bool Closed { get; }

        IGCSegment GetSegment(int index);

        IGCPoint GetPoint(int index);

        SCS900Polyline ConvertToPolySeg();

        void UpdateStationOrigin();

        bool IsMarked { get; set; }

        string Label { get; set; }

        void AddSegment(IGCSegment segment);

        string Description { get; set; }
    }

    public interface IGCReadonlyPolyline
    {
        bool ContainsObject(IGCShapeObject shapeObj);

        bool Reverse();

        double Station(NLLocation location);
    }

    public interface IGCUtilityObject
    {
        Guid ProjectGuid { get; }

        Guid ObjectGuid { get; }

        SupportedNetworkType NetworkType { get; }

        NLSmartString DisplayObjectTypeString { get; }

        string NetworkName { get; }

        NLSmartString NetworkTypeString { get; }

        Guid InspectionCollectionGuid { get; }

        IEnumerable<IGCInspectionDesignCriterion> InspectionCollection { get; }

        Dictionary<Guid, NLSmartString> AllInspectionCollections { get; }

        uint MaterialProperties { get; }

        uint SiteImprovement { get; }

        double? XYTolerance { get; }
    }

    public interface IGCUtilityLinePolyline : IGCPolyline, IGCUtilityObject, IGCReadonlyPolyline
    {
        SupportedUtilityLineType LineType { get; }

        Brimeto.Vce.Utility.UtilityLine UtilityLine { get; }

        IGCPoint StartPoint { get; }

        IGCPoint EndPoint { get; }

        void SetPoints(IGCPoint startPoint, IGCPoint endPoint);

        bool HasBell { get; }

        double UnitLength { get; }

        double Length { get; }

        double Slope { get; }

        double? SlopeTolerance { get; }

        double Elevation(NLLocation location);

        double? MinimumSlope { get; }
    }

    public interface IGCUtilityRunPolyline : IGCPolyline, IGCReadonlyPolyline
    {
        NLMath.SideType? GetSideOffPolyline(IGCUtilityNodePoint node, NLLocation loc);

        double? GetStationTangentOfNode(IGCUtilityNodePoint node);

        SupportedUtilityLineType LineTypes { get; }

        IGCShapeObject GetFirstObject();

        bool GetNextObject(IGCShapeObject currentObj, out IGCShapeObject nextObj);

        IGCShapeObject GetLineObjectByObjectId(Guid objectId);

        IGCShapeObject GetPointObjectByObjectId(Guid objectId);
    }

    public interface IGCUtilityRun
    {
        double StartStation { get; }

        double GetStation(NLLocation location);

        Guid ProjectGuid { get; }

        Guid ObjectGuid { get; }

        string Name { get; }

        string Description { get; }

        bool ContainsObject(IGCShapeObject shapeObj);
    }

    public interface IGCUtilityNodePoint : IGCPoint, IGCUtilityObject
    {
        SupportedUtilityNodeType NodeType { get; }

        double InvertElevation { get; }

        double RimElevation { get; }

        double Orientation { get; }
    }

    public interface IGCUtilityNodeManhole : IGCUtilityNodePoint
    {
        double CenterDiatance { get; }

        bool CenterEntrance { get; }

        double Diameter { get; }

        bool IsEccentric { get; }

        double Thickness { get; }

        string MeasurementSide { get; }
    }

    public interface IGCUtilityNodeJunctionBox : IGCUtilityNodePoint
    {
        double CenterAngle { get; }

        double CenterDiatance { get; }

        bool CenterEntrance { get; }

        double Length { get; }

        double Thickness { get; }

        double Width { get; }
    }

    public interface IGCUtilityNodeHeadwall : IGCUtilityNodePoint
    {
    }

    public interface IGCInspectionPoint : IGCPoint
    {
        bool IsInspectionPoint { get; }

        bool IsInspectionMeasured { get; }

        bool IsLinkedInspection { get; }

        bool IsInspectionDesign { get; }

        bool IsInspectionAutoSaved { get; }

        bool IsReinspection { get; }

        Guid InspectionGuid { get; }

        Guid DesignGuid { get; }

        DateTime GpsTime { get; }

        Guid OverriddenInspectionGuid { get; }

        Guid CriteriaCollectionGuid { get; }
    }

    public interface IGCInspectionDesignCriterion
    {
        bool PassedInspection { get; set; }

        int Order { get; }

        Guid CriteriaGuid { get; }

        NLSmartString CriteriaQuestion { get; }

        uint SerialNumber { get; }

        DesignValue? ComputePropertyValue(NLLocation designLoc);

        double? AdjustElevation(DesignValue designValue, DesignValueSubTypes measurementType, double? elevation);
    }

    public interface IGCXSection : IGCShapeObject
    {
        double Station { get; }

        NLLocation StationLoc { get; }

        double PlanAzimuth { get; }

        IXSectionPlane XSectionPlane { get; }

        IEnumerable<IGCPolyline> GetPolylines(uint segType);

        IEnumerable<IGCPolyline> GetBasePolylines(uint segType);

        IEnumerable<IXSectionSlope> GetSlopes(uint segType);

        int ElementCount { get; }

        void AddSlope(IXSectionSlope slope);

        NLExtents GetXSectionExtent();

        NLExtents GetBaseXSectionExtent();

        NLExtents GetFullXSectionExtents();

        NLLocation GetOffsetLoc(double dOffset);

        NLLocation GetCenterLineLocation();

        bool GetXSectionSegmentLoc(double dOffset, out NLLocation loc1, out NLLocation loc2);

        IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptXsection, bool bUseBasePolylines);

        IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptXsection);

        IGCPoint GetSimilarPoint(IGCPoint ptQuery);

        IGCSegment GetSimilarSegment(IGCSegment segQuery, IGCXSection ptQueryXsection);

        IGCXSection CreateGradeOffsetXSection(double dGradeOffset, ShapeOffsetType eType);

        IGCSegment OffsetXSectionSegment(IGCSegment segment, double dOffset, ShapeOffsetType eType);

        IGCSegment OffsetXSectionSegment(IGCPoint point1, IGCPoint point2, double dOffset, ShapeOffsetType eType);

        double GetSegmentSlope(IGCSegment segment, double dXOrign, out double dSplitRight);

        double GetSegmentSlope(NLLocation segLoc1, NLLocation segLoc2, double dXOrign, out double dSplitRight);

        IXSectionSlope GetSimilarSlope(IXSectionSlope slope, IGCXSection ptXSection);
    }

    public interface IGCAlignment : IGCShapeObject
    {
        bool ShouldShowRoadXSections { get; set; }

        string Name { get; }

        string FullName { get; }

        bool HasRoadwayObject { get; }

        IGCAlignment OffsetPolyline { get; }

        void ReversePolyline();

        IGCPolyline PolyLine { get; }

        NLLocation GetOffsetLocToOriginal(double dStation, double dOffset);

        bool Close();

        bool IsOpened();

        bool BuildCrossSections();

        StationPoint StartStationPoint { get; }

        StationPoint EndStationPoint { get; }

        StationPoint HalStartStationPoint { get; }

        StationPoint HalEndStationPoint { get; }

        double StationInterval { get; set; }

        bool StationIntervalSet { get; }

        StationPoint GetNextStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner);

        StationPoint FindStationPoint(StationPoint currentStationPt, bool bUseOffsetPointForInCorner, bool bAllowJumpOverCorner);

        bool GetFirstTemplateStation(ref StationPoint firstTemplateStationPt, ref string firstTemplateName);

        bool GetPrevTemplateStation(StationPoint currentStationPt, ref StationPoint prevTemplateStationPt, ref string prevTemplateName);

        bool GetNextTemplateStation(StationPoint currentStationPt, ref StationPoint nextTemplateStationPt, ref string nextTemplateName);

        StationPoint GetPreviousStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner);

        NLLocation ConvertPlanCoordsToXS(double dStation, NLLocation mapLoc);

        NLLocation ConvertXSCoordsToPlan(double dStation, NLLocation xLoc);

        bool IsTangentPointStation(StationPoint stationPt);

        bool IsCorner(StationPoint stationPt, out CornerType eCornerType);

        bool IsCorner(double dStation, out double dAzimuth1, out double dAzimuth2, out CornerType eCornerType);

        bool IsSlopeCorner(StationPoint stationPt, SlopeDirectionType slopeDirection, out SlopeCorner slopeCorner);

        bool GetOffsetLoc(StationPoint stationPt, double dOffset, out NLLocation offsetStationPt, out double dXSectionAngle);

        bool GetStationAzimuth(double dStation, out double dXSectionAngle);

        bool GetStationOffsetOfPoint(NLLocation loc, out StationPoint stationPt, out double dOffset, bool bAllowPastLineEnds);

        IGCXSection GetXSection(StationPoint stationPt);

        IGCXSection GetXSection(StationPoint stationPt, bool bIncludeSlopes);

        double GetSurfaceGradeFromXSection(NLLocation loc, double dSubgrade, ShapeOffsetType subgradeType);

        NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, object formatUnit);

        NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, int precision, object formatUnit);

        double FromCustomString(string sFrom, object formatUnit);

        int GetNumberOfStationEquations();

        bool GetStationEquation(int ndx, ref double backStation, ref double aheadStation);

        bool IsXSectionDefined { get; }

        bool IsElevationDefined { get; }

        long XSectionLinesNum { get; }

        List<SCS900Polyline> GetXSectionLines();

        Dictionary<StationPoint, AlignmentPointType> GetTangentStations();
    }

    /// <summary>The host's sink for the shapes a document loads.</summary>
    public interface IShapeObjectStore
    {
        void AddPoint(IGCPoint point);

        void AddPolyline(IGCPolyline polyline);
    }

    public interface IGCDocument
    {
        GCDocumentType DocumentType { get; }

        bool IsReadOnly();

        bool IsFileOpen { get; }

        bool OpenDocument(string fileName, bool readOnly);

        bool CloseDocument();

        bool LoadShapeObjects(IShapeObjectStore store, Brimeto.SCS900.UI.IGCUIFactory uiFactory);

        void GetMinMaxElev(ref double dMinElev, ref double dMaxElev);

        IGCAlignment GetRoadAlignmentFromLine(IGCPolyline line);

        IGCAlignment GetActiveRoadAlignment();

        IGCAlignment SetActiveRoadAlignment(IGCPolyline line, bool bShouldShowXSections);

        void CloseActiveRoadAlignment();

        List<SCS900Polyline> GetAlignmentXSections();

        object GetInternalObject();

        bool GetDesignExtents(out NLExtents extent);

        bool GetDesignBoundary(List<NLLocation> boundary);

        bool GetGradeFromSurface(NLLocation location, out double grade);

        int GetVertexCount();

        int GetTriangleCount();

        void GetTriangleVertexes(int iTriangle, out NLLocation loc1, out NLLocation loc2, out NLLocation loc3, out int iVertex1, out int iVertex2, out int iVertex3);

        void GetTriangleAdjacent(int iTriangle, out int iTriangleAdjacent1, out int iTriangleAdjacent2, out int iTriangleAdjacent3);

        bool IsRoad();
    }

    public interface IGCShapeObjectDocument
    {
        IGCPoint CreatePoint(NLLocation location);

        IGCLineSegment CreateLineSegment(IGCPolyline polyline, IGCPoint pt1, IGCPoint pt2, bool bSaveToFile);

        bool DeletePoint(IGCPoint point);

        bool SavePolyline(IGCPolyline polyline, bool bSaveHeaderOnly);

        bool AddPolyline(IGCPolyline polyline);

        bool SavePoint(IGCPoint point);

        IGCPolyline CreatePolyline();

        bool DeletePolyline(IGCPolyline polyline);

        bool SetAttributeValue(IGCShapeObject shapeObj, ShapeAttribute attribute, object attrObj);

        IShapeAttributeMap CreateAttributeMap(IGCShapeObject shapeObj);

        bool SetAttributeValues(IGCShapeObject shapeObj, IShapeAttributeMap attrMap);

        bool RemoveAttribute(IGCShapeObject shapeObj, ShapeAttribute attribute);
    }

    public interface IGCVclDocument : IGCDocument, IGCShapeObjectDocument
    {
        IVCLProject Project { get; }

        IEnumerable<IGCInspectionDesignCriterion> GetInpsectionCollection(string collectionName, IGCUtilityLinePolyline utline);

        IEnumerable<SupportedUtilityNodeType> GetNodeTypes();

        int NumberOfNetworks { get; }
    }

    public interface IVCLServer
    {
        bool NotInitialized { get; }

        void RegisterSnapInFromAssembly(string assemblyDisplayName);

        bool Initialize(IApplicationLogger logger);

        void Dispose();

        IVCLPolyseg CreatePolySeg();

        IVCLNode CreateNode(double x, double y);

        void CloseAll();

        void Close(IVCLProject project);

        void SaveAs(IVCLProject project, string fileName, bool exclusiveAccess);

        IVCLProject Open(string fileName, bool exclusiveAccess);

        IVCLVolumeProject AddVolumeProject();

        IVCLTraverseProject AddTraverseProject();
    }

    public interface IVCLProject
    {
        Brimeto.Vce.Core.Components.Project Project { get; }

        IEnumerable<SupportedUtilityNodeType> NodeTypes { get; }

        int NumberOfNetworks { get; }

        List<IVCLSnapIn> SnapIns { get; }

        IVCLProfileView Lookup(int horizontalAlignmentSerialNumber);

        int HorizontalAlignmentSerialNumber { get; }

        bool SaveVolumeSurface(string vclFileForVolumePoints);

        bool DeleteVolumeSurface();

        bool ComputeVolumeAgainstSurface(IVCLModel3D surface, double dSurfaceOffset, List<IGCPoint> surfacePoints, double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill);

        bool GetVolumeSurfaceInfo(out double dBaseArea, out double dBasePerimeter, out double dSurfaceArea);

        void Refresh(IGCDocument ownerDocument, IShapeObjectStore store);

        void PopulateVclSurfaces(IGCDocument ownerDocument);
    }

    public interface IVCLVolumeProject : IVCLProject
    {
        bool GenerateSurfaceAndComputeSurfaceArea(List<IGCPoint> surfacePoints, string surfaceName, out double dSurfaceArea);

        bool GenerateSurfaceAndComputeVolumeAsStockpile(List<IGCPoint> surfacePoints, double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill);

        bool GenerateSurfaceAndComputeVolumeAgainstElev(double dElevation, List<IGCPoint> surfacePoints, double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill);
    }

    public interface IVCLTraverseProject : IVCLProject
    {
        bool ImportDCForTraverse(string strDCFileName, TraverseAdjustmentSettings setting, out TraverseReport report);
    }

    public interface IVCLSnapIn
    {
    }

    public interface IVCLViewableEntity
    {
        string Layer { get; }

        int Color { get; }
    }

    public interface IVCLPoint3D : IVCLViewableEntity
    {
        Brimeto.Vce.Geometry.Point3D ThePoint3D { get; }

        Brimeto.Vce.Geometry.Point3D PoinViewableEntityt3D { get; }

        double X { get; }

        double Y { get; }

        double Z { get; }
    }

    public interface IVCLVector3D
    {
        Brimeto.Vce.Geometry.Vector3D Vector3D { get; }

        double Angle { get; }
    }

    public interface IVCLPoint
    {
        string PointID { get; }

        IVCLPoint3D Position { get; }
    }

    public interface IVCLNode
    {
        Brimeto.Vce.Geometry.PolySeg.Node.Node Node { get; }

        IVCLPoint3D Point { get; }

        double Station { get; }

        int Index { get; set; }
    }

    public interface IVCLSegment : IVCLViewableEntity
    {
        Brimeto.Vce.Geometry.PolySeg.Segment.Segment Segment { get; }

        VCLType Type { get; }

        IVCLPoint3D BeginPoint { get; }

        IVCLPoint3D EndPoint { get; }

        double BeginStation { get; }

        double EndStation { get; }
    }

    public interface IVCLArcSegment : IVCLSegment
    {
        VCLSide Side { get; }

        IVCLPoint3D RadiusPoint { get; }
    }

    public interface IVCLPolyseg
    {
        IVCLSegment FirstSegment { get; }

        IVCLSegment Next(IVCLSegment seg);

        int NumberOfNodes { get; }

        IVCLNode this[int index] { get; }

        bool Offset(VCLSide lr, double offset, out IVCLPolyseg polysegNew);

        bool FindPointFromStation(double dSegmentStation, out IVCLSegment vclSegment, out double t, out IVCLPoint3D vclPointOnCL, out IVCLVector3D v);

        IVCLNode GetNode(int index);

        IVCLNode FirstNode { get; }

        IVCLNode LastNode { get; }

        IVCLPoint3D CreatePoint(double x, double y, double z);

        bool FindPointFromPoint(IVCLPoint3D point, out IVCLSegment segment, out double t, out IVCLPoint3D pol, out double station, out IVCLVector3D az, out double dist, out VCLSide lr);

        void Insert(IVCLNode previous, IVCLNode newNode);
    }

    public interface IVCLModel3D
    {
        string Name { get; }

        int NumberOfVertices { get; }

        int NumberOfTriangles { get; }

        double MaxElevation { get; }

        double MinElevation { get; }

        NLExtents Extents { get; }

        bool PickSurface(IVCLPoint3D point, out IVCLPoint3D result);

        void GetTriangleVertex(int iTriangle, byte corner, out int vertex, out IVCLPoint3D point);

        void GetTriangleAdjacent(int iTriangle, byte corner, out int iTriangleAdjacent1, out byte unused);

        IVCLPoint3D CreatePoint(double x, double y, double z);

        IVCLPolyseg ComputeCrossSection(IVCLPoint3D point1, IVCLPoint3D point2);
    }

    public interface IVCLCorridor : IVCLModel3D
    {
        IVCLWorldView Site { get; }

        int HorizontalAlignmentSerialNumber { get; }

        IVCLTemplateBase LastTemplate { get; }

        IVCLTemplateBase FirstTemplate { get; }

        int ActiveLevelId { get; }

        IVCLManifestedTemplate ManifestedTemplate(double station);
    }

    public interface IVCLWorldView
    {
        IVCLProject HostingProject { get; }

        void Remove(uint serialNumber);
    }

    public interface IVCLStation
    {
        Brimeto.Vce.Alignment.Parameters.Station TheStation { get; }

        bool IsUndefined { get; }

        double Value { get; }

        int Zone { get; }

        int UserZone { get; }
    }

    public interface IVCLStationEquation
    {
        double Back { get; }

        double Ahead { get; }
    }

    public interface IVCLStationEquationTable
    {
        int Count { get; }

        IVCLStationEquation GetStationEquation(int index);

        IVCLStation DistanceToStation(double lengthOnAlignment);

        double StationToDistance(IVCLStation station);
    }

    public interface IVCLHorizontalAlignment
    {
        IVCLStationEquationTable StationTable { get; }

        IVCLStation CreateStation(double segmentStation, int segment);
    }

    public interface IVCLProfileView
    {
        IVCLPolyseg ComputePolySeg();

        IVCLHorizontalAlignment HorizontalAlignment { get; }
    }

    public interface IVCLTemplateBase
    {
        IVCLManifestedTemplate ManifestedTemplate { get; }

        double StationDistance { get; }
    }

    public interface IVCLManifestedTemplate
    {
        IEnumerable<IVCLManifestedTemplateSegment> Segments { get; }

        IVCLPoint3D Center { get; }
    }

    public interface IVCLManifestedTemplateSegment
    {
        IVCLManifestedTemplateNode Node1 { get; }

        IVCLManifestedTemplateNode Node2 { get; }

        bool IsMemberOfLevel(int id);
    }

    public interface IVCLManifestedTemplateNode
    {
        double Offset { get; }

        double Elevation { get; }

        IVCLPoint3D Coordinate { get; }

        IVCLVirtualTemplateNode VirtualNode { get; }
    }

    public interface IVCLVirtualTemplateNode
    {
        string TemplateLabel { get; }
    }

    public class TraverseAdjustmentSettings
    {
        public ErrorDistributionMethod AngularDistribution { get; set; }

        public ErrorDistributionMethod VerticalDistribution { get; set; }

        public TravAdjust AdjustmentType { get; set; }
    }

    public class TraverseResultPoint
    {
        public TraverseResultPoint(string pointId, string code, NLLocation location, bool isFixed)
        {
            PointId = pointId;
            Code = code;
            Location = location;
            IsFixed = isFixed;
        }

        public string PointId { get; }

        public string Code { get; }

        public NLLocation Location { get; }

        public bool IsFixed { get; }
    }

    public class TraverseReportHeader
    {
        public DateTime AdjustmentDate { get; set; }

        public TravAdjust AdjustmentType { get; set; }

        public ErrorDistributionMethod AngularDistribution { get; set; }

        public ErrorDistributionMethod VerticalDistribution { get; set; }

        public List<string> Stations { get; set; }

        public string StartingPointId { get; set; }

        public string EndPointId { get; set; }

        public string BacksightPointId { get; set; }

        public double BacksightAzimuth { get; set; }

        public string ForesightPointId { get; set; }

        public double ForesightAzimuth { get; set; }
    }

    public class TraverseReportBeforeAdjustment
    {
        public double AngularMisclosureBefore { get; set; }

        public double EastingMisclosureBefore { get; set; }

        public double NorthingMisclosureBefore { get; set; }

        public double VerticalMisclosureBefore { get; set; }

        public double HorizontalMisclosureBefore { get; set; }

        public int VerticalPrecisionBefore { get; set; }

        public double TraverseLength { get; set; }

        public int HorizontalPrecisionBefore { get; set; }
    }

    public class TraverseReportAfterAngularAdjustment
    {
        public double AngularMisclosureMid { get; set; }

        public double EastingMisclosureMid { get; set; }

        public double NorthingMisclosureMid { get; set; }

        public double VerticalMisclosureMid { get; set; }

        public double HorizontalMisclosureMid { get; set; }

        public int VerticalPrecisionMid { get; set; }

        public int HorizontalPrecisionMid { get; set; }
    }

    public class TraverseReportAfterDistanceAdjustment
    {
        public double EastingMisclosureFinal { get; set; }

        public double NorthingMisclosureFinal { get; set; }

        public double VerticalMisclosureFinal { get; set; }
    }

    public class StationReportHorizontalAdjustment
    {
        public string FromStationName { get; set; }

        public double AzimuthAdjusted { get; set; }

        public double AdjustedAzimuth { get; set; }

        public double NorthingAdjustment { get; set; }

        public double AdjustedNorthing { get; set; }

        public double EastingAdjustment { get; set; }

        public double AdjustedEasting { get; set; }
    }

    public class StationReportReducedHorizontalDistance
    {
        public string stationName;
        public double reverseDistanceHz;
        public double forwardComponentHz;
        public double reciprocalComponentHz;
        public double meanedForwardDistanceHz;
        public double forwardDifferencefromMeanHz;
        public double reciprocalDifferencefromMeanHz;
    }

    public class StationReportReducedVerticalDistance
    {
        public string stationName;
        public double reverseDistanceVt;
        public double forwardComponentVt;
        public double reciprocalComponentVt;
        public double meanedForwardDistanceVt;
        public double forwardDifferencefromMeanVt;
        public double reciprocalDifferencefromMeanVt;
    }

    public class StationReportVerticalAdjustment
    {
        public string FromStationName;
        public double verticalAdjustment;
        public double adjustedVertical;
    }

    public class StationReport
    {
        public StationReportHorizontalAdjustment m_HAdjustment;
        public StationReportReducedHorizontalDistance m_ReducedHDReport;
        public StationReportReducedVerticalDistance m_ReducedVDReport;
        public StationReportVerticalAdjustment m_VAdjustment;
    }

    public class TraverseReport
    {
        public TraverseReport(TraverseReportHeader header, TraverseReportBeforeAdjustment beforeAdjustment, TraverseReportAfterAngularAdjustment afterAngularAdjustment, TraverseReportAfterDistanceAdjustment afterDistanceAdjustment, List<StationReport> stationReports, List<TraverseResultPoint> fixedPoints, List<TraverseResultPoint> adjustedPoints)
        {
            Header = header;
            BeforeAdjustment = beforeAdjustment;
            AfterAngularAdjustment = afterAngularAdjustment;
            AfterDistanceAdjustment = afterDistanceAdjustment;
            StationReports = stationReports;
            FixedPoints = fixedPoints;
            AdjustedPoints = adjustedPoints;
        }

        public TraverseReportHeader Header { get; }

        public TraverseReportBeforeAdjustment BeforeAdjustment { get; }

        public TraverseReportAfterAngularAdjustment AfterAngularAdjustment { get; }

        public TraverseReportAfterDistanceAdjustment AfterDistanceAdjustment { get; }

        public List<StationReport> StationReports { get; }

        public List<TraverseResultPoint> FixedPoints { get; }

        public List<TraverseResultPoint> AdjustedPoints { get; }
    }
}
