// Stand-in for the office program's coordinates (Brimeto.Vce.Coordinates). Not the real one:
// only the members that the project's code uses, written from its callers.
// Slot order of a horizontal component: [0] = northing (or latitude), [1] = easting (or longitude);
// constructors take (northing, easting) in that order.
// A coordinate's position (Point3D, PointPosition): X = easting = slot [1], Y = northing = slot [0], Z = height.
// Qualities: a lower number is better; 9000 means no quality.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.SnapIn;

namespace Brimeto.Vce.Coordinates
{
    public enum CoordSystem
    {
        Local = 0,
        LOCAL = Local,
        CoordSystem_Local = Local,
        Global = 1,
        GPS_SpatialWGS84 = Global,
        CoordSystem_Global = Global,
        Grid = 2,
        GRID = Grid,
        Cartesian = Grid,
        CoordSystem_Xy = Grid,
        Local2D = Grid,
        STATEPLANE = Grid,
        Current = Grid,
        Arbitrary = Grid,
        Adjusted = Grid,
        CSD = Grid,
        PointInProjectSpace = Grid,
        LocalGridNorthEast_cm = Grid,
        LCS = Grid,
        Geo = Grid,
        GROUND = 3,
        Target = 4,
        ANY = 5,
    }

    public enum CoordQuality
    {
        Unknown = 0,
        MethodNotRelevant = 1,
        Computed = 2,
        LevelI = 3000,
        LevelII = 4000,
        Automaticdone = LevelII,
        RtkFixed = 4100,
        RtkFixedDerived = 4200,
        LevelIII = 5000,
        LevelIV = 6000,
        RtkFloat = 6100,
        RtkFloatDerived = 6200,
        LevelV = 7000,
        Parametric = 7500,
        Errorneous = 8000,
        Preliminary = 8500,
        Bad = 8800,
        Invalid = 8900,
        LevelVI = 9000,
        ImpossibleToRetrieveQuality = 9500,
    }

    [Flags]
    public enum CoordComponentType
    {
        None = 0,
        NONE = None,
        Horizontal = 1,
        GridNE = Horizontal,
        LatLong = Horizontal,
        Horiz = Horizontal,
        XY = Horizontal,
        Gps = Horizontal,
        Geographic = Horizontal,
        GridNorth = Horizontal,
        CentimetersHorzErr = Horizontal,
        Cartesian = Horizontal,
        Elevation = 2,
        Vertical = Elevation,
        Surface = Elevation,
        Vert = Elevation,
        GpsHeight = Elevation,
        GridEast = Elevation,
        CentimetersVertErr = Elevation,
        HorizontalElevation = Horizontal | Elevation,
        Ellipsoidal = 4,
        EllipsHeight = Ellipsoidal,
        EllipsoidHeight = Ellipsoidal,
        Ellipsoid = Ellipsoidal,
        Height = Ellipsoidal,
        GpsEllipsHeight = Ellipsoidal,
        GridElevation = Ellipsoidal,
        CentimetersGPSHtErr = Ellipsoidal,
        ZEllipsoidal = Ellipsoidal,
        /// <summary>The height a coordinate has: its elevation, else its ellipsoid height.</summary>
        Z = Elevation | Ellipsoidal,
        Ortho3D = Horizontal | Ellipsoidal,
        Control = 8,
    }

    public enum EnabledStatus
    {
        Enabled = 0,
        IsEnabled = Enabled,
        BothAccepted = Enabled,
        Disabled = 2,
        NoneAccepted = Disabled,
        NotEnabled = Disabled,
        OnlyHorizontalAccepted = 3,
    }

    public class CoordType
    {
        public static readonly CoordType GridNEE = new CoordType(CoordSystem.Grid, CoordComponentType.Horizontal | CoordComponentType.Elevation);
        public static readonly CoordType LLHLocal = new CoordType(CoordSystem.Local, CoordComponentType.Horizontal | CoordComponentType.Elevation);
        public static readonly CoordType GridNEEHlocal = new CoordType(CoordSystem.Grid, CoordComponentType.Horizontal | CoordComponentType.Elevation | CoordComponentType.EllipsHeight);
        public static readonly CoordType LLHITRF = new CoordType(CoordSystem.Global, CoordComponentType.Horizontal | CoordComponentType.EllipsHeight);

        public CoordType(CoordSystem coordSystem, CoordComponentType componentTypes)
        {
            CoordSystem = coordSystem;
            CoordComponentTypes = componentTypes;
        }

        public CoordType(CoordSystem coordSystem, params CoordComponentType[] componentTypes)
        {
            CoordSystem = coordSystem;
            foreach (CoordComponentType type in componentTypes)
                CoordComponentTypes |= type;
        }

        public CoordSystem CoordSystem { get; }

        public CoordComponentType CoordComponentTypes { get; }

        public override bool Equals(object obj)
        {
            return obj is CoordType other && other.CoordSystem == CoordSystem && other.CoordComponentTypes == CoordComponentTypes;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(CoordSystem, CoordComponentTypes);
        }
    }

    public abstract class Component
    {
        public const float StdDevDefault = float.Epsilon;

        private static readonly CoordComponentType[] SingleTypes = { CoordComponentType.Horizontal, CoordComponentType.Elevation, CoordComponentType.Ellipsoidal };

        private readonly double[] values;

        protected Component(CoordComponentType componentType, double[] values, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
        {
            ComponentType = componentType;
            this.values = values;
            CoordQuality = quality;
            CoordSystem = coordSystem;
            Enabled = enabled;
            StdDev = new float[values.Length];
            for (int i = 0; i < StdDev.Length; i++)
                StdDev[i] = StdDevDefault;
        }

        public CoordComponentType ComponentType { get; }

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public int Dimension => values.Length;

        public CoordQuality CoordQuality { get; set; }

        public CoordSystem CoordSystem { get; set; }

        public EnabledStatus Enabled { get; set; }

        public float[] StdDev { get; private set; }

        public float MaxStdDev
        {
            get
            {
                float max = StdDev[0];
                foreach (float value in StdDev)
                {
                    if (value > max)
                        max = value;
                }
                return max;
            }
        }

        internal bool HasValues
        {
            get
            {
                foreach (double value in values)
                {
                    if (double.IsNaN(value))
                        return false;
                }
                return true;
            }
        }

        public static float PlanarStdDev(float stdDev)
        {
            return stdDev;
        }

        public static CoordComponentType[] SplitCombinedComponentType(CoordComponentType combined)
        {
            List<CoordComponentType> types = new List<CoordComponentType>();
            foreach (CoordComponentType type in SingleTypes)
            {
                if ((combined & type) != 0)
                    types.Add(type);
            }
            return types.ToArray();
        }

        internal Component WithStdDev(float stdDev)
        {
            for (int i = 0; i < StdDev.Length; i++)
                StdDev[i] = stdDev;
            return this;
        }

        internal Component Copy()
        {
            Component copy = (Component)MemberwiseClone();
            copy.StdDev = (float[])StdDev.Clone();
            return copy;
        }
    }

    public class HorizontalComponent : Component
    {
        public HorizontalComponent(double northing, double easting, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
            : base(CoordComponentType.Horizontal, new[] { northing, easting }, quality, coordSystem, enabled)
        {
        }
    }

    public class ElevationComponent : Component
    {
        public ElevationComponent(double elevation, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
            : base(CoordComponentType.Elevation, new[] { elevation }, quality, coordSystem, enabled)
        {
        }
    }

    public class EllipsHeightComponent : Component
    {
        public EllipsHeightComponent(double height, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
            : base(CoordComponentType.Ellipsoidal, new[] { height }, quality, coordSystem, enabled)
        {
        }
    }

    public interface ICoordinate
    {
        CoordComponentType[] CoordComponentTypes { get; }

        CoordComponentType CoordComponentTypesCombined { get; }

        CoordSystem CoordSystem { get; }

        bool HasElevation { get; }

        bool HasEllipsHeight { get; }

        bool HasHorizontal { get; }

        bool HasVertical { get; }

        bool Is1D { get; }

        bool Is2D { get; }

        bool Is3D { get; }

        string Name { get; }

        Point3D Position { get; }

        Component GetComponent(CoordComponentType cType);

        double[] GetPosition(params CoordComponentType[] cTypes);

        bool HasComponent(CoordComponentType cType);
    }

    public interface IIDCoordinate
    {
        uint UniqueID { get; set; }
    }

    public class Coordinate : ICoordinate
    {
        private readonly List<Component> components = new List<Component>();

        public Coordinate(CoordSystem coordSystem, params Component[] components)
        {
            CoordSystem = coordSystem;
            foreach (Component component in components)
            {
                if (component != null)
                    this.components.Add(component);
            }
        }

        public CoordSystem CoordSystem { get; }

        public string Name { get; set; }

        public CoordComponentType[] CoordComponentTypes
        {
            get
            {
                List<CoordComponentType> types = new List<CoordComponentType>();
                foreach (Component component in components)
                    types.Add(component.ComponentType);
                return types.ToArray();
            }
        }

        public CoordComponentType CoordComponentTypesCombined
        {
            get
            {
                CoordComponentType combined = CoordComponentType.None;
                foreach (Component component in components)
                    combined |= component.ComponentType;
                return combined;
            }
        }

        public bool HasHorizontal => HasComponent(CoordComponentType.Horizontal);

        public bool HasElevation => HasComponent(CoordComponentType.Elevation);

        public bool HasEllipsHeight => HasComponent(CoordComponentType.Ellipsoidal);

        public bool HasVertical => HasElevation;

        public bool Is1D => !HasHorizontal && (HasElevation || HasEllipsHeight);

        public bool Is2D => HasHorizontal && !HasElevation && !HasEllipsHeight;

        public bool Is3D => HasHorizontal && (HasElevation || HasEllipsHeight);

        public Point3D Position
        {
            get
            {
                Component horizontal = GetComponent(CoordComponentType.Horizontal);
                Component height = GetComponent(CoordComponentType.Elevation) ?? GetComponent(CoordComponentType.Ellipsoidal);
                return new Point3D(horizontal != null ? horizontal[1] : double.NaN,
                                   horizontal != null ? horizontal[0] : double.NaN,
                                   height != null ? height[0] : double.NaN);
            }
        }

        public Component GetComponent(CoordComponentType cType)
        {
            if (cType == CoordComponentType.Z)
                return GetComponent(CoordComponentType.Elevation) ?? GetComponent(CoordComponentType.Ellipsoidal);
            foreach (Component component in components)
            {
                if (component.ComponentType == cType)
                    return component;
            }
            return null;
        }

        public double[] GetPosition(params CoordComponentType[] cTypes)
        {
            List<double> values = new List<double>();
            foreach (CoordComponentType cType in cTypes)
            {
                Component component = GetComponent(cType);
                if (component == null)
                    continue;
                for (int i = 0; i < component.Dimension; i++)
                    values.Add(component[i]);
            }
            return values.ToArray();
        }

        public bool HasComponent(CoordComponentType cType)
        {
            return GetComponent(cType) != null;
        }

        protected static Component HeightComponent(double height, CoordQuality quality, CoordComponentType heightType, CoordSystem coordSystem, EnabledStatus enabled)
        {
            if (heightType == CoordComponentType.Ellipsoidal)
                return new EllipsHeightComponent(height, quality, coordSystem, enabled);
            return new ElevationComponent(height, quality, coordSystem, enabled);
        }

        internal static Component KnownHorizontal(double northing, double easting, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
        {
            if (double.IsNaN(northing) || double.IsNaN(easting))
                return null;
            return new HorizontalComponent(northing, easting, quality, coordSystem, enabled);
        }

        internal static Component KnownElevation(double elevation, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
        {
            if (double.IsNaN(elevation))
                return null;
            return new ElevationComponent(elevation, quality, coordSystem, enabled);
        }

        internal static Component KnownEllipsHeight(double height, CoordQuality quality, CoordSystem coordSystem, EnabledStatus enabled)
        {
            if (double.IsNaN(height))
                return null;
            return new EllipsHeightComponent(height, quality, coordSystem, enabled);
        }

        internal static Component KnownHeight(double height, CoordQuality quality, CoordComponentType heightType, CoordSystem coordSystem, EnabledStatus enabled)
        {
            if ((heightType & CoordComponentType.Elevation) == 0 && (heightType & CoordComponentType.Ellipsoidal) != 0)
                return KnownEllipsHeight(height, quality, coordSystem, enabled);
            return KnownElevation(height, quality, coordSystem, enabled);
        }
    }

    public class ResultCoordinate : Coordinate
    {
        public ResultCoordinate(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality, double height, CoordQuality heightQuality, CoordComponentType heightType)
            : this(coordSystem, northing, easting, horizontalQuality, default(EnabledStatus), height, heightQuality, default(EnabledStatus), heightType)
        {
        }

        public ResultCoordinate(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality, EnabledStatus horizontalEnabled,
                                double height, CoordQuality heightQuality, EnabledStatus heightEnabled, CoordComponentType heightType)
            : base(coordSystem,
                   KnownHorizontal(northing, easting, horizontalQuality, coordSystem, horizontalEnabled),
                   KnownHeight(height, heightQuality, heightType, coordSystem, heightEnabled))
        {
        }

        public ResultCoordinate(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality, EnabledStatus horizontalEnabled,
                                double elevation, CoordQuality elevationQuality, EnabledStatus elevationEnabled,
                                double ellipsHeight, CoordQuality ellipsHeightQuality, EnabledStatus ellipsHeightEnabled)
            : base(coordSystem,
                   KnownHorizontal(northing, easting, horizontalQuality, coordSystem, horizontalEnabled),
                   KnownElevation(elevation, elevationQuality, coordSystem, elevationEnabled),
                   KnownEllipsHeight(ellipsHeight, ellipsHeightQuality, coordSystem, ellipsHeightEnabled))
        {
        }

        internal ResultCoordinate(CoordSystem coordSystem, params Component[] components)
            : base(coordSystem, components)
        {
        }
    }

    public class Recomputed : Coordinate
    {
        public Recomputed(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality,
                          double elevation, CoordQuality elevationQuality, double ellipsHeight, CoordQuality ellipsHeightQuality)
            : base(coordSystem,
                   KnownHorizontal(northing, easting, horizontalQuality, coordSystem, default(EnabledStatus)),
                   KnownElevation(elevation, elevationQuality, coordSystem, default(EnabledStatus)),
                   KnownEllipsHeight(ellipsHeight, ellipsHeightQuality, coordSystem, default(EnabledStatus)))
        {
        }
    }

    public class Fallback : Coordinate
    {
        public Fallback(CoordSystem coordSystem, params Component[] components)
            : base(coordSystem, components)
        {
        }
    }

    public class Imported : Coordinate, IIDCoordinate
    {
        public Imported(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality, double height, CoordQuality heightQuality, CoordComponentType heightType, EnabledStatus enabled)
            : base(coordSystem,
                   new HorizontalComponent(northing, easting, horizontalQuality, coordSystem, enabled),
                   HeightComponent(height, heightQuality, heightType, coordSystem, enabled))
        {
        }

        public Imported(CoordSystem coordSystem, double northing, double easting, CoordQuality horizontalQuality, EnabledStatus enabled)
            : base(coordSystem, new HorizontalComponent(northing, easting, horizontalQuality, coordSystem, enabled))
        {
        }

        public Imported(CoordSystem coordSystem, double height, CoordQuality heightQuality, CoordComponentType heightType, EnabledStatus enabled)
            : base(coordSystem, HeightComponent(height, heightQuality, heightType, coordSystem, enabled))
        {
        }

        public uint UniqueID { get; set; }
    }

    public class TravAdjusted : Recomputed, IIDCoordinate
    {
        public TravAdjusted(double northing, double easting, CoordQuality horizontalQuality, double elevation, CoordQuality elevationQuality)
            : base(CoordSystem.Grid, northing, easting, horizontalQuality, elevation, elevationQuality, double.NaN, CoordQuality.Unknown)
        {
        }

        public uint UniqueID { get; set; }

        public uint TraverseSerialNumber { get; internal set; }
    }

    public static class TravAdjustedCoord
    {
        public static void AddTravAdjustedCoord(Project project, Point point, TravAdjusted coordinate, uint traverseSerialNumber)
        {
            coordinate.TraverseSerialNumber = traverseSerialNumber;
            point.Coordinates.Add(coordinate);
        }
    }

    public class CoordinateCollection : List<ICoordinate>, ICloneable
    {
        public CoordinateCollection()
        {
        }

        public CoordinateCollection(IEnumerable<ICoordinate> coordinates) : base(coordinates)
        {
        }

        public CoordinateCollection(ICoordinate coordinate)
        {
            Add(coordinate);
        }

        public object Clone()
        {
            return new CoordinateCollection(this);
        }

        public static CoordinateCollection Exclude(CoordinateCollection coordinates, params Type[] excludedTypes)
        {
            if (coordinates == null)
                return null;
            CoordinateCollection result = new CoordinateCollection();
            foreach (ICoordinate coordinate in coordinates)
            {
                if (coordinate != null && Array.IndexOf(excludedTypes, coordinate.GetType()) >= 0)
                    continue;
                result.Add(coordinate);
            }
            return result;
        }
    }

    public class CoordinateManager_NoCoordinateTransformation
    {
        private readonly CoordinateCollection coordinates;

        public CoordinateManager_NoCoordinateTransformation(CoordinateCollection coordinates)
        {
            this.coordinates = coordinates ?? new CoordinateCollection();
        }

        public bool UseEnabledAsCheck { get; set; }

        public bool IgnoreFallback { get; set; }

        public void AddCoordinate(ICoordinate coordinate)
        {
            coordinates.Add(coordinate);
        }

        public void RemoveCoordinate(ICoordinate coordinate)
        {
            coordinates.Remove(coordinate);
        }

        public Component GetBestComponent_NoCoordinateTransformation(CoordSystem coordSystem, CoordComponentType componentType)
        {
            ICoordinate source;
            return FindBest(coordSystem, componentType, out source);
        }

        public ICoordinate GetBestPosition_NoCoordinateTransformation(CoordType coordType, out Hashtable missing)
        {
            missing = new Hashtable();
            return BuildPosition(coordType, null, missing);
        }

        public static ResultCoordinate BuildCoordinate(CoordType coordType,
                                                       double northing, double easting, CoordQuality horizontalQuality, EnabledStatus horizontalEnabled,
                                                       double elevation, CoordQuality elevationQuality, EnabledStatus elevationEnabled,
                                                       double ellipsHeight, CoordQuality ellipsHeightQuality, EnabledStatus ellipsHeightEnabled)
        {
            return BuildCoordinate(coordType,
                                   northing, easting, horizontalQuality, Component.StdDevDefault, horizontalEnabled,
                                   elevation, elevationQuality, Component.StdDevDefault, elevationEnabled,
                                   ellipsHeight, ellipsHeightQuality, Component.StdDevDefault, ellipsHeightEnabled);
        }

        public static ResultCoordinate BuildCoordinate(CoordType coordType,
                                                       double northing, double easting, CoordQuality horizontalQuality, float horizontalStdDev, EnabledStatus horizontalEnabled,
                                                       double elevation, CoordQuality elevationQuality, float elevationStdDev, EnabledStatus elevationEnabled,
                                                       double ellipsHeight, CoordQuality ellipsHeightQuality, float ellipsHeightStdDev, EnabledStatus ellipsHeightEnabled)
        {
            CoordSystem coordSystem = coordType.CoordSystem;
            CoordComponentType wanted = coordType.CoordComponentTypes;
            List<Component> components = new List<Component>();
            if ((wanted & CoordComponentType.Horizontal) != 0)
                components.Add(Coordinate.KnownHorizontal(northing, easting, horizontalQuality, coordSystem, horizontalEnabled)?.WithStdDev(horizontalStdDev));
            if ((wanted & CoordComponentType.Elevation) != 0)
                components.Add(Coordinate.KnownElevation(elevation, elevationQuality, coordSystem, elevationEnabled)?.WithStdDev(elevationStdDev));
            if ((wanted & CoordComponentType.Ellipsoidal) != 0)
                components.Add(Coordinate.KnownEllipsHeight(ellipsHeight, ellipsHeightQuality, coordSystem, ellipsHeightEnabled)?.WithStdDev(ellipsHeightStdDev));
            return new ResultCoordinate(coordSystem, components.ToArray());
        }

        protected ResultCoordinate BuildPosition(CoordType coordType, Hashtable sources, Hashtable missing)
        {
            List<Component> found = new List<Component>();
            foreach (CoordComponentType componentType in Component.SplitCombinedComponentType(coordType.CoordComponentTypes))
            {
                ICoordinate source;
                Component best = FindBest(coordType.CoordSystem, componentType, out source);
                if (sources != null)
                    sources[componentType] = source;
                if (best == null)
                {
                    if (missing != null)
                        missing[componentType] = componentType;
                    continue;
                }
                found.Add(best.Copy());
            }
            if (found.Count == 0)
                return null;
            return new ResultCoordinate(coordType.CoordSystem, found.ToArray());
        }

        private Component FindBest(CoordSystem coordSystem, CoordComponentType componentType, out ICoordinate source)
        {
            Component best = null;
            bool bestIsFallback = false;
            source = null;
            foreach (ICoordinate coordinate in coordinates)
            {
                if (coordinate == null || coordinate.CoordSystem != coordSystem)
                    continue;
                bool isFallback = coordinate is Fallback;
                if (isFallback && IgnoreFallback)
                    continue;
                if (!coordinate.HasComponent(componentType))
                    continue;
                Component component = coordinate.GetComponent(componentType);
                if (component == null || !IsAccepted(component))
                    continue;
                bool better = best == null
                              || (bestIsFallback && !isFallback)
                              || (bestIsFallback == isFallback && component.CoordQuality < best.CoordQuality);
                if (better)
                {
                    best = component;
                    bestIsFallback = isFallback;
                    source = coordinate;
                }
            }
            return best;
        }

        private static bool IsAccepted(Component component)
        {
            if (!component.HasValues)
                return false;
            if (component.Enabled == EnabledStatus.Disabled)
                return false;
            if (component.Enabled == EnabledStatus.OnlyHorizontalAccepted && component.ComponentType != CoordComponentType.Horizontal)
                return false;
            return true;
        }
    }

    public class CoordinateManager : CoordinateManager_NoCoordinateTransformation
    {
        private readonly ITransformer transformer;

        public CoordinateManager(CoordinateCollection coordinates, ITransformer transformer) : base(coordinates)
        {
            this.transformer = transformer;
        }

        public ICoordinate GetPosition(CoordType coordType, Hashtable sources)
        {
            return BuildPosition(coordType, sources, null);
        }
    }

    public abstract class CoordEntityBase : ISnapIn
    {
        private static readonly ConditionalWeakTable<Project, List<CoordEntityBase>> Entities = new ConditionalWeakTable<Project, List<CoordEntityBase>>();

        protected CoordEntityBase(Project project, Point point, ICoordinate coordinate, uint serialNumber)
        {
            Point = point;
            Coordinate = coordinate;
            SerialNumber = serialNumber;
            Entities.GetValue(project, p => new List<CoordEntityBase>()).Add(this);
        }

        public uint SerialNumber { get; }

        public Point Point { get; }

        public ICoordinate Coordinate { get; }

        public EnabledStatus Status { get; set; }

        public bool IsVisible { get; set; } = true;

        public static IEnumerable GetCoordEntities(Project project, Point point)
        {
            List<CoordEntityBase> result = new List<CoordEntityBase>();
            List<CoordEntityBase> entities;
            if (project != null && Entities.TryGetValue(project, out entities))
            {
                foreach (CoordEntityBase entity in entities)
                {
                    if (entity.Point == point)
                        result.Add(entity);
                }
            }
            return result;
        }
    }

    public class PointPosition
    {
        public PointPosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public bool Is1D => double.IsNaN(X) && double.IsNaN(Y) && !double.IsNaN(Z);

        public bool Is2D => !double.IsNaN(X) && !double.IsNaN(Y) && double.IsNaN(Z);

        public bool Is3D => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);
    }

    public class Point
    {
        public Point(uint serialNumber, string pointId)
        {
            SerialNumber = serialNumber;
            PointID = pointId;
        }

        public uint SerialNumber { get; }

        public string PointID { get; set; }

        public string Name => PointID;

        private string featureCode;

        /// <summary>The code set on the point, else the first code of its raw data (empty when none).</summary>
        public string FeatureCode
        {
            get { return featureCode ?? FeatureCodeSource?.Invoke() ?? string.Empty; }
            set { featureCode = value; }
        }

        internal Func<string> FeatureCodeSource { get; set; }

        public CoordinateCollection Coordinates { get; } = new CoordinateCollection();

        public int NumberOfCoordinates => Coordinates.Count;

        public PointPosition Position
        {
            get
            {
                ICoordinate position = GetPosition(CoordType.GridNEE);
                Component horizontal = position?.GetComponent(CoordComponentType.Horizontal);
                Component elevation = position?.GetComponent(CoordComponentType.Elevation);
                return new PointPosition(horizontal != null ? horizontal[1] : double.NaN,
                                         horizontal != null ? horizontal[0] : double.NaN,
                                         elevation != null ? elevation[0] : double.NaN);
            }
        }

        public ICoordinate GetPosition(CoordType coordType)
        {
            Hashtable missing;
            ResultCoordinate position = (ResultCoordinate)new CoordinateManager_NoCoordinateTransformation(Coordinates).GetBestPosition_NoCoordinateTransformation(coordType, out missing);
            if (position != null)
                position.Name = Name;
            return position;
        }

        public void GetPosition(out ICoordinate coordinate, out CoordQuality horizontalQuality, out CoordQuality elevationQuality, out CoordQuality ellipsHeightQuality)
        {
            coordinate = GetPosition(CoordType.GridNEEHlocal);
            horizontalQuality = QualityOf(coordinate, CoordComponentType.Horizontal);
            elevationQuality = QualityOf(coordinate, CoordComponentType.Elevation);
            ellipsHeightQuality = QualityOf(coordinate, CoordComponentType.Ellipsoidal);
        }

        public void RemoveCoordinatesByType(Type coordinateType)
        {
            Coordinates.RemoveAll(coordinate => coordinate != null && coordinate.GetType() == coordinateType);
        }

        private static CoordQuality QualityOf(ICoordinate coordinate, CoordComponentType componentType)
        {
            Component component = coordinate?.GetComponent(componentType);
            return component != null ? component.CoordQuality : CoordQuality.ImpossibleToRetrieveQuality;
        }
    }

    public class PointCollection : IEnumerable<Point>
    {
        private static readonly ConditionalWeakTable<Project, PointCollection> Collections = new ConditionalWeakTable<Project, PointCollection>();

        private readonly List<Point> points = new List<Point>();

        public static PointCollection ProvidePointCollection(Project project)
        {
            return Collections.GetValue(project, p => new PointCollection());
        }

        public void Add(Point point)
        {
            points.Add(point);
        }

        public IEnumerator<Point> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class CoreSR
    {
        public const string GpsCoordinateWrongType = nameof(GpsCoordinateWrongType);
        public const string ArgumentOutOfRange = nameof(ArgumentOutOfRange);
        public const string coordComponentTypeInvalid = nameof(coordComponentTypeInvalid);
        public const string Coords_ReqestedComponentNotPresentInCoord = nameof(Coords_ReqestedComponentNotPresentInCoord);
    }
}
