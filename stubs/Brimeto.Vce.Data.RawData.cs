// Stand-in for the office program's raw-data store (Brimeto.Vce.Data.RawData). Not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Optical;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.FeatureCoding;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Interfaces.FeatureCoding;
using Brimeto.Vce.Interfaces.RawData;

namespace Brimeto.Vce.Data.RawData
{
    public enum RawDataStatus
    {
        Active = 0,
        Missing = 1,
        Unused = 2,
        HORIZONTAL = 3,
        Unset = 4,
        Match = 5,
        Normal = Active,
        None = Active,
        Usable = Active,
        Ok = Active,
        Accepted = Active,
        ActiveViewRawData = Active,
        CHECKED = Active,
        kEmpty = Active,
        BOTH = Active,
        Deleted = Missing,
        Bad = Missing,
        Rejected = Unused,
        NONE = Unused,
    }

    public enum ObservationQuality
    {
        Unknown = 0,
        Normal = 1,
        Accepted = Normal,
        Good = Normal,
        NotUsedInComputation = 2,
        Suspicious = 3,
        Medium = Suspicious,
        Poor = Suspicious,
        Bad = 4,
    }

    public enum RDTSObservationType
    {
        Normal = 0,
        Reversed = 1,
        BACK_BEARING = 2,
        Unknown = 3,
        Face_1 = Normal,
        Face_2 = Reversed,
        Face2 = Reversed,
        Reverse = Reversed,
        ReverseFace = Reversed,
        Transit = Reversed,
    }

    public enum RDTSObservationUse
    {
        Normal = 0,
        AngleOnly = 1,
        VerticalOnly = 2,
        NonTurned = 3,
        None = Normal,
        DataCollection = Normal,
        Yes = Normal,
        Marked = Normal,
        HorizontalOnly = AngleOnly,
        DoubtfulNonInstrumentError = VerticalOnly,
    }

    public enum RDPhotoObsUse
    {
        Both = 0,
    }

    public enum SetupType
    {
        Resection = 0,
        TwoPoint = 1,
        ThreePoint = 2,
        ThreeSlope = 3,
        TwoPlaneAngle = 4,
        Benchmark = 5,
        KnownTarget = 6,
        Unknown = 7,
        ISBCheck = 8,
        STSetupBacksight = Resection,
        STSetupCoordinate = TwoPoint,
        STSetupFixedForwardOrientation = TwoPoint,
        STSetupFixedCommonOrientation = ThreePoint,
        CollectedSetup = ThreeSlope,
        SelectedOrientation = TwoPlaneAngle,
    }

    public enum ScaleType
    {
        User = 0,
        FactoredScale = 1,
    }

    public enum VarianceType
    {
        kPPM = 3,
    }

    public enum AzimuthType
    {
        AzimuthAtCentralPoint = 0,
        GridNorthAzimuth = 1,
        LOCAL = 2,
        GRID = AzimuthAtCentralPoint,
        ConvertedFromBearing = GRID,
    }

    public enum TravAdjust
    {
        None = 0,
        Compass = 1,
        Transit = 2,
    }

    public enum ErrorDistributionMethod
    {
        None = 0,
        Equal = 1,
        Proportional = 2,
    }

    public enum GPSSolutionType
    {
    }

    public enum GPSProcessorType
    {
    }

    public interface IUniquelyIdentifyImportedData
    {
    }

    public interface IRawDataFilter
    {
        bool Passed(RawDataBase rdBase);
    }

    public sealed class RawDataKey
    {
        private readonly string name;

        private RawDataKey(string name)
        {
            this.name = name;
        }

        internal static RawDataKey Of(Type type)
        {
            return new RawDataKey(type.Name);
        }

        public static class Observations
        {
            public static readonly RawDataKey Azimuth = new RawDataKey("Observations.Azimuth");
            public static readonly RawDataKey GroundVector = new RawDataKey("Observations.GroundVector");
            public static readonly RawDataKey Laser = new RawDataKey("Observations.Laser");
            public static readonly RawDataKey Leveling = new RawDataKey("Observations.Leveling");
            public static readonly RawDataKey Observation = new RawDataKey("Observations.Observation");
            public static readonly RawDataKey RTKVector = new RawDataKey("Observations.RTKVector");
            public static readonly RawDataKey TotalStation = new RawDataKey("Observations.TotalStation");
            public static readonly RawDataKey MeanTurnedAngle = new RawDataKey("Observations.MeanTurnedAngle");
            public static readonly RawDataKey Photogrammetry = new RawDataKey("Observations.Photogrammetry");
        }

        public static class Stations
        {
            public static readonly RawDataKey TSStation = new RawDataKey("Stations.TSStation");
            public static readonly RawDataKey SimpleStation = new RawDataKey("Stations.SimpleStation");
        }

        public static class Miscellaneous
        {
            public static readonly RawDataKey LevelRun = new RawDataKey("Miscellaneous.LevelRun");
        }

        public override bool Equals(object obj)
        {
            RawDataKey other = obj as RawDataKey;
            return other != null && other.name == name;
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public static bool operator ==(RawDataKey a, RawDataKey b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(RawDataKey a, RawDataKey b)
        {
            return !Equals(a, b);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class FileProperties
    {
        public string FullName { get; set; }

        public string CreationTimeString { get; set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public bool Exists
        {
            get { return File.Exists(FullName); }
        }
    }

    public class RawDataContainer
    {
        private static readonly ConditionalWeakTable<IProject, RawDataContainer> containers = new ConditionalWeakTable<IProject, RawDataContainer>();

        private readonly IProject project;
        private readonly List<RawDataBlock> blocks = new List<RawDataBlock>();
        private readonly Dictionary<string, Point> points = new Dictionary<string, Point>();
        private uint lastSerialNumber;

        private RawDataContainer(IProject project)
        {
            this.project = project;
            RawDataAccess = new RawDataAccess(this);
            Dependencies = new RawDataDependencies(this);
        }

        public delegate bool HasPointCoordinate(uint pointSerial);

        public IRawDataAccess RawDataAccess { get; }

        public RawDataDependencies Dependencies { get; }

        public IEnumerable<RawDataBase> AllRawData
        {
            get { return blocks.SelectMany(b => b); }
        }

        public IEnumerable<uint> AllPoints
        {
            get
            {
                foreach (RDPoint item in AllRawData.OfType<RDPoint>())
                {
                    ProvidePoint(item.PointID);
                }
                return points.Values.Select(p => p.SerialNumber).ToList();
            }
        }

        public IList GetData(uint pointSerial)
        {
            return RawDataAccess.GetData(pointSerial);
        }

        public Point ProvidePoint(string pointId)
        {
            if (pointId == null)
            {
                return null;
            }
            Point point;
            if (!points.TryGetValue(pointId, out point))
            {
                point = new Point(NextSerialNumber(), pointId);
                point.FeatureCodeSource = () => AllRawData.OfType<RDPoint>().Where(r => r.PointID == pointId).OfType<IFeatureCodeHost>()
                    .SelectMany(r => r.FeatureCodes).Select(c => c.Code).FirstOrDefault();
                points.Add(pointId, point);
                Project owner = project as Project;
                if (owner != null)
                {
                    owner.Concordance.Register(point.SerialNumber, point);
                    PointCollection.ProvidePointCollection(owner).Add(point);
                }
            }
            return point;
        }

        public static bool IsSideShotForCompEngine(IRawDataAccess access, uint pointSerial, HasPointCoordinate hasPointCoordinate)
        {
            if (hasPointCoordinate != null && hasPointCoordinate(pointSerial))
            {
                return false;
            }
            if (access.GetData(pointSerial).OfType<RDStationBase>().Any())
            {
                return false;
            }
            HashSet<uint> observingPoints = new HashSet<uint>();
            foreach (RDGenericObs observation in access.GetObservationsTo(pointSerial))
            {
                Point stationPoint = access.FindPoint(observation.Station);
                if (stationPoint != null)
                {
                    observingPoints.Add(stationPoint.SerialNumber);
                }
            }
            return observingPoints.Count == 1;
        }

        internal void Register(RawDataBase item)
        {
            Project owner = project as Project;
            if (owner != null)
            {
                owner.Concordance.Register(item.SerialNumber, item);
            }
        }

        internal void Unregister(RawDataBase item)
        {
            Project owner = project as Project;
            if (owner != null)
            {
                owner.Concordance.Unregister(item.SerialNumber);
            }
        }

        public static RawDataContainer ProvideRawDataContainer(IProject project)
        {
            return containers.GetValue(project, p => new RawDataContainer(p));
        }

        public IEnumerable<RawDataBlock> RawDataBlocks
        {
            get { return blocks; }
        }

        public object Add(Type blockType)
        {
            RawDataBlock block = (RawDataBlock)Activator.CreateInstance(blockType, true);
            block.Attach(this, project, NextSerialNumber());
            blocks.Add(block);
            Project owner = project as Project;
            if (owner != null)
            {
                uint serialNumber = block.SerialNumber;
                owner.TransactionCollector.Record(() => Remove(serialNumber));
            }
            return block;
        }

        public void Remove(uint serialNumber)
        {
            RawDataBlock block = blocks.FirstOrDefault(b => b.SerialNumber == serialNumber);
            if (block == null)
            {
                return;
            }
            blocks.Remove(block);
            block.Detach();
        }

        internal uint NextSerialNumber()
        {
            return ++lastSerialNumber;
        }
    }

    public class RawDataBlock : IImportedFile, IEnumerable<RawDataBase>
    {
        private readonly List<RawDataBase> rawData = new List<RawDataBase>();
        private RawDataContainer container;

        public uint SerialNumber { get; private set; }

        public IProject HostingProject { get; private set; }

        public string JobName { get; set; }

        public FileProperties FileProperties { get; } = new FileProperties();

        public IEnumerable<RawDataBase> RawData
        {
            get { return rawData; }
        }

        public IEnumerable<RDStationBase> Stations
        {
            get { return rawData.OfType<RDStationBase>(); }
        }

        internal void Attach(RawDataContainer owner, IProject project, uint serialNumber)
        {
            container = owner;
            HostingProject = project;
            SerialNumber = serialNumber;
        }

        internal void Detach()
        {
            container = null;
            HostingProject = null;
        }

        public object Add(Guid guid)
        {
            return CreateRawData(guid);
        }

        public object CreateRawData(Guid guid)
        {
            uint serialNumber = container.NextSerialNumber();
            RawDataBase item = (RawDataBase)ComponentFactory.Create(guid, serialNumber);
            item.SerialNumber = serialNumber;
            item.RawDataBlock = this;
            rawData.Add(item);
            container.Register(item);
            return item;
        }

        public object CreateRawDataObs(RDStationBase station, Guid guid, string pointId)
        {
            RDGenericObs observation = (RDGenericObs)CreateRawData(guid);
            observation.PointID = pointId;
            station.AddObservation(observation);
            return observation;
        }

        public object CreateRawDataCoordinate(string pointId, Guid guid)
        {
            RDPoint point = (RDPoint)CreateRawData(guid);
            point.PointID = pointId;
            return point;
        }

        public bool Contains(uint serialNumber)
        {
            return Find(serialNumber) != null;
        }

        public void Remove(uint serialNumber)
        {
            RawDataBase item = Find(serialNumber);
            if (item == null)
            {
                return;
            }
            rawData.Remove(item);
            item.RawDataBlock = null;
            container.Unregister(item);

            RDGenericObs observation = item as RDGenericObs;
            if (observation != null && observation.Station != null)
            {
                observation.Station.RemoveObservation(observation);
            }

            RDStationBase station = item as RDStationBase;
            if (station != null)
            {
                foreach (RDGenericObs stationObservation in station.ObservationsUnsorted.ToList())
                {
                    Remove(stationObservation.SerialNumber);
                }
            }

            RDTotalStation totalStation = item as RDTotalStation;
            if (totalStation != null)
            {
                foreach (RDTSOrientation orientation in totalStation.Orientations)
                {
                    Remove(orientation.SerialNumber);
                }
            }
        }

        public void RemoveFromProject()
        {
            container.Remove(SerialNumber);
        }

        public IEnumerator<RawDataBase> GetEnumerator()
        {
            return rawData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private RawDataBase Find(uint serialNumber)
        {
            return rawData.FirstOrDefault(item => item.SerialNumber == serialNumber);
        }
    }

    public abstract class RawDataBase : IUniquelyIdentifyImportedData
    {
        protected RawDataBase()
        {
        }

        protected RawDataBase(uint serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public uint SerialNumber { get; internal set; }

        public RawDataBlock RawDataBlock { get; internal set; }

        public virtual RawDataKey RawDataKey
        {
            get { return RawDataKey.Of(GetType()); }
        }
    }

    [Guid("b098f1a9-dfb6-4db6-9a49-5901c5fc2fd8")]
    public class RDPoint : RawDataBase, IPointIDProvider
    {
        public RDPoint()
        {
        }

        protected RDPoint(uint serialNumber) : base(serialNumber)
        {
        }

        public string PointID { get; set; } = string.Empty;

        public RawDataStatus Status { get; set; }
    }

    [Guid("70e88c35-21fd-487e-a784-4e49df217331")]
    public class RDStationBase : RDPoint
    {
        private readonly List<RDGenericObs> observations = new List<RDGenericObs>();

        public RDStationBase()
        {
        }

        protected RDStationBase(uint serialNumber) : base(serialNumber)
        {
        }

        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Stations.SimpleStation; }
        }

        public IList<RDGenericObs> ObservationsUnsorted
        {
            get { return observations; }
        }

        public IList<RDGenericObs> ObservationsSorted
        {
            get { return observations.OrderBy(o => o.SerialNumber).ToList(); }
        }

        public uint StationSetupSerialNumber
        {
            get { return SerialNumber; }
        }

        internal virtual void AddObservation(RDGenericObs observation)
        {
            observation.Station = this;
            observations.Add(observation);
        }

        internal virtual void RemoveObservation(RDGenericObs observation)
        {
            observations.Remove(observation);
        }
    }

    public class RDImageStation : RDStationBase
    {
        public RDImageStation()
        {
        }

        protected RDImageStation(uint serialNumber) : base(serialNumber)
        {
        }

        public double RawInstrumentHeight { get; set; } = double.NaN;

        public double InstrumentHeight
        {
            get { return RawInstrumentHeight; }
        }

        public double RefractionCoefficient { get; set; } = double.NaN;

        public bool ApplyCurvature { get; set; }
    }

    [Guid("5f0b7a51-0f2e-4a44-9d5c-77c6b1e0a3d2")]
    public class RDLaserBase : RDStationBase
    {
        public RDLaserBase()
        {
        }

        protected RDLaserBase(uint serialNumber) : base(serialNumber)
        {
        }

        public double InstrumentHeight { get; set; } = double.NaN;
    }

    public class TSInstrument
    {
        public string Model { get; set; }

        public double CenteringError { get; set; } = double.NaN;

        public double TargetCenteringError { get; set; } = double.NaN;

        public double HorizontalCircleReadingPrecision { get; set; } = double.NaN;

        public double VerticaCircleReadingPrecision { get; set; } = double.NaN;

        public ProportionalError EDMPrecision { get; set; }

        public double HzCollimation { get; set; }

        public double VCollimation { get; set; }

        public double EDMOffsetCorrection { get; set; }

        public double JConstant { get; set; }

        public double NConstant { get; set; }

        public InstrumentMountType InstrumentMountType { get; set; }
    }

    [Guid("394b9a8c-4716-4569-9c85-24730a939bec")]
    public class RDTotalStation : RDImageStation
    {
        private readonly List<RDTSOrientation> orientations = new List<RDTSOrientation>();

        public RDTotalStation()
        {
        }

        public RDTotalStation(uint serialNumber) : base(serialNumber)
        {
        }

        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Stations.TSStation; }
        }

        public HeightMeasurementMethod HeightMethod { get; set; }

        public double ScaleFactor { get; set; } = 1.0;

        public double Pressure { get; set; } = double.NaN;

        public double Temperature { get; set; } = double.NaN;

        public double SlopeDistanceAthmospericPPMCorrection { get; set; }

        public bool ApplyRefraction { get; set; }

        public TSInstrument Instrument { get; } = new TSInstrument();

        public SetupType SetupType { get; set; }

        public ScaleType ScaleType { get; set; }

        public double OrientationAngle { get; set; } = double.NaN;

        public RDTotalStation StationSetup
        {
            get { return this; }
        }

        public IList<RawDataBase> SetupItems
        {
            get { return ObservationsSorted.Cast<RawDataBase>().ToList(); }
        }

        public List<RDTSRounds> Rounds { get; } = new List<RDTSRounds>();

        public IEnumerable<RDAzimuth> Azimuths
        {
            get { return ObservationsSorted.OfType<RDAzimuth>(); }
        }

        public List<RDTSOrientation> Orientations
        {
            get { return orientations; }
        }

        public RDTSOrientation CurrentOrientation { get; private set; }

        public void AddOrientation(RDTSOrientation orientation)
        {
            orientations.Add(orientation);
            CurrentOrientation = orientation;
        }

        internal override void AddObservation(RDGenericObs observation)
        {
            base.AddObservation(observation);
            RDTSObservation tsObservation = observation as RDTSObservation;
            if (tsObservation != null && CurrentOrientation != null)
            {
                CurrentOrientation.Observations.Add(tsObservation);
                tsObservation.Orientation = CurrentOrientation;
            }
        }

        internal override void RemoveObservation(RDGenericObs observation)
        {
            base.RemoveObservation(observation);
            RDTSObservation tsObservation = observation as RDTSObservation;
            if (tsObservation == null)
            {
                return;
            }
            foreach (RDTSOrientation orientation in orientations)
            {
                orientation.Observations.Remove(tsObservation);
                orientation.BacksightObservations.Remove(tsObservation);
            }
        }
    }

    [Guid("b74e7fec-3e99-484a-8a7d-3a59669ff0fe")]
    public class RDPhotoStation : RDImageStation, IHaveStationSetup
    {
        public enum PhotoInstrumentType
        {
            Camera = 0,
        }

        public PhotoInstrumentType InstrumentType { get; set; }
    }

    [Guid("f1f27e5c-ed8d-4997-8135-10bf63dea706")]
    public class RDTSOrientation : RawDataBase
    {
        public List<RDTSObservation> Observations { get; } = new List<RDTSObservation>();

        public List<RDTSObservation> BacksightObservations { get; } = new List<RDTSObservation>();

        public List<RDTSObservation> FirstBackSightObservations
        {
            get
            {
                RDTSObservation first = BacksightObservations.FirstOrDefault();
                return first == null ? new List<RDTSObservation>() : BacksightObservations.Where(o => o.PointID == first.PointID).ToList();
            }
        }

        public void SetBacksightObservation(RDTSObservation observation)
        {
            BacksightObservations.Add(observation);
            observation.Orientation = this;
        }

        public RDTSObservation FindBackSightObservation(RDTSObservation observation)
        {
            if (BacksightObservations.Contains(observation))
            {
                return observation;
            }
            RDTSObservation sameFace = BacksightObservations.FirstOrDefault(o => o.ObservationType == observation.ObservationType);
            return sameFace ?? BacksightObservations.FirstOrDefault();
        }
    }

    [Guid("0b6d3f5e-8c1a-4b7e-a5d2-3e9f1c7a4b60")]
    public class RDTSRounds : RawDataBase
    {
        public List<RDTSRound> Rounds { get; } = new List<RDTSRound>();

        public List<RDTSObservation> Observations
        {
            get { return Rounds.SelectMany(r => r.Observations).ToList(); }
        }
    }

    [Guid("c2e4a8b1-6d3f-47a9-b0e5-91d7f2c6a384")]
    public class RDTSRound : RawDataBase
    {
        public RDTSRounds Rounds { get; set; }

        public List<RDTSObservation> Observations { get; } = new List<RDTSObservation>();
    }

    [Guid("a4db23f5-3c78-4d65-99cc-0214c7b830cc")]
    public class RDGenericObs : RDPoint
    {
        public RDGenericObs()
        {
        }

        protected RDGenericObs(uint serialNumber) : base(serialNumber)
        {
        }

        public RDStationBase Station { get; internal set; }

        public ObservationQuality Quality { get; set; } = ObservationQuality.Normal;
    }

    [Guid("36d0dcd8-254e-4f80-bd8f-6adc8fffe499")]
    public class RDTSObservation : RDGenericObs, IFeatureCodeHost, ITSObservation
    {
        public RDTSObservation()
        {
        }

        public RDTSObservation(uint serialNumber) : base(serialNumber)
        {
        }

        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.TotalStation; }
        }

        public double HzCircleReading { get; private set; } = double.NaN;

        public double VtCircleReading { get; private set; } = double.NaN;

        public double EDMDistance { get; private set; } = double.NaN;

        public double RawSlopeDistance
        {
            get { return EDMDistance; }
        }

        public double HzAngleStdDev { get; private set; } = double.NaN;

        public double VAngleStdDev { get; private set; } = double.NaN;

        public double DistStdDev { get; private set; } = double.NaN;

        public RDTSObservationType ObservationType { get; private set; }

        public double RawTargetHeight { get; private set; } = double.NaN;

        public HeightMeasurementMethod HeightMeasurementMethod { get; private set; }

        public double PrismConstant { get; private set; }

        public double PrismOffset { get; private set; }

        public IList<FeatureCode> FeatureCodes { get; } = new List<FeatureCode>();

        public RDTSObservationUse ObservationUse { get; set; }

        public int PrismType { get; set; }

        public RDTSOrientation Orientation { get; internal set; }

        public RDMeanTurnedAngle MTA { get; internal set; }

        public RDTSRound Round { get; set; }

        public RDTotalStation TSStation
        {
            get { return Station as RDTotalStation; }
        }

        public bool IsBackSight
        {
            get { return Orientation != null && Orientation.BacksightObservations.Contains(this); }
        }

        public double SlopeDistance
        {
            get { return EDMDistance; }
        }

        public double EdmDistance
        {
            get { return EDMDistance; }
        }

        public double TargetHeight
        {
            get { return RawTargetHeight; }
        }

        public IHorizontalAngle HorizontalAngle
        {
            get
            {
                List<RDTSObservation> backReadings = Orientation == null ? new List<RDTSObservation>() : Orientation.BacksightObservations;
                return new HorizontalAngleReadings(new List<RDTSObservation> { this }, backReadings);
            }
        }

        public void SetHzCircleReading(double value)
        {
            HzCircleReading = value;
        }

        public void SetVCircleReading(double value)
        {
            VtCircleReading = value;
        }

        public void SetEDMDistance(double value)
        {
            EDMDistance = value;
        }

        public void SetHzAngleStdDev(double value)
        {
            HzAngleStdDev = value;
        }

        public void SetVAngleStdDev(double value)
        {
            VAngleStdDev = value;
        }

        public void SetDistStdDev(double value)
        {
            DistStdDev = value;
        }

        public void SetObservationType(RDTSObservationType value)
        {
            ObservationType = value;
        }

        public void SetRawTargetHeight(double value)
        {
            RawTargetHeight = value;
        }

        public void SetHeightMeasurementMethod(HeightMeasurementMethod value)
        {
            HeightMeasurementMethod = value;
        }

        public void SetPrismConstant(double value)
        {
            PrismConstant = value;
        }

        public void SetPrismOffset(double value)
        {
            PrismOffset = value;
        }
    }

    [Guid("b67c9d4b-f4eb-444f-bc95-910f55d9e700")]
    /// <summary>
    /// The mean of the face readings to one target: a total-station observation whose values are
    /// the means of its readings.
    /// </summary>
    public class RDMeanTurnedAngle : RDTSObservation, ITSObservation
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.MeanTurnedAngle; }
        }

        public List<RDGenericObs> Observations { get; } = new List<RDGenericObs>();

        public void AddObservation(RDGenericObs observation)
        {
            Observations.Add(observation);
            RDTSObservation reading = observation as RDTSObservation;
            if (reading != null)
            {
                reading.MTA = this;
            }
            RDTSObservation first = FirstReading;
            if (first != null)
            {
                Orientation = first.Orientation;
                SetRawTargetHeight(first.RawTargetHeight);
                SetPrismConstant(first.PrismConstant);
                SetPrismOffset(first.PrismOffset);
            }
            SetHzCircleReading(new HorizontalAngleReadings(Readings, new List<RDTSObservation>()).HzAngle);
            SetVCircleReading(Mean(Readings.Select(Face1Zenith)));
            SetEDMDistance(Mean(Readings.Select(o => o.EDMDistance)));
        }

        public RDTSRounds Rounds { get; set; }

        private List<RDTSObservation> Readings
        {
            get { return Observations.OfType<RDTSObservation>().Where(o => o.Status == RawDataStatus.Normal).ToList(); }
        }

        private RDTSObservation FirstReading
        {
            get { return Observations.OfType<RDTSObservation>().FirstOrDefault(); }
        }

        public new bool IsBackSight
        {
            get { return Observations.OfType<RDTSObservation>().Any(o => o.IsBackSight); }
        }

        public new IHorizontalAngle HorizontalAngle
        {
            get
            {
                List<RDTSObservation> backReadings = Orientation == null ? new List<RDTSObservation>() : Orientation.BacksightObservations;
                return new HorizontalAngleReadings(Readings, backReadings);
            }
        }

        public IHorizontalAngle IHorizontalAngle
        {
            get { return HorizontalAngle; }
        }

        public IVerticalAngle IVerticalAngle
        {
            get
            {
                double mean = VtCircleReading;
                return new MeanResiduals(Readings.Select(o => (ITSMeanResidual)new MeanResidual(o.SerialNumber, Face1Zenith(o) - mean)).ToList());
            }
        }

        public ISlopeDistance ISlopeDistance
        {
            get
            {
                double mean = SlopeDistance;
                return new MeanResiduals(Readings.Where(o => !double.IsNaN(o.EDMDistance))
                    .Select(o => (ITSMeanResidual)new MeanResidual(o.SerialNumber, o.EDMDistance - mean)).ToList());
            }
        }

        private static double Face1Zenith(RDTSObservation reading)
        {
            double zenith = reading.VtCircleReading;
            return reading.ObservationType == RDTSObservationType.Reversed ? 2.0 * Math.PI - zenith : zenith;
        }

        private static double Mean(IEnumerable<double> values)
        {
            List<double> valid = values.Where(v => !double.IsNaN(v)).ToList();
            return valid.Count == 0 ? double.NaN : valid.Average();
        }
    }

    public interface ITSObservation
    {
        IHorizontalAngle HorizontalAngle { get; }

        bool IsBackSight { get; }

        RDTSObservationType ObservationType { get; }

        RDTSObservationUse ObservationUse { get; }

        double PrismConstant { get; }

        double PrismOffset { get; }

        int PrismType { get; }

        ObservationQuality Quality { get; }

        double SlopeDistance { get; }

        double EdmDistance { get; }

        RawDataStatus Status { get; }

        RDTotalStation TSStation { get; }

        double TargetHeight { get; }

        double VtCircleReading { get; }
    }

    public interface IHorizontalAngle
    {
        double HzAngle { get; }

        List<RDTSObservation> HzAngleForeReadings { get; }

        List<RDTSObservation> HzAngleBackReadings { get; }

        List<ITSMeanResidual> HzAngleResiduals { get; }
    }

    public interface IVerticalAngle
    {
        List<ITSMeanResidual> VtAngleResiduals { get; }
    }

    public interface ISlopeDistance
    {
        List<ITSMeanResidual> SlopeResiduals { get; }
    }

    public interface ITSMeanResidual
    {
        double Residual { get; }
    }

    public class MeanResidual : ITSMeanResidual
    {
        public MeanResidual(uint observationSerial, double residual)
        {
            ObservationSerial = observationSerial;
            Residual = residual;
        }

        public uint ObservationSerial { get; }

        public double Residual { get; }
    }

    public class MeanResiduals : IVerticalAngle, ISlopeDistance
    {
        private readonly List<ITSMeanResidual> residuals;

        public MeanResiduals(List<ITSMeanResidual> residuals)
        {
            this.residuals = residuals;
        }

        public List<ITSMeanResidual> VtAngleResiduals
        {
            get { return residuals; }
        }

        public List<ITSMeanResidual> SlopeResiduals
        {
            get { return residuals; }
        }
    }

    public class HorizontalAngleReadings : IHorizontalAngle
    {
        public HorizontalAngleReadings(List<RDTSObservation> foreReadings, List<RDTSObservation> backReadings)
        {
            HzAngleForeReadings = foreReadings;
            HzAngleBackReadings = backReadings;
        }

        public List<RDTSObservation> HzAngleForeReadings { get; }

        public List<RDTSObservation> HzAngleBackReadings { get; }

        public double HzAngle
        {
            get
            {
                double sumSin = 0.0;
                double sumCos = 0.0;
                int count = 0;
                foreach (RDTSObservation reading in HzAngleForeReadings)
                {
                    double direction = Face1Direction(reading);
                    if (double.IsNaN(direction))
                    {
                        continue;
                    }
                    sumSin += Math.Sin(direction);
                    sumCos += Math.Cos(direction);
                    count++;
                }
                if (count == 0)
                {
                    return double.NaN;
                }
                double mean = Math.Atan2(sumSin, sumCos);
                return mean < 0.0 ? mean + 2.0 * Math.PI : mean;
            }
        }

        public List<ITSMeanResidual> HzAngleResiduals
        {
            get
            {
                double mean = HzAngle;
                List<ITSMeanResidual> residuals = new List<ITSMeanResidual>();
                foreach (RDTSObservation reading in HzAngleForeReadings)
                {
                    double difference = Face1Direction(reading) - mean;
                    if (double.IsNaN(difference))
                    {
                        continue;
                    }
                    residuals.Add(new MeanResidual(reading.SerialNumber, Math.Atan2(Math.Sin(difference), Math.Cos(difference))));
                }
                return residuals;
            }
        }

        private static double Face1Direction(RDTSObservation reading)
        {
            double direction = reading.HzCircleReading;
            return reading.ObservationType == RDTSObservationType.Reversed ? direction - Math.PI : direction;
        }
    }

    [Guid("69bac994-8746-4be8-a316-b85f96f8022d")]
    public class RDAzimuth : RDGenericObs
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.Azimuth; }
        }

        public double Azimuth { get; private set; } = double.NaN;

        public AzimuthType AzimuthType { get; private set; }

        public double AzimuthStdDev { get; set; } = double.NaN;

        public void SetAzimuth(double azimuth, AzimuthType azimuthType, RawDataStatus status)
        {
            Azimuth = azimuth;
            AzimuthType = azimuthType;
            Status = status;
        }
    }

    [Guid("f3526c0c-96ef-4da6-ab2e-b372cd4aac32")]
    public class RDCoordinate : RDPoint, IFeatureCodeHost
    {
        public ICoordinate Coordinate { get; set; }

        public IList<FeatureCode> FeatureCodes { get; } = new List<FeatureCode>();
    }

    [Guid("1e06c967-98e5-48f5-a93a-f1695ba39a2d")]
    public class RDNote : RawDataBase
    {
        public List<string> Notes { get; } = new List<string>();

        public void AddNote(string note)
        {
            Notes.Add(note);
        }
    }

    [Guid("e8fe62e4-fb72-4d38-be16-e63b2a6750a7")]
    public class RDRelatedFile : RawDataBase
    {
        public FileProperties FileProperties { get; } = new FileProperties();
    }

    [Guid("9fb6252d-1bef-4e77-b5ea-3050073864ed")]
    public class RDInitialization : RDPoint
    {
        public GPSTime Time { get; set; }
    }

    [Guid("bb8f279a-c326-42e2-92ff-adce996a4fa7")]
    public class RDTraverse : RawDataBase
    {
        private readonly List<string> stationPointIds = new List<string>();

        public string Name { get; set; }

        public IList<string> StationPointIDs
        {
            get { return stationPointIds; }
        }

        public TraverseResult Result { get; set; }

        public string BackSightPointID { get; private set; }

        public double BackSightAzimuth { get; private set; } = double.NaN;

        public string ForeSightPointID { get; private set; }

        public double ForeSightAzimuth { get; private set; } = double.NaN;

        public void SetStationPointIDs(ArrayList pointIds)
        {
            stationPointIds.Clear();
            foreach (string pointId in pointIds)
            {
                stationPointIds.Add(pointId);
            }
        }

        public void SetBackSight(string pointId, double azimuth)
        {
            BackSightPointID = pointId;
            BackSightAzimuth = azimuth;
        }

        public void SetForeSight(string pointId, double azimuth)
        {
            ForeSightPointID = pointId;
            ForeSightAzimuth = azimuth;
        }
    }

    public class TraverseResult
    {
        public bool IsLatest { get; set; }

        public uint[] AdjustedPoints { get; set; } = new uint[0];

        public DateTime AdjustmentDateUTC { get; set; }

        public TraverseAdjustmentMode AdjustmentMode { get; set; }

        public TraverseOrientationSource FirstOrientation { get; set; }

        public TraverseOrientationSource LastOrientation { get; set; }

        public double BacksightAzimuthUsed { get; set; } = double.NaN;

        public double ForesightAzimuthUsed { get; set; } = double.NaN;

        public double RawEastingMisclosure { get; set; } = double.NaN;

        public double RawNorthingMisclosure { get; set; } = double.NaN;

        public double FinalEastingMisclosure { get; set; } = double.NaN;

        public double FinalNorthingMisclosure { get; set; } = double.NaN;

        public double FinalElevationMisclosure { get; set; } = double.NaN;

        public double ElevationPrecision { get; set; } = double.NaN;

        public double LongitudinalMisclosure { get; set; } = double.NaN;

        public double TransversalMisclosure { get; set; } = double.NaN;

        public double RawLongitudinalMisclosure { get; set; } = double.NaN;

        public double RawTransversalMisclosure { get; set; } = double.NaN;

        public List<TraverseStationResult> StationResults { get; set; } = new List<TraverseStationResult>();

        public List<TraversePointResult> FixedPointResults { get; set; } = new List<TraversePointResult>();

        public double RawAngularMisclosure { get; set; } = double.NaN;

        public double RawDistanceMisclosure { get; set; } = double.NaN;

        public double RawPrecision { get; set; } = double.NaN;

        public TravAdjust AdjustmentType { get; set; }

        public ErrorDistributionMethod AngularDistribution { get; set; }

        public ErrorDistributionMethod ElevationDistribution { get; set; }

        public double AngularMisclosure { get; set; } = double.NaN;

        public double EastingMisclosure { get; set; } = double.NaN;

        public double NorthingMisclosure { get; set; } = double.NaN;

        public double ElevationMisclosure { get; set; } = double.NaN;

        public double DistanceMisclosure { get; set; } = double.NaN;

        public double HorizontalPrecision { get; set; } = double.NaN;

        public double TraverseLength { get; set; } = double.NaN;

        public bool IsOfficeComputed { get; set; }
    }

    public class TraverseStationResult
    {
        public TraverseStationResult(uint stationSerial, bool isFixed, double azimuthBeforeAdjustment, double azimuthAfterAdjustment,
            double reducedHzDistance, double reducedVtDistance, double reducedHzDistanceRev, double reducedHzDistanceFwd,
            double reducedVtDistanceRev, double reducedVtDistanceFwd, Point3D positionBeforeAdjustment, Point3D positionAfterAdjustment)
        {
            StationSerial = stationSerial;
            IsFixed = isFixed;
            AzimuthBeforeAdjustment = azimuthBeforeAdjustment;
            AzimuthAfterAdjustment = azimuthAfterAdjustment;
            ReducedHzDistance = reducedHzDistance;
            ReducedVtDistance = reducedVtDistance;
            ReducedHzDistanceRev = reducedHzDistanceRev;
            ReducedHzDistanceFwd = reducedHzDistanceFwd;
            ReducedVtDistanceRev = reducedVtDistanceRev;
            ReducedVtDistanceFwd = reducedVtDistanceFwd;
            PositionBeforeAdjustment = positionBeforeAdjustment;
            PositionAfterAdjustment = positionAfterAdjustment;
        }

        public uint StationSerial { get; }

        public bool IsFixed { get; }

        public double AzimuthBeforeAdjustment { get; }

        public double AzimuthAfterAdjustment { get; }

        public double ReducedHzDistance { get; }

        public double ReducedVtDistance { get; }

        public double ReducedHzDistanceRev { get; }

        public double ReducedHzDistanceFwd { get; }

        public double ReducedVtDistanceRev { get; }

        public double ReducedVtDistanceFwd { get; }

        public Point3D PositionBeforeAdjustment { get; }

        public Point3D PositionAfterAdjustment { get; }
    }

    public class TraversePointResult
    {
        public TraversePointResult(uint pointSerial, double northing, double easting, double elevation)
        {
            PointSerial = pointSerial;
            Northing = northing;
            Easting = easting;
            Elevation = elevation;
        }

        public uint PointSerial { get; }

        public double Northing { get; }

        public double Easting { get; }

        public double Elevation { get; }
    }

    public class MediaFilePoints
    {
    }

    public interface IRawDataBlockProcessor
    {
        bool Process(RawDataBlock block, RawDataProcessorContext context);
    }

    public class PotentialCalibrationPointPair
    {
        public PotentialCalibrationPointPair(string gpsPointId, string gridPointId, CalibrationUse use)
        {
            GPSPointID = gpsPointId;
            GridPointID = gridPointId;
            Use = use;
        }

        public string GPSPointID { get; }

        public string GridPointID { get; }

        public CalibrationUse Use { get; }
    }

    public class CalibrationPairProcessor : IRawDataBlockProcessor
    {
        public List<PotentialCalibrationPointPair> PotentialPairs { get; } = new List<PotentialCalibrationPointPair>();

        public void AddPotentialPair(PotentialCalibrationPointPair pair)
        {
            PotentialPairs.Add(pair);
        }

        public bool Process(RawDataBlock block, RawDataProcessorContext context)
        {
            return true;
        }
    }

    public class MediaFileProcessor : IRawDataBlockProcessor
    {
        public MediaFileProcessor(MediaFilePoints mediaFilePoints)
        {
            MediaFilePoints = mediaFilePoints;
        }

        public MediaFilePoints MediaFilePoints { get; }

        public bool Process(RawDataBlock block, RawDataProcessorContext context)
        {
            return true;
        }
    }

    public class RawDataProcessorContext
    {
        private readonly List<IRawDataBlockProcessor> processors = new List<IRawDataBlockProcessor>();

        public RawDataProcessorContext(Project project)
        {
            Project = project;
        }

        public Project Project { get; }

        public IList<IRawDataBlockProcessor> Processors
        {
            get { return processors; }
        }

        public int MaxDuplicatePoints { get; set; }

        public ICoordinateSystemUI ImportDialogs { get; set; }

        public ImportInformation Report { get; set; }

        public DuplicationProcessor DuplicationProcessor { get; set; }

        public void AddProcessor(IRawDataBlockProcessor processor)
        {
            processors.Add(processor);
        }
    }

    public class RawDataProcessor
    {
        private readonly RawDataBlock block;
        private readonly RawDataProcessorContext context;
        private int progressId;
        private Action<int, int> progress;

        public RawDataProcessor(RawDataBlock block, RawDataProcessorContext context)
        {
            this.block = block;
            this.context = context;
        }

        public bool Success { get; private set; }

        public void SetProgressInfo(int progressId, Action<int, int> progress)
        {
            this.progressId = progressId;
            this.progress = progress;
        }

        public void Process()
        {
            Success = false;
            int count = context.Processors.Count;
            for (int i = 0; i < count; i++)
            {
                if (!context.Processors[i].Process(block, context))
                {
                    return;
                }
                if (progress != null)
                {
                    progress(progressId, (i + 1) * 100 / count);
                }
            }
            Success = true;
            RawDataContainer container = RawDataContainer.ProvideRawDataContainer(block.HostingProject);
            foreach (RDPoint item in block.OfType<RDPoint>())
            {
                Point point = container.ProvidePoint(item.PointID);
                RDCoordinate coordinate = item as RDCoordinate;
                if (coordinate != null && coordinate.Coordinate != null)
                {
                    point.Coordinates.Add(coordinate.Coordinate);
                }
            }
        }
    }

    public class DuplicationProcessor
    {
        public enum MatchPolicy
        {
            All = 0,
        }

        private readonly RawDataBlock block;
        private readonly MatchPolicy policy;
        private readonly ImportMidProcessDelegate midProcess;

        private DuplicationProcessor(RawDataBlock block, ImportMergeAction mergeAction, MatchPolicy policy, ImportMidProcessDelegate midProcess)
        {
            this.block = block;
            MergeAction = mergeAction;
            this.policy = policy;
            this.midProcess = midProcess;
        }

        public static DuplicationProcessor CreateDuplicationProcessor(RawDataBlock block, ImportMergeAction mergeAction, MatchPolicy policy, ImportMidProcessDelegate midProcess)
        {
            return new DuplicationProcessor(block, mergeAction, policy, midProcess);
        }

        public ImportMergeAction MergeAction { get; }

        public bool CanMergeDuplications
        {
            get
            {
                HashSet<string> pointIds = new HashSet<string>(block.OfType<RDCoordinate>().Select(c => c.PointID));
                RawDataContainer container = RawDataContainer.ProvideRawDataContainer(block.HostingProject);
                return container.RawDataBlocks
                    .Where(other => other != block)
                    .SelectMany(other => other.OfType<RDCoordinate>())
                    .Any(c => pointIds.Contains(c.PointID));
            }
        }

        public void Process()
        {
        }

        public void ProcessFinal()
        {
        }
    }

    public interface IPointIDProvider
    {
        string PointID { get; }
    }

    public interface IRequestComputeStation
    {
        bool RequestCompute { get; }
    }

    public interface IHaveStationSetup
    {
        uint StationSetupSerialNumber { get; }
    }

    public interface ICalcGridVariance
    {
        void CalcGridVariance(IConcordanceAccess concordance, out double horizontalVariance, out double verticalVariance, out VarianceType varianceType);
    }

    public interface ICalculateTiltData
    {
        bool IsTiltCompensated { get; }

        void CalculateTiltData(out double x, out double tilt, out double pitch, out double roll);
    }

    [Guid("3c1f6a2e-94b7-4d0a-8e21-5b7d9c4f1a06")]
    public class RDLevelObservation : RDGenericObs
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.Leveling; }
        }

        public double DeltaElevation { get; set; } = double.NaN;
    }

    [Guid("8a4e2d7c-1b6f-4c93-a0d5-6e2f8b1c7d49")]
    public class RDLaser : RDGenericObs
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.Laser; }
        }

        public double Azimuth { get; set; } = double.NaN;

        public double Declination { get; set; } = double.NaN;

        public double SlopeDistance { get; set; } = double.NaN;

        public double VerticalAngle { get; set; } = double.NaN;

        public double TargetHeight { get; set; } = double.NaN;
    }

    [Guid("d6b3f1a8-2c7e-4f05-9b14-a8e3c5d2f760")]
    public class RDGroundVector : RDGenericObs
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.GroundVector; }
        }

        public double Azimuth { get; set; } = double.NaN;

        public double GroundDistance { get; set; } = double.NaN;

        public double GridDistance { get; set; } = double.NaN;

        public double VerticalDistance { get; set; } = double.NaN;
    }

    [Guid("e1a7c4d9-5f2b-4e86-b3c0-7d9a2f6e1b58")]
    public class RDPhotoObs : RDGenericObs
    {
        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.Photogrammetry; }
        }

        public bool IsBackSight { get; set; }

        public double TargetHeight { get; set; } = double.NaN;

        public double PixelStdDev { get; set; } = double.NaN;

        public RDPhotoObsUse ObservationUse { get; set; }

        public Vector3D RayOrigin { get; set; } = Vector3D.Invalid;

        public Vector3D RayDirection { get; set; } = Vector3D.Invalid;

        public void GetRay(out Vector3D origin, out Vector3D ray)
        {
            origin = RayOrigin;
            ray = RayDirection;
        }
    }

    [Guid("4f9d2b6a-7e1c-4a38-85f3-c0b6e2d9a417")]
    public class RTKVector : RDGenericObs, ICalculateTiltData
    {
        public enum VectorType
        {
            WGS84 = 0,
            ORIGINALLY_RECORDED = 1,
            CALCULATED_BY_NAIL_AND_VECTOR = 2,
        }

        public class TiltInfo
        {
            public bool IsValid { get; set; }
        }

        public override RawDataKey RawDataKey
        {
            get { return RawDataKey.Observations.RTKVector; }
        }

        public VectorType RawVectorType { get; set; }

        public SymmetricMatrix VarCovarMatrix { get; set; }

        public double DeltaX { get; set; } = double.NaN;

        public double DeltaY { get; set; } = double.NaN;

        public double DeltaZ { get; set; } = double.NaN;

        public double DeltaXGround { get; set; } = double.NaN;

        public double DeltaYGround { get; set; } = double.NaN;

        public double DeltaZGround { get; set; } = double.NaN;

        public bool ApplyTiltCompensation { get; set; }

        public TiltInfo TiltInformation { get; } = new TiltInfo();

        public bool IsTiltCompensated
        {
            get { return ApplyTiltCompensation && TiltInformation.IsValid; }
        }

        public double TiltX { get; set; } = double.NaN;

        public double Tilt { get; set; } = double.NaN;

        public double Pitch { get; set; } = double.NaN;

        public double Roll { get; set; } = double.NaN;

        public void CalculateTiltData(out double x, out double tilt, out double pitch, out double roll)
        {
            x = TiltX;
            tilt = Tilt;
            pitch = Pitch;
            roll = Roll;
        }

        public void CalculateGroundVector(ICoordinate reference, bool referenceIsStart, out double[] deltaGroundXYZ)
        {
            double sign = referenceIsStart ? 1.0 : -1.0;
            deltaGroundXYZ = new double[] { sign * DeltaXGround, sign * DeltaYGround, sign * DeltaZGround };
        }

        public void CalcStatistics(out double minError, out double maxError, out double minPPM, out double maxPPM, out double meanPPM)
        {
            minError = maxError = minPPM = maxPPM = meanPPM = double.NaN;
            if (VarCovarMatrix == null)
            {
                return;
            }
            double length = Math.Sqrt(DeltaX * DeltaX + DeltaY * DeltaY + DeltaZ * DeltaZ);
            double[] errors = new double[3];
            for (int i = 0; i < 3; i++)
            {
                errors[i] = Math.Sqrt(VarCovarMatrix[i, i]);
            }
            minError = errors.Min();
            maxError = errors.Max();
            minPPM = minError / length * 1e6;
            maxPPM = maxError / length * 1e6;
            meanPPM = errors.Average() / length * 1e6;
        }
    }

    public static class Reductions
    {
        public static double ApplyEDMOffsetCorrection(ITSObservation observation, double slopeDistance)
        {
            RDTotalStation station = observation.TSStation;
            if (station == null || double.IsNaN(station.Instrument.EDMOffsetCorrection))
            {
                return slopeDistance;
            }
            return slopeDistance + station.Instrument.EDMOffsetCorrection;
        }

        public static double ApplyAtmosphericPPMCorrection(ITSObservation observation, double slopeDistance)
        {
            RDTotalStation station = observation.TSStation;
            if (station == null || double.IsNaN(station.SlopeDistanceAthmospericPPMCorrection))
            {
                return slopeDistance;
            }
            return slopeDistance * (1.0 + station.SlopeDistanceAthmospericPPMCorrection * 1e-6);
        }
    }

    public interface IRawDataAccess
    {
        IEnumerable<IRawDataFilter> Filters { get; }

        IList AllRawData { get; }

        IList AllOccupiedPoints { get; }

        IDictionary AllAzimuths { get; }

        Point FindPoint(IPointIDProvider provider);

        IList GetData(uint pointSerial);

        IList GetRawData(uint pointSerial);

        IList GetObservationsFrom(uint pointSerial);

        IList GetObservationsTo(uint pointSerial);

        IList GetObservationsBetween(uint pointASerial, uint pointBSerial);

        IList GetObservationsFromTo(uint fromSerial, uint toSerial);
    }

    public class FilteredRawDataAccess : IRawDataAccess
    {
        private readonly IRawDataAccess access;
        private readonly List<IRawDataFilter> filters;

        public FilteredRawDataAccess(IRawDataAccess access, ICollection filters)
        {
            this.access = access;
            this.filters = new List<IRawDataFilter>(access.Filters);
            this.filters.AddRange(filters.Cast<IRawDataFilter>());
        }

        public IEnumerable<IRawDataFilter> Filters
        {
            get { return filters; }
        }

        public IList AllRawData
        {
            get { return Filter(access.AllRawData); }
        }

        public IList AllOccupiedPoints
        {
            get
            {
                ArrayList points = new ArrayList();
                foreach (RDStationBase station in AllRawData.OfType<RDStationBase>())
                {
                    Point point = FindPoint(station);
                    if (point != null && !points.Contains(point.SerialNumber))
                    {
                        points.Add(point.SerialNumber);
                    }
                }
                return points;
            }
        }

        public IDictionary AllAzimuths
        {
            get
            {
                Hashtable azimuths = new Hashtable();
                foreach (DictionaryEntry entry in access.AllAzimuths)
                {
                    azimuths[entry.Key] = Filter((IList)entry.Value);
                }
                return azimuths;
            }
        }

        public Point FindPoint(IPointIDProvider provider)
        {
            return access.FindPoint(provider);
        }

        public IList GetData(uint pointSerial)
        {
            return Filter(access.GetData(pointSerial));
        }

        public IList GetRawData(uint pointSerial)
        {
            return Filter(access.GetRawData(pointSerial));
        }

        public IList GetObservationsFrom(uint pointSerial)
        {
            return Filter(access.GetObservationsFrom(pointSerial));
        }

        public IList GetObservationsTo(uint pointSerial)
        {
            return Filter(access.GetObservationsTo(pointSerial));
        }

        public IList GetObservationsBetween(uint pointASerial, uint pointBSerial)
        {
            return Filter(access.GetObservationsBetween(pointASerial, pointBSerial));
        }

        public IList GetObservationsFromTo(uint fromSerial, uint toSerial)
        {
            return Filter(access.GetObservationsFromTo(fromSerial, toSerial));
        }

        private ArrayList Filter(IList items)
        {
            ArrayList passed = new ArrayList();
            foreach (RawDataBase item in items)
            {
                if (filters.All(f => f.Passed(item)))
                {
                    passed.Add(item);
                }
            }
            return passed;
        }
    }

    public class EnabledFilter : IRawDataFilter
    {
        public bool Passed(RawDataBase rdBase)
        {
            RDPoint point = rdBase as RDPoint;
            return point == null || point.Status == RawDataStatus.Normal;
        }
    }

    public class NotDisabledFilter : IRawDataFilter
    {
        public bool Passed(RawDataBase rdBase)
        {
            RDPoint point = rdBase as RDPoint;
            return point == null || point.Status != RawDataStatus.Unused;
        }
    }

    public class RawDataDependencies
    {
        private readonly RawDataContainer container;

        internal RawDataDependencies(RawDataContainer container)
        {
            this.container = container;
        }

        public bool HasConnectedObs(uint pointSerial)
        {
            IRawDataAccess access = container.RawDataAccess;
            return access.GetObservationsFrom(pointSerial).Count > 0 || access.GetObservationsTo(pointSerial).Count > 0;
        }
    }

    internal class RawDataAccess : IRawDataAccess
    {
        private readonly RawDataContainer container;

        internal RawDataAccess(RawDataContainer container)
        {
            this.container = container;
        }

        public IEnumerable<IRawDataFilter> Filters
        {
            get { return new IRawDataFilter[0]; }
        }

        public IList AllRawData
        {
            get { return new ArrayList(container.RawDataBlocks.SelectMany(b => b).ToList()); }
        }

        public IList AllOccupiedPoints
        {
            get
            {
                ArrayList points = new ArrayList();
                foreach (RDStationBase station in AllRawData.OfType<RDStationBase>())
                {
                    uint serial = FindPoint(station).SerialNumber;
                    if (!points.Contains(serial))
                    {
                        points.Add(serial);
                    }
                }
                return points;
            }
        }

        public IDictionary AllAzimuths
        {
            get
            {
                Hashtable azimuths = new Hashtable();
                foreach (RDAzimuth azimuth in AllRawData.OfType<RDAzimuth>())
                {
                    if (azimuth.Station == null)
                    {
                        continue;
                    }
                    uint stationPoint = FindPoint(azimuth.Station).SerialNumber;
                    ArrayList list = (ArrayList)azimuths[stationPoint];
                    if (list == null)
                    {
                        list = new ArrayList();
                        azimuths[stationPoint] = list;
                    }
                    list.Add(azimuth);
                }
                return azimuths;
            }
        }

        public Point FindPoint(IPointIDProvider provider)
        {
            return provider == null ? null : container.ProvidePoint(provider.PointID);
        }

        public IList GetData(uint pointSerial)
        {
            return new ArrayList(AllRawData.OfType<RDPoint>().Where(r => IsAt(r, pointSerial)).ToList());
        }

        public IList GetRawData(uint pointSerial)
        {
            return GetData(pointSerial);
        }

        public IList GetObservationsFrom(uint pointSerial)
        {
            return new ArrayList(Observations().Where(o => IsAt(o.Station, pointSerial)).ToList());
        }

        public IList GetObservationsTo(uint pointSerial)
        {
            return new ArrayList(Observations().Where(o => IsAt(o, pointSerial)).ToList());
        }

        public IList GetObservationsBetween(uint pointASerial, uint pointBSerial)
        {
            return new ArrayList(Observations().Where(o =>
                (IsAt(o.Station, pointASerial) && IsAt(o, pointBSerial)) || (IsAt(o.Station, pointBSerial) && IsAt(o, pointASerial))).ToList());
        }

        public IList GetObservationsFromTo(uint fromSerial, uint toSerial)
        {
            return new ArrayList(Observations().Where(o => IsAt(o.Station, fromSerial) && IsAt(o, toSerial)).ToList());
        }

        private IEnumerable<RDGenericObs> Observations()
        {
            return AllRawData.OfType<RDGenericObs>().Where(o => o.Station != null);
        }

        private bool IsAt(RDPoint item, uint pointSerial)
        {
            if (item == null)
            {
                return false;
            }
            Point point = container.ProvidePoint(item.PointID);
            return point != null && point.SerialNumber == pointSerial;
        }
    }


    public enum TraverseOrientationSource
    {
        Backsight = 0,
        StationSetup = 1,
    }

    public enum TraverseAdjustmentMode
    {
        None = 0,
        Full = 1,
    }

    public enum OccupationState
    {
        Completed = 0,
        NotInCalc = 1,
    }

    public abstract class TraverseBase
    {
        private readonly Project project;
        private readonly List<RDStationBase> stations = new List<RDStationBase>();

        protected TraverseBase(Project project)
        {
            this.project = project;
        }

        public string Name { get; set; }

        public ErrorDistributionMethod AngularDistribution { get; set; }

        public ErrorDistributionMethod ElevationDistribution { get; set; }

        public TravAdjust AdjustmentType { get; set; }

        public TraverseAdjustmentMode AdjustmentMode { get; set; }

        public OccupationState Status { get; set; }

        public TraverseOrientationSource FirstOrientationSource { get; set; }

        public TraverseOrientationSource LastOrientationSource { get; set; }

        public Point BackSightPoint { get; private set; }

        public double BackSightAzimuth { get; private set; } = double.NaN;

        public Point ForeSightPoint { get; private set; }

        public double ForeSightAzimuth { get; private set; } = double.NaN;

        public IList<RDStationBase> Stations
        {
            get { return stations.AsReadOnly(); }
        }

        public RDTotalStation FirstStation
        {
            get { return stations.Count == 0 ? null : stations[0] as RDTotalStation; }
        }

        public RDTotalStation LastStation
        {
            get { return stations.Count == 0 ? null : stations[stations.Count - 1] as RDTotalStation; }
        }

        public IEnumerable<uint> IntermediateStations
        {
            get { return stations.Skip(1).Take(Math.Max(0, stations.Count - 2)).Select(s => s.SerialNumber).ToList(); }
        }

        public bool StationsEnabled
        {
            get { return stations.Count > 0 && stations.All(s => s.Status == RawDataStatus.Normal); }
        }

        public bool FirstStationObservesLastStation
        {
            get { return stations.Count > 1 && Observes(stations[0], PointOf(stations[stations.Count - 1])); }
        }

        public bool LastStationObservesFirstStation
        {
            get { return stations.Count > 1 && Observes(stations[stations.Count - 1], PointOf(stations[0])); }
        }

        public bool LastStationObservesSecondStation
        {
            get { return stations.Count > 2 && Observes(stations[stations.Count - 1], PointOf(stations[1])); }
        }

        public bool FirstStationBacksightsSecondStation
        {
            get { return stations.Count > 1 && SamePoint(BacksightTarget(stations[0]), PointOf(stations[1])); }
        }

        public bool LastStationBacksightsPreviousStation
        {
            get { return stations.Count > 1 && SamePoint(BacksightTarget(stations[stations.Count - 1]), PointOf(stations[stations.Count - 2])); }
        }

        /// <summary>
        /// Takes the stations in order. The backsight is the first station's backsight target; the foresight is the
        /// last station's first sighted target that is neither the previous station nor its own point (the closing
        /// shot); each azimuth is the one recorded to it, if any.
        /// </summary>
        protected void AssignStations(IEnumerable<RDStationBase> newStations)
        {
            stations.Clear();
            stations.AddRange(newStations);
            if (stations.Count == 0)
            {
                AssignBackSight(null, double.NaN);
                AssignForeSight(null, double.NaN);
                return;
            }
            RDStationBase first = stations[0];
            RDStationBase last = stations[stations.Count - 1];
            Point backsight = BacksightTarget(first);
            AssignBackSight(backsight, RecordedAzimuth(first, backsight));
            Point previous = stations.Count > 1 ? PointOf(stations[stations.Count - 2]) : null;
            Point lastPoint = PointOf(last);
            Point foresight = null;
            foreach (RDTSObservation observation in UsableObservations(last))
            {
                if (observation.IsBackSight)
                {
                    continue;
                }
                Point target = PointOf(observation);
                if (foresight == null && !SamePoint(target, previous) && !SamePoint(target, lastPoint))
                {
                    foresight = target;
                }
            }
            AssignForeSight(foresight, RecordedAzimuth(last, foresight));
            FirstOrientationSource = BackSightPoint != null ? TraverseOrientationSource.Backsight : TraverseOrientationSource.StationSetup;
            LastOrientationSource = ForeSightPoint != null ? TraverseOrientationSource.Backsight : TraverseOrientationSource.StationSetup;
        }

        protected void AssignBackSight(Point point, double azimuth)
        {
            BackSightPoint = point;
            BackSightAzimuth = azimuth;
        }

        protected void AssignForeSight(Point point, double azimuth)
        {
            ForeSightPoint = point;
            ForeSightAzimuth = azimuth;
        }

        private IRawDataAccess Access
        {
            get { return RawDataContainer.ProvideRawDataContainer(project).RawDataAccess; }
        }

        private Point PointOf(RDPoint item)
        {
            return item == null ? null : Access.FindPoint(item);
        }

        private static bool SamePoint(Point a, Point b)
        {
            return a != null && b != null && a.SerialNumber == b.SerialNumber;
        }

        private static IEnumerable<RDTSObservation> UsableObservations(RDStationBase station)
        {
            return station.ObservationsSorted.OfType<RDTSObservation>()
                .Where(o => o.Status == RawDataStatus.Normal && !double.IsNaN(o.HzCircleReading));
        }

        private bool Observes(RDStationBase station, Point point)
        {
            return UsableObservations(station).Any(o => SamePoint(PointOf(o), point));
        }

        private Point BacksightTarget(RDStationBase station)
        {
            RDTotalStation totalStation = station as RDTotalStation;
            if (totalStation == null)
            {
                return null;
            }
            RDTSObservation backsight = totalStation.Orientations
                .SelectMany(o => o.BacksightObservations)
                .FirstOrDefault(o => o.Status == RawDataStatus.Normal);
            return PointOf(backsight);
        }

        private double RecordedAzimuth(RDStationBase station, Point target)
        {
            if (target == null)
            {
                return double.NaN;
            }
            RDAzimuth azimuth = station.ObservationsSorted.OfType<RDAzimuth>()
                .FirstOrDefault(a => a.Status == RawDataStatus.Normal && a.AzimuthType == AzimuthType.GRID && SamePoint(PointOf(a), target));
            return azimuth == null ? double.NaN : azimuth.Azimuth;
        }
    }

    public class Traverse : TraverseBase
    {
        internal Traverse(Project project, uint serialNumber) : base(project)
        {
            SerialNumber = serialNumber;
        }

        public uint SerialNumber { get; }

        public TraverseResult Result { get; private set; }

        public bool Computed { get; set; }

        public void SetAdjustmentResult(TraverseResult result)
        {
            Result = result;
        }
    }

    public class VirtualTraverse : TraverseBase
    {
        public VirtualTraverse(Project project) : base(project)
        {
        }

        public Traverse CopiedFrom { get; private set; }

        public void SetStations(List<RDStationBase> stations)
        {
            AssignStations(stations);
        }

        public void SetBackSight(Point point, double azimuth)
        {
            AssignBackSight(point, azimuth);
        }

        public void SetForeSight(Point point, double azimuth)
        {
            AssignForeSight(point, azimuth);
        }
    }

    public class TraverseContainer : IEnumerable<Traverse>
    {
        private static readonly ConditionalWeakTable<Project, TraverseContainer> containers = new ConditionalWeakTable<Project, TraverseContainer>();

        private readonly List<Traverse> traverses = new List<Traverse>();

        public static TraverseContainer ProvideTraverseContainer(Project project)
        {
            return containers.GetValue(project, p => new TraverseContainer());
        }

        public IEnumerator<Traverse> GetEnumerator()
        {
            return traverses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
