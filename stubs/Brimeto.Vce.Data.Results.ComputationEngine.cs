// Stand-in for the office program's computation results (Brimeto.Vce.Data.Results.ComputationEngine). Not the real one:
// only the members that the project's code uses, written from its callers. Lengths in metres, angles in radians;
// a horizontal component holds northing in [0] and easting in [1].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Interfaces.Units;

namespace Brimeto.Vce.Data.Results.ComputationEngine
{
    public interface ICompengineEvent
    {
    }

    /// <summary>Marks the events that report a failure.</summary>
    public interface IError
    {
    }

    public interface IMeanResult
    {
        bool IsResultOfMean { get; }
    }

    /// <summary>An event that carries computation results (each an <see cref="IMeanResult"/>).</summary>
    public interface IResultBag
    {
        bool HasResults { get; }

        ICollection Results { get; }
    }

    public interface IStationSetupResult
    {
        uint StationSetupSerialNumber { get; }
    }

    public interface IOrientedStationSetupResult : IStationSetupResult
    {
        /// <summary>The rotation from the instrument frame to the coordinate frame.</summary>
        BiVector3D GetOrientation(ITransformer transformer);
    }

    /// <summary>A result between two points that changes when read in the other direction.</summary>
    public interface IDirectionSensitiveResult : ICloneable
    {
        bool IsDirection(uint fromSerial, uint toSerial);

        void Invert();
    }

    internal static class EventText
    {
        public static string Length(double value)
        {
            return double.IsNaN(value) ? "-" : value.ToString("F4", CultureInfo.InvariantCulture) + " m";
        }

        public static string Number(double value)
        {
            return double.IsNaN(value) ? "-" : value.ToString("G6", CultureInfo.InvariantCulture);
        }

        public static string Angle(IUnits units, double value)
        {
            if (double.IsNaN(value))
            {
                return "-";
            }
            return units != null ? units.Angular.Format(value) : value.ToString("F6", CultureInfo.InvariantCulture) + " rad";
        }

        public static string Coordinate(ICoordinate coordinate)
        {
            if (coordinate == null)
            {
                return "no coordinate";
            }
            List<string> parts = new List<string>();
            if (coordinate.HasHorizontal)
            {
                Component horizontal = coordinate.GetComponent(CoordComponentType.Horizontal);
                parts.Add("N " + Length(horizontal[0]) + " E " + Length(horizontal[1]) + " (" + horizontal.CoordQuality + ")");
            }
            if (coordinate.HasElevation)
            {
                Component elevation = coordinate.GetComponent(CoordComponentType.Elevation);
                parts.Add("elevation " + Length(elevation[0]) + " (" + elevation.CoordQuality + ")");
            }
            if (coordinate.HasEllipsHeight)
            {
                Component height = coordinate.GetComponent(CoordComponentType.EllipsHeight);
                parts.Add("ellipsoid height " + Length(height[0]) + " (" + height.CoordQuality + ")");
            }
            return parts.Count == 0 ? "empty coordinate" : string.Join(", ", parts);
        }

        public static string Serials(IEnumerable serials)
        {
            List<string> parts = new List<string>();
            foreach (object serial in serials)
            {
                parts.Add(Convert.ToString(serial, CultureInfo.InvariantCulture));
            }
            return string.Join(",", parts);
        }
    }

    // ---------------------------------------------------------------- results

    public class CompResult
    {
    }

    /// <summary>A result computed from one raw observation.</summary>
    public class RawObservation : CompResult
    {
        public RawObservation(RDGenericObs observation)
        {
            ObsSerial = observation.SerialNumber;
        }

        public uint ObsSerial { get; }
    }

    /// <summary>A total-station observation reduced to azimuth, horizontal distance and height difference.</summary>
    public class ReducedTSObservation : RawObservation, IMeanResult, ICalcGridVariance
    {
        private readonly bool isMeanTurnedAngle;

        public ReducedTSObservation(RDGenericObs observation, double azimuth, double horizontalDistance, double heightDifference)
            : base(observation)
        {
            isMeanTurnedAngle = observation is RDMeanTurnedAngle;
            Azimuth = azimuth;
            HorizontalDistance = horizontalDistance;
            HeightDifference = heightDifference;
        }

        public double Azimuth { get; set; }

        public double HorizontalDistance { get; }

        public double HeightDifference { get; }

        /// <summary>True when the observation is a mean turned angle.</summary>
        public bool IsResultOfMean => isMeanTurnedAngle;

        /// <summary>
        /// Variances of the point the observation places: horizontal (d·σHz)² + σd², vertical (d·σV)²,
        /// from the standard deviations the observation carries.
        /// </summary>
        public void CalcGridVariance(IConcordanceAccess concordance, out double horizontalVariance, out double verticalVariance, out VarianceType varianceType)
        {
            horizontalVariance = double.NaN;
            verticalVariance = double.NaN;
            varianceType = VarianceType.kPPM;
            RDTSObservation observation = concordance == null ? null : concordance.Lookup(ObsSerial) as RDTSObservation;
            if (observation == null || double.IsNaN(HorizontalDistance))
            {
                return;
            }
            double d = HorizontalDistance;
            horizontalVariance = d * d * observation.HzAngleStdDev * observation.HzAngleStdDev + observation.DistStdDev * observation.DistStdDev;
            verticalVariance = d * d * observation.VAngleStdDev * observation.VAngleStdDev;
        }

        public override string ToString()
        {
            return "observation " + ObsSerial + ": azimuth " + EventText.Number(Azimuth) + " rad, distance " + EventText.Length(HorizontalDistance) + ", height difference " + EventText.Length(HeightDifference);
        }
    }

    /// <summary>A photo observation reduced along its ray, with its intersection residuals.</summary>
    public class ReducedPhotoObs : RawObservation
    {
        public ReducedPhotoObs(RDGenericObs observation, double azimuth, double horizontalDistance, double heightDifference,
            double horizontalResidual, double verticalResidual, double residualX, double residualY, double residualZ)
            : base(observation)
        {
            Azimuth = azimuth;
            HorizontalDistance = horizontalDistance;
            HeightDifference = heightDifference;
            HorizontalResidual = horizontalResidual;
            VerticalResidual = verticalResidual;
            ResidualX = residualX;
            ResidualY = residualY;
            ResidualZ = residualZ;
        }

        public double Azimuth { get; }

        public double HorizontalDistance { get; }

        public double HeightDifference { get; }

        public double HorizontalResidual { get; }

        public double VerticalResidual { get; }

        public double ResidualX { get; }

        public double ResidualY { get; }

        public double ResidualZ { get; }
    }

    /// <summary>The residual of one observation against a mean.</summary>
    public class Residual
    {
        public Residual(uint obsSerial, double horizontal, bool horizontalExceeded, double vertical, bool verticalExceeded, double spatial,
            double deltaX, double deltaY, double deltaZ)
        {
            ObsSerial = obsSerial;
            Horizontal = horizontal;
            HorizontalExceeded = horizontalExceeded;
            Vertical = vertical;
            VerticalExceeded = verticalExceeded;
            Spatial = spatial;
            DeltaX = deltaX;
            DeltaY = deltaY;
            DeltaZ = deltaZ;
        }

        public uint ObsSerial { get; }

        public double Horizontal { get; }

        public bool HorizontalExceeded { get; }

        public double Vertical { get; }

        public bool VerticalExceeded { get; }

        public double Spatial { get; }

        public double DeltaX { get; }

        public double DeltaY { get; }

        public double DeltaZ { get; }
    }

    public class MeanResult : CompResult, IMeanResult
    {
        public IList Residuals { get; set; } = new ArrayList();

        public SymmetricMatrix CovarianceNEH { get; set; }

        public virtual bool IsResultOfMean => true;
    }

    /// <summary>
    /// A mean of the observations from one point to another and back. Read in the other direction
    /// it swaps the points and turns its directed values around.
    /// </summary>
    public abstract class BidirectionalMean : MeanResult, IDirectionSensitiveResult
    {
        protected BidirectionalMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
        {
            From = from;
            To = to;
            List<uint> serials = new List<uint>();
            AddSerials(serials, obsFromTo);
            AddSerials(serials, obsToFrom);
            RawObsSerials = serials;
        }

        public uint From { get; private set; }

        public uint To { get; private set; }

        public IList<uint> RawObsSerials { get; private set; }

        /// <summary>True when more than one observation went into the mean.</summary>
        public override bool IsResultOfMean => RawObsSerials.Count > 1;

        public bool IsDirection(uint fromSerial, uint toSerial)
        {
            return fromSerial == From && toSerial == To;
        }

        public object Clone()
        {
            BidirectionalMean copy = (BidirectionalMean)MemberwiseClone();
            copy.RawObsSerials = new List<uint>(RawObsSerials);
            copy.Residuals = new ArrayList(Residuals);
            return copy;
        }

        public void Invert()
        {
            uint from = From;
            From = To;
            To = from;
            InvertValues();
        }

        protected abstract void InvertValues();

        protected static double ReverseBearing(double bearing)
        {
            return double.IsNaN(bearing) ? bearing : Angle.WholeCircle(bearing + System.Math.PI);
        }

        private static void AddSerials(List<uint> serials, ICollection observations)
        {
            if (observations == null)
            {
                return;
            }
            foreach (RDGenericObs observation in observations)
            {
                serials.Add(observation.SerialNumber);
            }
        }

        public override string ToString()
        {
            return GetType().Name + " " + From + " -> " + To + " from observations " + EventText.Serials(RawObsSerials);
        }
    }

    public class GPSVectorMean : BidirectionalMean
    {
        public GPSVectorMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
            : base(from, to, obsFromTo, obsToFrom)
        {
        }

        public Vector XYZ { get; set; }

        public SymmetricMatrix Covariance { get; set; }

        public double[] DeltaXYZGround => XYZ == null ? null : XYZ.ToArray;

        protected override void InvertValues()
        {
            if (XYZ != null)
            {
                XYZ = -1.0 * XYZ;
            }
        }
    }

    public class BearingMean : BidirectionalMean
    {
        public BearingMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
            : base(from, to, obsFromTo, obsToFrom)
        {
        }

        public double MeanBearing { get; set; } = double.NaN;

        protected override void InvertValues()
        {
            MeanBearing = ReverseBearing(MeanBearing);
        }
    }

    public class LevelingMean : BidirectionalMean
    {
        public LevelingMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
            : base(from, to, obsFromTo, obsToFrom)
        {
        }

        public double HeightDifference { get; set; } = double.NaN;

        protected override void InvertValues()
        {
            HeightDifference = -HeightDifference;
        }
    }

    public class GroundVectorMean : BidirectionalMean
    {
        public GroundVectorMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
            : base(from, to, obsFromTo, obsToFrom)
        {
        }

        public double MeanHorizontalDistance { get; set; } = double.NaN;

        public double MeanHeightDifference { get; set; } = double.NaN;

        public double MeanBearing { get; set; } = double.NaN;

        protected override void InvertValues()
        {
            MeanHeightDifference = -MeanHeightDifference;
            MeanBearing = ReverseBearing(MeanBearing);
        }
    }

    public class LaserMean : BidirectionalMean
    {
        public LaserMean(uint from, uint to, ICollection obsFromTo, ICollection obsToFrom)
            : base(from, to, obsFromTo, obsToFrom)
        {
        }

        public double MeanHorizontalDistance { get; set; } = double.NaN;

        public double MeanHeightDifference { get; set; } = double.NaN;

        public double MeanBearing { get; set; } = double.NaN;

        protected override void InvertValues()
        {
            MeanHeightDifference = -MeanHeightDifference;
            MeanBearing = ReverseBearing(MeanBearing);
        }
    }

    /// <summary>
    /// The mean of total-station observations from one point to another. Its quality is the worst
    /// quality of the observations; its status is the status of the first observation.
    /// </summary>
    public class TotalStationMean : BidirectionalMean
    {
        public TotalStationMean(uint from, uint to, ICollection observations, double meanSlopeDistance, double slopeDistanceError,
            double meanVerticalAngle, double verticalAngleError, double meanHorizontalDistance, double heightDifferenceError,
            double meanHeightDifference, double horizontalDistanceError)
            : base(from, to, observations, null)
        {
            MeanSlopeDistance = meanSlopeDistance;
            SlopeDistanceError = slopeDistanceError;
            MeanVerticalAngle = meanVerticalAngle;
            VerticalAngleError = verticalAngleError;
            MeanHorizontalDistance = meanHorizontalDistance;
            HeightDifferenceError = heightDifferenceError;
            MeanHeightDifference = meanHeightDifference;
            HorizontalDistanceError = horizontalDistanceError;
            Quality = ObservationQuality.Unknown;
            bool first = true;
            foreach (RDGenericObs observation in observations)
            {
                if (first)
                {
                    Status = observation.Status;
                    first = false;
                }
                if (observation.Quality > Quality)
                {
                    Quality = observation.Quality;
                }
            }
        }

        public double MeanSlopeDistance { get; }

        public double SlopeDistanceError { get; }

        public double MeanVerticalAngle { get; private set; }

        public double VerticalAngleError { get; }

        public double MeanHorizontalDistance { get; }

        public double HeightDifferenceError { get; }

        public double MeanHeightDifference { get; private set; }

        public double HorizontalDistanceError { get; }

        public ObservationQuality Quality { get; }

        public RawDataStatus Status { get; }

        protected override void InvertValues()
        {
            MeanHeightDifference = -MeanHeightDifference;
            MeanVerticalAngle = System.Math.PI - MeanVerticalAngle;
        }
    }

    // ---------------------------------------------------------------- result containers

    public abstract class CompResultBlockBase
    {
        /// <summary>What one computation produced: its events, and the computed coordinate of each point by serial.</summary>
        public class ProcessData
        {
            public List<ICompengineEvent> Events { get; set; } = new List<ICompengineEvent>();

            /// <summary>Point serial (uint) to its computed coordinate; a missing serial reads as null.</summary>
            public IDictionary ComputedPoints { get; } = new SortedList();
        }

        public static ProcessData CreateData()
        {
            return new ProcessData();
        }

        /// <summary>The events keyed by the order in which they were added.</summary>
        public static SortedList SortedErrorsWarningsAndMessages(List<ICompengineEvent> events)
        {
            SortedList sorted = new SortedList();
            for (int i = 0; i < events.Count; i++)
            {
                sorted.Add(i, events[i]);
            }
            return sorted;
        }
    }

    /// <summary>The project's last computation result.</summary>
    public class CompResultBlock : CompResultBlockBase
    {
        private static readonly ConditionalWeakTable<Project, CompResultBlock> blocks = new ConditionalWeakTable<Project, CompResultBlock>();

        private readonly Project project;
        private ProcessData data = CreateData();

        private CompResultBlock(Project project)
        {
            this.project = project;
        }

        public static CompResultBlock ProvideCompResultBlock(Project project)
        {
            return blocks.GetValue(project, p => new CompResultBlock(p));
        }

        public IList<ICompengineEvent> Events => data.Events;

        public void Register(ProcessData processData)
        {
            data = processData;
        }

        /// <summary>
        /// Writes the registered results into the project: each computed coordinate replaces the
        /// point's coordinates of the same kind.
        /// </summary>
        public void Process()
        {
            foreach (DictionaryEntry entry in data.ComputedPoints)
            {
                ICoordinate coordinate = entry.Value as ICoordinate;
                Point point = project.Concordance.Lookup((uint)entry.Key) as Point;
                if (coordinate == null || point == null)
                {
                    continue;
                }
                point.RemoveCoordinatesByType(coordinate.GetType());
                point.Coordinates.Add(coordinate);
            }
        }
    }

    // ---------------------------------------------------------------- events

    /// <summary>An event about one entity (point, observation, station setup or traverse) given by its serial.</summary>
    public abstract class EventBelongsToEntities : ICompengineEvent
    {
        protected EventBelongsToEntities(uint serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public uint SerialNumber { get; }

        protected virtual string Details => string.Empty;

        public override string ToString()
        {
            string details = Details;
            return GetType().Name + " " + SerialNumber + (details.Length > 0 ? ": " + details : string.Empty);
        }
    }

    /// <summary>How one point got (or could have got) its coordinate components.</summary>
    public abstract class PointDerivationEvent : ICompengineEvent
    {
        protected PointDerivationEvent(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents, bool isResultant)
        {
            ComputedPoint = computedPoint;
            ResultCoordinate = resultCoordinate;
            ComputedComponents = computedComponents;
            IsResultant = isResultant;
        }

        public uint ComputedPoint { get; protected set; }

        public ResultCoordinate ResultCoordinate { get; protected set; }

        public CoordComponentType ComputedComponents { get; set; }

        /// <summary>The components as Horizontal, Elevation and EllipsoidHeight, whatever other names the flags have.</summary>
        public static string ComponentNames(CoordComponentType components)
        {
            string[] names = { "Horizontal", "Elevation", "EllipsoidHeight" };
            string text = string.Join("|", names.Where((name, bit) => ((int)components & (1 << bit)) != 0));
            return text.Length == 0 ? "None" : text;
        }

        /// <summary>True when the derivation gave the point its components.</summary>
        public bool IsResultant { get; set; }

        public RawDataStatus Status { get; protected set; }

        public virtual bool IsGPSDerived => false;

        public bool ExceedLimitHorizontal { get; set; }

        public bool ExceedLimitElevation { get; set; }

        public bool ExceedLimitEllipsoidHeight { get; set; }

        /// <summary>The serials of the points the derivation started from.</summary>
        public virtual ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint>();
        }

        /// <summary>The point derivation events by computed point serial (uint), each an ArrayList in list order.</summary>
        public static Hashtable GroupEventsByPoint(IEnumerable events)
        {
            Hashtable groups = new Hashtable();
            foreach (object item in events)
            {
                PointDerivationEvent derivation = item as PointDerivationEvent;
                if (derivation == null)
                {
                    continue;
                }
                ArrayList group = (ArrayList)groups[derivation.ComputedPoint];
                if (group == null)
                {
                    group = new ArrayList();
                    groups[derivation.ComputedPoint] = group;
                }
                group.Add(derivation);
            }
            return groups;
        }

        /// <summary>The same grouping as <see cref="GroupEventsByPoint"/>: the other events are left out.</summary>
        public static Hashtable RemovePDEOverhead(IEnumerable events)
        {
            return GroupEventsByPoint(events);
        }

        protected virtual string Details => string.Empty;

        public override string ToString()
        {
            string text = GetType().Name + " point " + ComputedPoint + ": " + ComponentNames(ComputedComponents) + (IsResultant ? " (resultant)" : string.Empty)
                + ", " + EventText.Coordinate(ResultCoordinate);
            string details = Details;
            if (details.Length > 0)
            {
                text += "; " + details;
            }
            if (ExceedLimitHorizontal || ExceedLimitElevation || ExceedLimitEllipsoidHeight)
            {
                text += "; exceeds limit" + (ExceedLimitHorizontal ? " horizontal" : string.Empty) + (ExceedLimitElevation ? " elevation" : string.Empty)
                    + (ExceedLimitEllipsoidHeight ? " ellipsoid height" : string.Empty);
            }
            return text;
        }
    }

    public class PointDerivedFromCoordinate : PointDerivationEvent
    {
        public PointDerivedFromCoordinate(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            RawDataStatus status, CoordSystem coordSystem, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            Status = status;
            CoordSystem = coordSystem;
        }

        public CoordSystem CoordSystem { get; }

        protected override string Details => "from a " + CoordSystem + " coordinate";
    }

    public class PointDerivedFromIDCoordinate : PointDerivationEvent
    {
        public PointDerivedFromIDCoordinate(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            IIDCoordinate coordinate, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            Coordinate = coordinate;
        }

        public IIDCoordinate Coordinate { get; }

        protected override string Details => "from coordinate " + Coordinate.UniqueID;
    }

    public class PointDerivedFromProjectCoordinate : PointDerivationEvent
    {
        public PointDerivedFromProjectCoordinate(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            CoordEntityBase coordEntity, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            CoordEntitySerial = coordEntity.SerialNumber;
        }

        public uint CoordEntitySerial { get; }

        protected override string Details => "from project coordinate " + CoordEntitySerial;
    }

    /// <summary>A point placed by an observation from one station.</summary>
    public class PointDerivedFromSingleStation : PointDerivationEvent, IResultBag
    {
        public PointDerivedFromSingleStation(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            uint computedFrom, CompResult obsData, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            ComputedFrom = computedFrom;
            ObsData = obsData;
        }

        public uint ComputedFrom { get; }

        public CompResult ObsData { get; }

        public override bool IsGPSDerived => ObsData is GPSVectorMean;

        public bool HasResults => ObsData is IMeanResult;

        public ICollection Results => HasResults ? new List<IMeanResult> { (IMeanResult)ObsData } : new List<IMeanResult>();

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint> { ComputedFrom };
        }

        protected override string Details => "from station point " + ComputedFrom + (ObsData != null ? ", " + ObsData : string.Empty);
    }

    /// <summary>A point placed by a GNSS trajectory that starts at another point.</summary>
    public class PointDerivedFromTrajectory : PointDerivationEvent, ICalcGridVariance
    {
        public PointDerivedFromTrajectory(uint computedPoint, ResultCoordinate resultCoordinate, SymmetricMatrix covariance, GPSTime time,
            CoordComponentType computedComponents, uint computedFrom, uint trajectorySerial, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            Covariance = covariance;
            Time = time;
            ComputedFrom = computedFrom;
            TrajectorySerial = trajectorySerial;
        }

        public SymmetricMatrix Covariance { get; }

        public GPSTime Time { get; }

        public uint ComputedFrom { get; }

        public uint TrajectorySerial { get; }

        public override bool IsGPSDerived => true;

        /// <summary>Horizontal variance σN² + σE², vertical variance σH², from the position covariance.</summary>
        public void CalcGridVariance(IConcordanceAccess concordance, out double horizontalVariance, out double verticalVariance, out VarianceType varianceType)
        {
            varianceType = VarianceType.kPPM;
            if (Covariance == null)
            {
                horizontalVariance = double.NaN;
                verticalVariance = double.NaN;
                return;
            }
            horizontalVariance = Covariance[0, 0] + Covariance[1, 1];
            verticalVariance = Covariance[2, 2];
        }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint> { ComputedFrom };
        }

        protected override string Details => "from trajectory " + TrajectorySerial + " at point " + ComputedFrom;
    }

    public class PointDerivedFromWeightedMean : PointDerivationEvent
    {
        public PointDerivedFromWeightedMean(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            List<uint> computedFrom, List<CompResult> observations, bool isResultant, bool isAdjusted)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            ComputedFrom = computedFrom;
            Observations = observations;
            IsAdjusted = isAdjusted;
        }

        public List<uint> ComputedFrom { get; }

        public List<CompResult> Observations { get; }

        public bool IsAdjusted { get; }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint>(ComputedFrom);
        }

        protected override string Details => (IsAdjusted ? "unweighted" : "weighted") + " mean of " + Observations.Count + " observations from points " + EventText.Serials(ComputedFrom);
    }

    public class PointDerivedFromSimpleMean : PointDerivationEvent
    {
        public PointDerivedFromSimpleMean(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            List<uint> referencedPoints, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            ReferencedPoints = referencedPoints;
        }

        public List<uint> ReferencedPoints { get; }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint>(ReferencedPoints);
        }

        protected override string Details => "mean of points " + EventText.Serials(ReferencedPoints);
    }

    public class PointDerivedFromPoint : PointDerivationEvent
    {
        public PointDerivedFromPoint(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            RawDataStatus status, uint referencedPoint, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            Status = status;
            ReferencedPoint = referencedPoint;
        }

        public uint ReferencedPoint { get; }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint> { ReferencedPoint };
        }

        protected override string Details => "from point " + ReferencedPoint;
    }

    /// <summary>A station placed from a backsight point along the mean bearing.</summary>
    public class PointDerivedByBacksightBearing : PointDerivationEvent, IResultBag
    {
        public PointDerivedByBacksightBearing(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            uint backsightPoint, ReducedTSObservation observation, BearingMean bearingMean, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            BacksightPoint = backsightPoint;
            Observation = observation;
            BearingMean = bearingMean;
        }

        public uint BacksightPoint { get; }

        public ReducedTSObservation Observation { get; }

        public BearingMean BearingMean { get; }

        public bool HasResults => Results.Count > 0;

        public ICollection Results
        {
            get
            {
                List<IMeanResult> results = new List<IMeanResult>();
                if (Observation != null)
                {
                    results.Add(Observation);
                }
                if (BearingMean != null)
                {
                    results.Add(BearingMean);
                }
                return results;
            }
        }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint> { BacksightPoint };
        }

        protected override string Details => "from backsight point " + BacksightPoint + (Observation != null ? ", " + Observation : string.Empty);
    }

    public class PointDerivedByTraverseAdjustment : PointDerivationEvent
    {
        public PointDerivedByTraverseAdjustment(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents, bool isResultant)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
        }
    }

    /// <summary>A point placed by intersecting the bearings (or rays) from several stations.</summary>
    public class PointDerivedByBearingIntersection : PointDerivationEvent, IResultBag
    {
        public PointDerivedByBearingIntersection(uint computedPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents,
            RawDataStatus status, bool isResultant, Hashtable bearings, Hashtable heightDifferences, List<RawObservation> observations, double strengthOfFigure)
            : base(computedPoint, resultCoordinate, computedComponents, isResultant)
        {
            Status = status;
            Bearings = bearings;
            HeightDifferences = heightDifferences;
            Observations = observations;
            StrengthOfFigure = strengthOfFigure;
        }

        /// <summary>Station point serial to bearing.</summary>
        public Hashtable Bearings { get; }

        /// <summary>Station point serial to height difference.</summary>
        public Hashtable HeightDifferences { get; }

        public List<RawObservation> Observations { get; }

        public double StrengthOfFigure { get; }

        public bool HasResults => Results.Count > 0;

        public ICollection Results
        {
            get
            {
                List<IMeanResult> results = new List<IMeanResult>();
                if (Observations != null)
                {
                    results.AddRange(Observations.OfType<IMeanResult>());
                }
                return results;
            }
        }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            List<uint> stations = new List<uint>();
            foreach (Hashtable table in new[] { Bearings, HeightDifferences })
            {
                if (table == null)
                {
                    continue;
                }
                foreach (uint station in table.Keys)
                {
                    if (!stations.Contains(station))
                    {
                        stations.Add(station);
                    }
                }
            }
            return stations;
        }

        protected override string Details => "from stations " + EventText.Serials(GetFromPoints(null)) + ", strength of figure " + EventText.Number(StrengthOfFigure);
    }

    // ---------------------------------------------------------------- station setups

    /// <summary>
    /// The result of a total-station setup: its orientation and scale, the station point it
    /// derived, the reduced observations, residuals and backsight azimuths.
    /// </summary>
    public class TotalStationSetupResult : PointDerivationEvent, IOrientedStationSetupResult, IResultBag
    {
        private readonly Dictionary<uint, double> backsightAzimuths = new Dictionary<uint, double>();
        private readonly List<ObservationResidual> residuals = new List<ObservationResidual>();
        private double computedScaleFactor = double.NaN;

        public TotalStationSetupResult(uint stationSetupSerialNumber, uint stationPoint, string setupType)
            : base(stationPoint, null, CoordComponentType.None, false)
        {
            StationSetupSerialNumber = stationSetupSerialNumber;
            SetupType = setupType;
        }

        public uint StationSetupSerialNumber { get; }

        public string SetupType { get; }

        public double OrientationAngle { get; set; } = double.NaN;

        public double OrientationAngleSdev { get; set; } = double.NaN;

        public double ComputedScaleFactorSdev { get; private set; } = double.NaN;

        public SymmetricMatrix PointError { get; private set; }

        public double PointVerticalError { get; private set; } = double.NaN;

        public List<ReducedTSObservation> Observations { get; } = new List<ReducedTSObservation>();

        public IList<ObservationResidual> Residuals => residuals;

        public bool HasResults => Results.Count > 0;

        public ICollection Results => Observations.Cast<IMeanResult>().ToList();

        public void SetPointDerivationInfo(uint stationPoint, ResultCoordinate resultCoordinate, CoordComponentType computedComponents, RawDataStatus status, bool isResultant)
        {
            ComputedPoint = stationPoint;
            ResultCoordinate = resultCoordinate;
            ComputedComponents = computedComponents;
            Status = status;
            IsResultant = isResultant;
        }

        public void SetComputedHorizontalScaleFactor(double scaleFactor, double scaleFactorSdev)
        {
            computedScaleFactor = scaleFactor;
            ComputedScaleFactorSdev = scaleFactorSdev;
        }

        /// <summary>The computed scale factor when one was set, otherwise the setup's own.</summary>
        public double HorizontalScaleFactor(RDTotalStation stationSetup)
        {
            if (!double.IsNaN(computedScaleFactor))
            {
                return computedScaleFactor;
            }
            return stationSetup.ScaleFactor;
        }

        public void SetPointError(SymmetricMatrix horizontalCovariance, double verticalError)
        {
            PointError = horizontalCovariance;
            PointVerticalError = verticalError;
        }

        public void AddResidual(uint obsSerial, double horizontalDistance, double verticalDistance, double horizontalAngle, double station, double orientation)
        {
            residuals.Add(new ObservationResidual(obsSerial, horizontalDistance, verticalDistance, horizontalAngle, station, orientation));
        }

        public void AddReducedTSObservation(ReducedTSObservation observation)
        {
            Observations.Add(observation);
        }

        public void AddBacksightAzimuth(uint backsightPoint, double azimuth)
        {
            backsightAzimuths[backsightPoint] = azimuth;
        }

        /// <summary>The azimuth to the backsight point, or NaN when the setup has none.</summary>
        public double GetBacksightAzimuth(uint backsightPoint)
        {
            double azimuth;
            return backsightAzimuths.TryGetValue(backsightPoint, out azimuth) ? azimuth : double.NaN;
        }

        /// <summary>
        /// The orientation as a rotation about the vertical axis: directions measured clockwise from
        /// the instrument zero turn clockwise by the orientation angle (in coordinate azimuth).
        /// </summary>
        public BiVector3D GetOrientation(ITransformer transformer)
        {
            if (double.IsNaN(OrientationAngle))
            {
                return new BiVector3D(double.NaN, double.NaN, double.NaN);
            }
            double orientation = transformer != null ? transformer.GridAzimuthToCoordinateAzimuth(OrientationAngle) : OrientationAngle;
            return new BiVector3D(0.0, 0.0, -orientation);
        }

        public override ICollection GetFromPoints(IConcordanceAccess concordance)
        {
            return new List<uint>(backsightAzimuths.Keys);
        }

        protected override string Details => "station setup " + StationSetupSerialNumber + " (" + SetupType + "), orientation "
            + EventText.Number(OrientationAngle) + " rad, scale " + EventText.Number(computedScaleFactor) + ", " + Observations.Count + " reduced observations";
    }

    /// <summary>The residuals of one observation in a station setup.</summary>
    public class ObservationResidual
    {
        public ObservationResidual(uint obsSerial, double horizontalDistance, double verticalDistance, double horizontalAngle, double station, double orientation)
        {
            ObsSerial = obsSerial;
            HorizontalDistance = horizontalDistance;
            VerticalDistance = verticalDistance;
            HorizontalAngle = horizontalAngle;
            Station = station;
            Orientation = orientation;
        }

        public uint ObsSerial { get; }

        public double HorizontalDistance { get; }

        public double VerticalDistance { get; }

        public double HorizontalAngle { get; }

        public double Station { get; }

        public double Orientation { get; }
    }

    /// <summary>The orientation of a photo station setup.</summary>
    public class PhotoStationSetupResult : IOrientedStationSetupResult
    {
        private readonly BiVector3D orientation;

        public PhotoStationSetupResult(uint stationSetupSerialNumber, BiVector3D orientation)
        {
            StationSetupSerialNumber = stationSetupSerialNumber;
            this.orientation = orientation;
        }

        public uint StationSetupSerialNumber { get; }

        public BiVector3D GetOrientation(ITransformer transformer)
        {
            return orientation;
        }
    }

    public abstract class TotalStationSetupFailure : EventBelongsToEntities, IStationSetupResult, IError
    {
        protected TotalStationSetupFailure(uint stationSetupSerialNumber)
            : base(stationSetupSerialNumber)
        {
        }

        public uint StationSetupSerialNumber => SerialNumber;
    }

    public class TotalStationSetupFailure_ResectionComps : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_ResectionComps(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    public class TotalStationSetupFailure_NoGridCoordKnownForStation : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_NoGridCoordKnownForStation(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    public class TotalStationSetupFailure_NoBacksightAzimuth : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_NoBacksightAzimuth(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    public class TotalStationSetupFailure_NoBacksightObs : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_NoBacksightObs(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    public class TotalStationSetupFailure_BacksightObsFallback : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_BacksightObsFallback(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    public class TotalStationSetupFailure_OrientationAngleComps : TotalStationSetupFailure
    {
        public TotalStationSetupFailure_OrientationAngleComps(uint stationSetupSerialNumber) : base(stationSetupSerialNumber)
        {
        }
    }

    // ---------------------------------------------------------------- warnings and failures

    public class PointDerivationToleranceFailureEvent : EventBelongsToEntities, IError
    {
        public PointDerivationToleranceFailureEvent(uint point, double horizontalDifference, double verticalDifference, IUnits units)
            : base(point)
        {
            HorizontalDifference = horizontalDifference;
            VerticalDifference = verticalDifference;
        }

        public double HorizontalDifference { get; }

        public double VerticalDifference { get; }

        protected override string Details => "horizontal difference " + EventText.Length(HorizontalDifference) + ", vertical difference " + EventText.Length(VerticalDifference);
    }

    public class PartiallyComputedPointWarning : EventBelongsToEntities
    {
        public PartiallyComputedPointWarning(uint point, CoordComponentType missingComponents)
            : base(point)
        {
            MissingComponents = missingComponents;
        }

        public CoordComponentType MissingComponents { get; }

        protected override string Details => "not computed: " + PointDerivationEvent.ComponentNames(MissingComponents);
    }

    public class NotComputedPointError : EventBelongsToEntities, IError
    {
        public NotComputedPointError(uint point)
            : base(point)
        {
        }
    }

    /// <summary>A station of GNSS-derived points whose own coordinate is of low quality.</summary>
    public class LowQualityBase : EventBelongsToEntities
    {
        public LowQualityBase(uint stationPoint)
            : base(stationPoint)
        {
        }
    }

    public class TiltOrientation : EventBelongsToEntities
    {
        private readonly IUnits units;

        public TiltOrientation(double tilt, uint serialNumber, IUnits units)
            : base(serialNumber)
        {
            Tilt = tilt;
            this.units = units;
        }

        public double Tilt { get; }

        protected override string Details => "tilt " + EventText.Angle(units, Tilt);
    }

    public class TraverseClosureFailure : EventBelongsToEntities, IError
    {
        private readonly IUnits units;

        public TraverseClosureFailure(Traverse traverse, double angularMisclosure, double elevationPrecision, double distanceMisclosure, double horizontalPrecision, IUnits units)
            : base(traverse.SerialNumber)
        {
            Traverse = traverse;
            AngularMisclosure = angularMisclosure;
            ElevationPrecision = elevationPrecision;
            DistanceMisclosure = distanceMisclosure;
            HorizontalPrecision = horizontalPrecision;
            this.units = units;
        }

        public Traverse Traverse { get; }

        public double AngularMisclosure { get; }

        public double ElevationPrecision { get; }

        public double DistanceMisclosure { get; }

        public double HorizontalPrecision { get; }

        protected override string Details => "traverse " + Traverse.Name + ": angular misclosure " + EventText.Angle(units, AngularMisclosure)
            + ", distance misclosure " + EventText.Length(DistanceMisclosure) + ", horizontal precision " + EventText.Number(HorizontalPrecision)
            + ", elevation precision " + EventText.Number(ElevationPrecision);
    }

    public class TraverseNeedsRecomputeFailure : EventBelongsToEntities, IError
    {
        public TraverseNeedsRecomputeFailure(Traverse traverse, Point point, Vector3D shift, IUnits units)
            : base(traverse.SerialNumber)
        {
            Traverse = traverse;
            Point = point;
            Shift = shift;
        }

        public Traverse Traverse { get; }

        public Point Point { get; }

        public Vector3D Shift { get; }

        protected override string Details => "traverse " + Traverse.Name + ": point " + (Point != null ? Point.PointID : "-") + " moved by dN "
            + EventText.Length(Shift.X) + ", dE " + EventText.Length(Shift.Y) + ", dH " + EventText.Length(Shift.Z);
    }

    public class CoordinateTransformationFailure : ICompengineEvent, IError
    {
        public CoordinateTransformationFailure(string error)
        {
            Error = error;
        }

        public string Error { get; }

        public override string ToString()
        {
            return GetType().Name + ": " + Error;
        }
    }

    public class CoordinateTransformationFailureOnPoint : EventBelongsToEntities, IError
    {
        public CoordinateTransformationFailureOnPoint(string error, uint point, string pointId)
            : base(point)
        {
            Error = error;
            PointId = pointId;
        }

        public string Error { get; }

        public string PointId { get; }

        protected override string Details => "point " + PointId + ": " + Error;
    }

    public class ExceptionThrownEvent : ICompengineEvent, IError
    {
        public ExceptionThrownEvent(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString()
        {
            return GetType().Name + ": " + (Exception != null ? Exception.GetType().Name + ": " + Exception.Message : "-");
        }
    }

    public class AngleOfIntersectionBelowCutOff : EventBelongsToEntities
    {
        private readonly IUnits units;

        public AngleOfIntersectionBelowCutOff(uint point, double angle, double minimumAngle, IUnits units)
            : base(point)
        {
            Angle = angle;
            MinimumAngle = minimumAngle;
            this.units = units;
        }

        public double Angle { get; }

        public double MinimumAngle { get; }

        protected override string Details => "intersection angle " + EventText.Angle(units, Angle) + " (minimum " + EventText.Angle(units, MinimumAngle) + ")";
    }

    public class AngleOfIntersectionPoorQuality : EventBelongsToEntities
    {
        public AngleOfIntersectionPoorQuality(uint point, double strengthOfFigure, double maxStrengthOfFigure, double horizontalResidual,
            double maxHorizontalResidual, double verticalResidual, double maxVerticalResidual, IUnits units)
            : base(point)
        {
            StrengthOfFigure = strengthOfFigure;
            MaxStrengthOfFigure = maxStrengthOfFigure;
            HorizontalResidual = horizontalResidual;
            MaxHorizontalResidual = maxHorizontalResidual;
            VerticalResidual = verticalResidual;
            MaxVerticalResidual = maxVerticalResidual;
        }

        public double StrengthOfFigure { get; }

        public double MaxStrengthOfFigure { get; }

        public double HorizontalResidual { get; }

        public double MaxHorizontalResidual { get; }

        public double VerticalResidual { get; }

        public double MaxVerticalResidual { get; }

        protected override string Details => "strength of figure " + EventText.Number(StrengthOfFigure) + " (max " + EventText.Number(MaxStrengthOfFigure)
            + "), horizontal residual " + EventText.Number(HorizontalResidual) + " (max " + EventText.Number(MaxHorizontalResidual)
            + "), vertical residual " + EventText.Number(VerticalResidual) + " (max " + EventText.Number(MaxVerticalResidual) + ")";
    }

    /// <summary>A residual of an observation (by serial) above its tolerance.</summary>
    public abstract class ObservationResidualEvent : EventBelongsToEntities
    {
        private readonly bool isAngle;
        private readonly IUnits units;

        protected ObservationResidualEvent(double residual, uint obsSerial, IUnits units, bool isAngle)
            : base(obsSerial)
        {
            Residual = residual;
            this.units = units;
            this.isAngle = isAngle;
        }

        public double Residual { get; }

        protected override string Details => "residual " + (isAngle ? EventText.Angle(units, Residual) : EventText.Length(Residual));
    }

    public class HorizontalVectorResidual : ObservationResidualEvent
    {
        public HorizontalVectorResidual(double residual, uint obsSerial, IUnits units) : base(residual, obsSerial, units, false)
        {
        }
    }

    public class VerticalVectorResidual : ObservationResidualEvent
    {
        public VerticalVectorResidual(double residual, uint obsSerial, IUnits units) : base(residual, obsSerial, units, false)
        {
        }
    }

    public class HorizontalMtaResidual : ObservationResidualEvent
    {
        public HorizontalMtaResidual(double residual, uint obsSerial, IUnits units) : base(residual, obsSerial, units, true)
        {
        }
    }

    public class VerticalMtaResidual : ObservationResidualEvent
    {
        public VerticalMtaResidual(double residual, uint obsSerial, IUnits units) : base(residual, obsSerial, units, true)
        {
        }
    }

    public class SlopeMtaResidual : ObservationResidualEvent
    {
        public SlopeMtaResidual(double residual, uint obsSerial, IUnits units) : base(residual, obsSerial, units, false)
        {
        }
    }

    /// <summary>An observation (by serial) whose bearing could not be averaged with the others.</summary>
    public class HorizAngleMeanFailure : EventBelongsToEntities, IError
    {
        public HorizAngleMeanFailure(uint obsSerial, ICollection otherObservations)
            : base(obsSerial)
        {
            OtherObservations = new ArrayList(otherObservations);
        }

        public ICollection OtherObservations { get; }

        protected override string Details => "against observations " + EventText.Serials(OtherObservations);
    }
}
