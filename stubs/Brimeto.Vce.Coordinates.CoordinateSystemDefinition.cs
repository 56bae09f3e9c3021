// Stand-in for the office program's coordinate system definitions (Brimeto.Vce.Coordinates.CoordinateSystemDefinition).
// Not the real one: only the members that the project's code uses, written from its callers.
// Angles are radians, lengths metres.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Core.Components;

namespace Brimeto.Vce.Coordinates.CoordinateSystemDefinition
{
    public enum ProjectionID
    {
        Undefined = 0,
        PlaneZone = 1,
        Method2 = 2,
        Krovak = 3,
        TwoParallel = 4,
        Method5 = 5,
        Method6 = 6,
        Method7 = 7,
        Method8 = 8,
        HotineObliqueMercator = 9,
        RectifiedSkewedOrthomorphic = 10,
        Method12 = 12,
        Method13 = 13,
        Method14 = 14,
        Method15 = 15,
        Method16 = 16,
        NEConvergenceObliqueMercator = 18,
        NEAzimuthObliqueMercator = 19,
        ScaleOnly = 21,
        UnitedKingdomNationalGrid = 22,
        DenmarkZone = 23,
        Method24 = 24,
        Method25 = 25,
        ProjectionGrid = 26,
    }

    public enum DatumMethodID
    {
        ANY = 0,
        WGS84 = 1,
        Geocentric = WGS84,
        SevenParameter = 2,
        Molodensky = 3,
    }

    public enum EllipsoidParametrisationType
    {
        PurelyGeometric,
    }

    public enum CalibrationUse
    {
        NONE = 0,
        Calibrate = NONE,
        CUP_CORRECTION = 1,
        Weak = CUP_CORRECTION,
        OPPOSITE_CUP_CORRECTION = 2,
        SemiWeak = OPPOSITE_CUP_CORRECTION,
        SWAP_CUP_CORRECTION = 3,
        HeightOnly = SWAP_CUP_CORRECTION,
    }

    public class ShiftGrid
    {
        public ShiftGrid(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public bool IsValid => File.Exists(Description);
    }

    public class Projection
    {
        public Projection(ProjectionID projectionMethod)
        {
            ProjectionMethod = projectionMethod;
        }

        public ProjectionID ProjectionMethod { get; }

        public string Key { get; set; } = "";

        public double CentralLatitude { get; set; }

        public double CentralLongitude { get; set; }

        public double FalseNorthing { get; set; }

        public double FalseEasting { get; set; }

        public double ScaleFactor { get; set; } = 1.0;

        public bool SouthAzimuthSystem { get; set; }

        public bool IncreaseNorth { get; set; } = true;

        public bool IncreaseEast { get; set; } = true;

        public ShiftGrid ShiftGrid { get; set; }
    }

    public class PrjPlaneZone : Projection
    {
        public PrjPlaneZone() : base(ProjectionID.PlaneZone)
        {
        }

        public double CentralHeightAboveEllipsoid { get; set; }

        public double CentralHeightAboveGeoid { get; set; }

        public double RotationAboutOrigin { get; set; }
    }

    public class PrjTwoParallel : Projection
    {
        public PrjTwoParallel() : base(ProjectionID.TwoParallel)
        {
        }

        public double Parallel1 { get; private set; }

        public double Parallel2 { get; private set; }

        public void SetParallels(double parallel1, double parallel2)
        {
            Parallel1 = parallel1;
            Parallel2 = parallel2;
        }
    }

    public class PrjKrovakZone : Projection
    {
        public PrjKrovakZone() : base(ProjectionID.Krovak)
        {
        }

        public double FerroConstant { get; set; }
    }

    public class PrjObliqueMercator : Projection
    {
        public PrjObliqueMercator(ProjectionID projectionMethod) : base(projectionMethod)
        {
        }

        public bool HasAzimuth => ProjectionMethod == ProjectionID.NEAzimuthObliqueMercator || ProjectionMethod == ProjectionID.HotineObliqueMercator;

        public double Azimuth { get; set; }

        public double Convergence { get; set; }

        public bool OriginAtEquator { get; set; }
    }

    public class PrjDenmarkZone : Projection
    {
        public enum csdDenmarkSystemTypes
        {
            Zone1,
            AtlanticIsland,
            Greenland,
        }

        public PrjDenmarkZone() : base(ProjectionID.DenmarkZone)
        {
        }

        public csdDenmarkSystemTypes Type { get; set; }
    }

    public class PrjUnitedKingdomNationalGridZone : Projection
    {
        public PrjUnitedKingdomNationalGridZone() : base(ProjectionID.UnitedKingdomNationalGrid)
        {
        }

        public string NorthGridFileDescription { get; private set; } = "";

        public string EastGridFileDescription { get; private set; } = "";

        public void GridFileName(bool north, string fileName)
        {
            if (north)
                NorthGridFileDescription = fileName;
            else
                EastGridFileDescription = fileName;
        }
    }

    public class PrjProjectionGrid : Projection
    {
        public PrjProjectionGrid() : base(ProjectionID.ProjectionGrid)
        {
        }

        public string FileDescription { get; private set; } = "";

        public void GridFileName(string fileName)
        {
            FileDescription = fileName;
        }
    }

    public class Ellipsoid
    {
        private const double WGS84SemiMajorAxisTolerance = 1e-4;
        private const double WGS84InverseFlatteningTolerance = 1e-7;

        public Ellipsoid(string name, double semiMajorAxis, double inverseFlattening, EllipsoidParametrisationType parametrisation)
        {
            Name = name;
            SemiMajorAxis = semiMajorAxis;
            Flattening = 1.0 / inverseFlattening;
        }

        public string Name { get; }

        public double SemiMajorAxis { get; }

        public double Flattening { get; }

        public bool IsWGS84Ellipsoid =>
            Math.Abs(SemiMajorAxis - CSDefinition.Constants.WGS84SemiMajorAxis) < WGS84SemiMajorAxisTolerance &&
            Math.Abs(1.0 / Flattening - CSDefinition.Constants.WGS84InverseFlattenning) < WGS84InverseFlatteningTolerance;

        internal static Ellipsoid CreateWGS84()
        {
            return new Ellipsoid("WGS84", CSDefinition.Constants.WGS84SemiMajorAxis, CSDefinition.Constants.WGS84InverseFlattenning, EllipsoidParametrisationType.PurelyGeometric);
        }
    }

    public class Datum
    {
        public string Name { get; set; } = "";

        public Ellipsoid Ellipsoid { get; set; } = Ellipsoid.CreateWGS84();
    }

    public class WGS84Datum : Datum
    {
        public WGS84Datum()
        {
            Name = "WGS84";
        }
    }

    public class SevenParameterDatum : Datum
    {
        public double TranslationX { get; set; }

        public double TranslationY { get; set; }

        public double TranslationZ { get; set; }

        public double RotationX { get; set; }

        public double RotationY { get; set; }

        public double RotationZ { get; set; }

        public double ScaleFactor { get; set; } = 1.0;
    }

    public class MolodenskyDatum : Datum
    {
        private const double ZeroTranslationTolerance = 1e-4;

        public double TranslationX { get; set; }

        public double TranslationY { get; set; }

        public double TranslationZ { get; set; }

        public bool IsWGS84Datum =>
            Ellipsoid != null && Ellipsoid.IsWGS84Ellipsoid &&
            Math.Abs(TranslationX) < ZeroTranslationTolerance &&
            Math.Abs(TranslationY) < ZeroTranslationTolerance &&
            Math.Abs(TranslationZ) < ZeroTranslationTolerance;
    }

    public class GridDatum : Datum
    {
    }

    public class Geoid
    {
    }

    public class SevenParameterDirectionConverter
    {
        private double translationX;
        private double translationY;
        private double translationZ;
        private double rotationX;
        private double rotationY;
        private double rotationZ;
        private double scale;

        public void ForwardParameters(double tx, double ty, double tz, double rx, double ry, double rz, double scaleFactor)
        {
            translationX = tx;
            translationY = ty;
            translationZ = tz;
            rotationX = rx;
            rotationY = ry;
            rotationZ = rz;
            scale = scaleFactor;
        }

        public void ReverseParameters(out double tx, out double ty, out double tz, out double rx, out double ry, out double rz, out double scaleFactor)
        {
            tx = translationX;
            ty = translationY;
            tz = translationZ;
            rx = -rotationX;
            ry = -rotationY;
            rz = -rotationZ;
            scaleFactor = scale;
        }
    }

    public class CSDefinition
    {
        public const string DatumFromDataCollector = "Datum from data collector";
        public const string ProjectionfromDataCollector = "Projection from data collector";
        public const string ZonefromDataCollector = "Zone from data collector";
        public const string EllipsoidfromDataCollector = "Ellipsoid from data collector";
        public const string DefaultCoordSystemName = "Default";
        public const string DefaultCoordZoneName = "Default";

        public static class Constants
        {
            public const double WGS84SemiMajorAxis = 6378137.0;
            public const double WGS84InverseFlattenning = 298.257223563;
        }

        public Projection Projection { get; set; }

        public Projection DefaultProjection { get; private set; } = new Projection(ProjectionID.Undefined);

        public Datum Datum { get; set; }

        public Datum DefaultDatum { get; private set; } = new WGS84Datum();

        public string CoordinateSystem { get; set; } = "";

        public string Zone { get; set; } = "";

        public bool ApplySeaLevelReduction { get; set; }

        public bool IsDefaultProjectionOrigin { get; set; } = true;

        public bool IsDefaultProjectionFalseNorthingEasting { get; set; } = true;

        public bool IsUndefinedLocalSystem => Projection == null;

        public double GridAzimuthToCoordinateAzimuth(double azimuth)
        {
            if (Projection == null)
                return azimuth;
            if (!Projection.IncreaseEast)
                azimuth = -azimuth;
            if (!Projection.IncreaseNorth)
                azimuth = Math.PI - azimuth;
            if (Projection.SouthAzimuthSystem)
                azimuth += Math.PI;
            return azimuth;
        }

        protected void CopyFrom(CSDefinition source)
        {
            Projection = source.Projection;
            DefaultProjection = source.DefaultProjection;
            Datum = source.Datum;
            DefaultDatum = source.DefaultDatum;
            CoordinateSystem = source.CoordinateSystem;
            Zone = source.Zone;
            ApplySeaLevelReduction = source.ApplySeaLevelReduction;
            IsDefaultProjectionOrigin = source.IsDefaultProjectionOrigin;
            IsDefaultProjectionFalseNorthingEasting = source.IsDefaultProjectionFalseNorthingEasting;
        }

        public static Projection CreateProjection(ProjectionID projectionId)
        {
            switch (projectionId)
            {
                case ProjectionID.PlaneZone:
                    return new PrjPlaneZone();
                case ProjectionID.TwoParallel:
                    return new PrjTwoParallel();
                case ProjectionID.Krovak:
                    return new PrjKrovakZone();
                case ProjectionID.HotineObliqueMercator:
                case ProjectionID.RectifiedSkewedOrthomorphic:
                case ProjectionID.NEConvergenceObliqueMercator:
                case ProjectionID.NEAzimuthObliqueMercator:
                    return new PrjObliqueMercator(projectionId);
                case ProjectionID.DenmarkZone:
                    return new PrjDenmarkZone();
                case ProjectionID.UnitedKingdomNationalGrid:
                    return new PrjUnitedKingdomNationalGridZone();
                case ProjectionID.ProjectionGrid:
                    return new PrjProjectionGrid();
                default:
                    return new Projection(projectionId);
            }
        }

        public static Datum CreateDatum(DatumMethodID datumMethod)
        {
            switch (datumMethod)
            {
                case DatumMethodID.WGS84:
                    return new WGS84Datum();
                case DatumMethodID.SevenParameter:
                    return new SevenParameterDatum();
                case DatumMethodID.Molodensky:
                    return new MolodenskyDatum();
                default:
                    return new Datum();
            }
        }

        public static GridDatum CreateGridDatum(string gridName)
        {
            if (!File.Exists(gridName))
                return null;
            return new GridDatum { Name = gridName };
        }
    }

    public class SiteCalibration : CSDefinition
    {
        public static SiteCalibration CreateSiteCalibration(CSDefinition source)
        {
            SiteCalibration siteCalibration = new SiteCalibration();
            siteCalibration.CopyFrom(source);
            return siteCalibration;
        }

        public string SiteName { get; set; } = "";

        public double LocationLatitude { get; set; } = double.NaN;

        public double LocationLongitude { get; set; } = double.NaN;

        public double LocationHeight { get; set; } = double.NaN;

        public double GroundCoordinatesScaleFactor { get; set; } = 1.0;

        public double GroundCoordinatesFalseNorthingOffset { get; set; }

        public double GroundCoordinatesFalseEastingOffset { get; set; }
    }

    public class ScaleOnly : CSDefinition
    {
        public static CSDefinition CreateScaleOnly(CSDefinition source)
        {
            ScaleOnly scaleOnly = new ScaleOnly();
            scaleOnly.CopyFrom(source);
            Projection projection = CreateProjection(ProjectionID.ScaleOnly);
            if (source.Projection != null)
                projection.ScaleFactor = source.Projection.ScaleFactor;
            scaleOnly.Projection = projection;
            return scaleOnly;
        }
    }

    public class CalibrationPointPair
    {
        public CalibrationPointPair(Point gpsPoint, Point gridPoint, CalibrationUse calibrationUse)
        {
            GPSPoint = gpsPoint;
            GRIDPoint = gridPoint;
            CalibrationUse = calibrationUse;
        }

        public Point GPSPoint { get; }

        public Point GRIDPoint { get; }

        public CalibrationUse CalibrationUse { get; }
    }

    public interface ISystemChangeParameter
    {
    }

    public interface ICoordinateSystemUI
    {
        Geoid SelectGeoid(string gridName);

        void DefaultProjectionOrigin(ref double falseNorthing, ref double falseEasting, double centralLatitude, double centralLongitude, CoordSystem coordSystem, string pointName);

        void FalseNorthingEasting(ref double falseNorthing, ref double falseEasting, string pointName);

        Datum SelectDatumGrid(string gridName);

        void DefineScaleOnlyProjection(ref double scaleFactor);
    }

    public class CSDContainer
    {
        private static readonly ConditionalWeakTable<Project, CSDContainer> Containers = new ConditionalWeakTable<Project, CSDContainer>();

        public static CSDContainer ProvideCSDContainer(Project project)
        {
            return Containers.GetValue(project, p => new CSDContainer());
        }

        public CSDefinition CSD { get; set; } = new CSDefinition();

        public SevenParameterTrafo DatumTransGlobal2GPS { get; set; }

        public double TerrestrialAzimuthRotation { get; set; }

        public bool ApplySeaLevelReduction { get; set; }

        public bool IsScaleOnlyProjection => CSD.Projection != null && CSD.Projection.ProjectionMethod == ProjectionID.ScaleOnly;

        public bool CanImport(CSDefinition definition)
        {
            return definition != null;
        }

        public ISystemChangeParameter Import(CSDefinition definition, bool isImportEnabled, ICoordinateSystemUI coordinateSystemUI)
        {
            if (isImportEnabled)
                CSD = definition;
            return null;
        }
    }

    public enum AzimuthType
    {
        ARC = 0,
        GRID = 1,
        MAP = 2,
    }

    public enum TransformerDescription
    {
    }

    public class TransitionDetails
    {
    }

    public class OutOfBoundsException : Exception
    {
        public OutOfBoundsException()
        {
        }

        public OutOfBoundsException(string message) : base(message)
        {
        }
    }

    public class TransfromationFailedEventArgs : EventArgs
    {
        public TransfromationFailedEventArgs(ICoordinate inCoordinate, string error)
        {
            InCoordinate = inCoordinate;
            Error = error;
        }

        public ICoordinate InCoordinate { get; }

        public string Error { get; }
    }

    public delegate void TransformationFailedHandler(object sender, TransfromationFailedEventArgs e);

    public interface ITransformer
    {
        event TransformationFailedHandler TransformationFailed;

        bool IsSouthAzimuth { get; }

        bool IsSouthGridAxis { get; }

        bool IsWestGridAxis { get; }

        bool ConvertAzimuth(double fromAzimuth, AzimuthType fromType, out double toAzimuth, AzimuthType toType, ICoordinate from, ICoordinate to);

        double CoordinateAzimuthToGridAzimuth(double azimuth);

        void CurvatureRadius(double latitude, double semiMajorAxis, double semiMinorAxis, out double transverseRadius, out double meridionalRadius, out double meanCurvatureRadius);

        bool GetAzimuth(ICoordinate from, ICoordinate to, AzimuthType type, out double azimuth);

        string GetDesciption(TransformerDescription desc);

        double GetLocalEllipsoidHeight(HorizontalComponent LocalHorComp, double WGS84EllipsoidHeight);

        double[] GetLocalXYZFromLocalLLH(ICoordinate LocalLLH);

        bool GetScaleConvergence(ICoordinate inCoord, out double scaleFactor, out double convergenceAngle);

        double GetWGS84EllipsoidHeight(HorizontalComponent WGS84HorComp, double LocalEllipsoidHeight);

        ResultCoordinate GetWGS84LLHFromWGS84XYZ(double[] WGS84XYZ);

        double[] GetWGS84XYZFromWGS84LLH(ICoordinate WGS84LLH);

        double GridAzimuthToCoordinateAzimuth(double azimuth);

        bool LineScaleFactor(ICoordinate ccFrom, ICoordinate ccTo, out double lineScaleFactor);

        void RadiusInDirection(ICoordinate ccStart, ICoordinate ccEnd, out double radius);

        bool Separation(ICoordinate from, ICoordinate to, out double EllipseDistance, out double GroundDistance, out double VerticalDistance, out double ForwardAzimuth, out double BackAzimuth);

        ResultCoordinate Transform(ICoordinate inCoord, CoordType outType);

        ResultCoordinate Transform(ICoordinate inCoord, CoordType outType, ref TransitionDetails info);

        bool tTCorrection(ICoordinate from, ICoordinate to, out double dtTCorrection);
    }

    public class SevenParameterTrafo
    {
        private readonly double translationX;
        private readonly double translationY;
        private readonly double translationZ;
        private readonly double rotationX;
        private readonly double rotationY;
        private readonly double rotationZ;
        private readonly double scale;

        public SevenParameterTrafo(double translationX, double translationY, double translationZ, double rotationX, double rotationY, double rotationZ, double scaleFactor)
        {
            this.translationX = translationX;
            this.translationY = translationY;
            this.translationZ = translationZ;
            this.rotationX = rotationX;
            this.rotationY = rotationY;
            this.rotationZ = rotationZ;
            scale = scaleFactor;
        }

        public Vector LocalToGlobal(Vector local)
        {
            double x = local[0];
            double y = local[1];
            double z = local[2];
            double gx = translationX + scale * (x - rotationZ * y + rotationY * z);
            double gy = translationY + scale * (rotationZ * x + y - rotationX * z);
            double gz = translationZ + scale * (-rotationY * x + rotationX * y + z);
            return new Vector(new[] { gx, gy, gz });
        }
    }
}
