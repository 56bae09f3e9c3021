/*
 * Declares internal contracts with no implementation. Two callback interfaces receive an importer
 * and an index. Read-only views cover coordinate records, observations, instrument locations,
 * instrument specs, and pressure, temperature, ppm and refraction values. A computation engine
 * returns CompResult, and enumerations serve as their codes. Every property here has only a
 * getter, so callers cannot set values through these interfaces.
 */
using System;

internal interface IItemHandler
{
    /// <summary>
    /// The importer and index come with each call. The interface gives the index no meaning or
    /// range, so an implementation must check it against the importer itself.
    /// </summary>
    void Handle(DcImporter importer, int index);
}

internal interface ILabeled
{
    string Label
    {
        get;
    }
}

internal interface INumericLimits
{
    int Index
    {
        get;
    }
    double Weight
    {
        get;
    }
    int Group
    {
        get;
    }
    double Tolerance
    {
        get;
    }
    int Bucket
    {
        get;
    }
    int Level
    {
        get;
    }
    double Ratio
    {
        get;
    }
    double Bias
    {
        get;
    }
    double Threshold
    {
        get;
    }
    double Margin
    {
        get;
    }
    double Limit
    {
        get;
    }
}

internal interface IItemProcessor
{
    /// <summary>
    /// Has the same importer-plus-index shape as IItemHandler but takes CoordinateSystemImporter
    /// instead of DcImporter, so the two interfaces are not interchangeable.
    /// </summary>
    void Process(CoordinateSystemImporter importer, int index);
}

/// <summary>
/// Extends the empty ICurrentRecord, so any coordinate record also satisfies code that accepts an
/// ICurrentRecord.
/// </summary>
internal interface ICoordinateRecord : Brimeto.Vce.Data.DC.Records.ICurrentRecord
{
    string CoordName
    {
        get;
    }
    double Northing5
    {
        get;
    }
    double Easting5
    {
        get;
    }
    double Elevation
    {
        get;
    }
    Brimeto.Vce.Coordinates.CoordSystem CoordinateSystem
    {
        get;
    }
    Brimeto.Vce.Coordinates.CoordComponentType ComponentKind
    {
        get;
    }
    string Description3
    {
        get;
    }
    FeatureCodeKind Category
    {
        get;
    }
    Brimeto.Vce.Coordinates.CoordQuality Quality
    {
        get;
    }
}

internal enum GeometryKind
{
    /// <summary>
    /// Unknown is 0, so default(GeometryKind) and an unset field read as Unknown.
    /// </summary>
    Unknown = 0,
    HzCircleReading = 1,
    VtCircleReading = 2,
    EdmDistance = 3,
    HzStdDev = 4,
    VtStdDev = 5,
    DistStdDev = 6,
    DistPpm = 7,
    Spiral = 8,
}

internal interface IObservationInfo
{
    string Name
    {
        get;
    }
    bool IsValid
    {
        get;
    }
    TerrObservationRecord Source
    {
        get;
    }
    /// <summary>
    /// IsEnabled and GetValue are both keyed by GeometryKind. The contract does not say what
    /// GetValue gives for a kind that is not enabled.
    /// </summary>
    bool IsEnabled(GeometryKind kind);
    double GetValue(GeometryKind kind);
    /// <summary>
    /// In ObservationType, BackSight and MatchedPair share one value, so a Kind of either cannot be
    /// told apart.
    /// </summary>
    Brimeto.Vce.Data.DC.Records.ObservationType Kind
    {
        get;
    }
    /// <summary>
    /// Items is a non-generic IList, so its elements come back as object and must be cast.
    /// </summary>
    System.Collections.IList Items
    {
        get;
    }
}

internal interface IBounds
{
    double Pressure
    {
        get;
    }
    double Temperature
    {
        get;
    }
    double Ppm
    {
        get;
    }
    double Refraction
    {
        get;
    }
}

internal enum ProcessingOption
{
    /// <summary>
    /// Numbering starts at 1 here and in ExportFormat, AxisKind, ScaleKind, UnitKind and BeamKind.
    /// A zero default is therefore not a named member, and Enum.IsDefined returns false for it.
    /// </summary>
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option7 = 7,
}

internal enum ExportFormat
{
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
}

/// <summary>
/// Shares the FeatureCodeKind Category with ICoordinateRecord, but Quality here is
/// ObservationQuality, not CoordQuality.
/// </summary>
internal interface IQualifiedObservation
{
    FeatureCodeKind Category
    {
        get;
    }
    Brimeto.Vce.Data.RawData.ObservationQuality Quality
    {
        get;
    }
}

internal enum AxisKind
{
    Default = 1,
    XYAsNorthEast = 2,
    Option3 = 3,
}

internal enum ScaleKind
{
    Celsius = 1,
    Fahrenheit = 2,
}

internal enum UnitKind
{
    Millibars = 1,
    InchesMercury = 2,
    MillimetresMercury = 3,
}

internal interface IInstrumentLocation
{
    string Name
    {
        get;
    }
    double Easting
    {
        get;
    }
    double Northing
    {
        get;
    }
    IBounds Bounds
    {
        get;
    }
    /// <summary>
    /// Bounds and Instrument let one location reach both the IBounds values and the IInstrumentSpec
    /// without a separate lookup.
    /// </summary>
    IInstrumentSpec Instrument
    {
        get;
    }
}

internal enum FeatureCodeKind
{
    Code1 = 1,
    Code2 = 2,
    Code3 = 3,
    Code4 = 4,
    Code5 = 5,
    Code6 = 6,
    Code7 = 7,
    Code8 = 8,
    Code9 = 9,
    Code10 = 10,
    Code11 = 11,
    Code12 = 12,
    Code13 = 13,
    Code14 = 14,
    Code15 = 15,
    Code16 = 16,
    /// <summary>
    /// Several aliases reuse Code values: Normal and Point are 1, Check and Backsight are 2, and
    /// Missing and Hidden are 3. Aliases compare equal, cannot both be case labels in one switch,
    /// and ToString on a shared value may return any of its names.
    /// </summary>
    Normal = Code1,
    Point = Code1,
    Check = Code2,
    Backsight = Code2,
    Missing = Code3,
    Hidden = Code3,
    Unused = Code4,
    ReverseFace = Code5,
    Reset = Code5,
    NormalRemoved = Code6,
    CheckRemoved = Code7,
    SideShot = Code8,
    SideShotRemoved = Code9,
    MissingRemoved = Code10,
}

internal enum BeamKind
{
    Option1 = 1,
    Option2 = 2,
}

internal enum AdjustmentStep
{
    Step1 = 1,
    Step2 = 2,
    Step3 = 3,
    /// <summary>
    /// Step3Alt equals Step3 and Step4Alt equals Step4, so the same alias rules as FeatureCodeKind
    /// apply.
    /// </summary>
    Step3Alt = 3,
    Step4 = 4,
    Step4Alt = 4,
    Step5 = 5,
    Step6 = 6,
    Step7 = 7,
    Step8 = 8,
    Step9 = 9,
    Step10 = 10,
}

internal enum ErrorCodes
{
    Code0 = 0,
    Code1 = 1,
    Code2 = 2,
    Code3 = 3,
    Code4 = 4,
    Code5 = 5,
    Code6 = 6,
    Code7 = 7,
    Code8 = 8,
    Code9 = 9,
    Code10 = 10,
    Code11 = 11,
    Code12 = 12,
    Code13 = 13,
    Code14 = 14,
    /// <summary>
    /// The named codes alias numbered ones: RtkVector is 4 and GeometricEnvironmentEstablished is
    /// 13. Code0 is 0 and is also the default value.
    /// </summary>
    RtkVector = Code4,
    Intersection = Code5,
    Backsight = Code6,
    Laser = Code7,
    GroundVector = Code8,
    TotalStation = Code9,
    GeometricEnvironmentEstablished = Code13,
}

internal interface IComputationEngine
{
    /// <summary>
    /// The overloads differ in how station and target are given. Compute takes both as uint indices
    /// or both as RDStationBase, while Solve takes a station object with a target index, or both
    /// indices. Each overload also takes a RawDataKey and two SurveyCoordinate values.
    /// </summary>
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult Compute(Brimeto.Vce.Data.RawData.RawDataKey key, uint stationIndex, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult Solve(Brimeto.Vce.Data.RawData.RawDataKey key, Brimeto.Vce.Data.RawData.RDStationBase station, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult Solve(Brimeto.Vce.Data.RawData.RawDataKey key, uint stationIndex, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult Compute(Brimeto.Vce.Data.RawData.RawDataKey key, Brimeto.Vce.Data.RawData.RDStationBase station, SurveyCoordinate stationCoordinate, Brimeto.Vce.Data.RawData.RDStationBase target, SurveyCoordinate targetCoordinate);
    /// <summary>
    /// ComputeMean, GetMean and GetCachedCalculateFeatureObject all share the index-and-index
    /// signature of the first Compute.
    /// </summary>
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult ComputeMean(Brimeto.Vce.Data.RawData.RawDataKey key, uint stationIndex, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult GetMean(Brimeto.Vce.Data.RawData.RawDataKey key, uint stationIndex, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
    Brimeto.Vce.Data.Results.ComputationEngine.CompResult GetCachedCalculateFeatureObject(Brimeto.Vce.Data.RawData.RawDataKey key, uint stationIndex, SurveyCoordinate stationCoordinate, uint targetIndex, SurveyCoordinate targetCoordinate);
}

internal interface IInstrumentSpec
{
    string Name
    {
        get;
    }
    /// <summary>
    /// Id is a uint, so it can never be negative, but 0 is allowed.
    /// </summary>
    uint Id
    {
        get;
    }
    string Model
    {
        get;
    }
    Brimeto.Geodetic.Optical.InstrumentMountType InstrumentMountType
    {
        get;
    }
    double EdmOffsetCorrection
    {
        get;
    }
    double JConstant
    {
        get;
    }
    double NConstant
    {
        get;
    }
    double HzCollimation
    {
        get;
    }
    double VCollimation
    {
        get;
    }
}
