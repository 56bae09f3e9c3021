/*
 * Defines three more fixed-width records and a units header record. Each has a writer constructor
 * that fills its fields from FileWriter state and a reader constructor that parses them from a
 * ByteBuffer through ReadFields. The three IItemProcessor records apply what they read to a
 * CoordinateSystemImporter: the site calibration location, ground scale and offsets, and a shift
 * grid on the current projection. ProjectUnitsRecord instead exposes what it read through
 * properties: the target file version, decimal places, angle and length conversion factors, and
 * display kinds. Each record's fields start at offset 4 and end exactly at the length passed to
 * its base constructor.
 */
using System;

using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;

[SupportedVersion("D5", FileVersion.SCVer10, FileVersion.SCVer11)]
[ImportType(ImportType.Points)]
internal class SiteCalibrationRecord : AttributeRecordBase, IItemProcessor
{
    /// <summary>
    /// Six 16-wide fields run from offset 4 to 4 + 6 × 16 = 100, the record length given to the
    /// base constructors; the getters below treat a NaN ground value as absent.
    /// </summary>
    private Field m_pH = new
        Field(Field.FieldKind.Latitude,
                                    4,
                                    16);
    private Field m_pK = new
        Field(Field.FieldKind.Longitude,
                                    20,
                                    16);
    private Field m_pM = new
        Field(Field.FieldKind.Length,
                                    36,
                                    16);
    private Field m_pN = new
        Field(Field.FieldKind.Real,
                                    52,
                                    16);
    private Field m_pO =
        new Field(Field.FieldKind.Length,
                                    68,
                                    16);
    private Field m_pP =
        new Field(Field.FieldKind.Length,
                                    84,
                                    16);

    public SiteCalibrationRecord(FileWriter pFileWriter)
        : base(pFileWriter, XorCharTransform.Transform("", 61526),
                                     XorCharTransform.Transform("", 63027),
                                     100,
                                     XorCharTransform.Transform("", 59244))
    {
        AddFields();
    }

    private void AddFields()
    {
    }

    public SiteCalibrationRecord(ByteBuffer buffer, FileReader pFileReader)
        : base(XorCharTransform.Transform("", 61526),
                                     XorCharTransform.Transform("", 63027),
                                     100,
                                     XorCharTransform.Transform("", 59244))
    {
        ReadFields(buffer, pFileReader);
    }

    public void Process(CoordinateSystemImporter importedElements, int element)
    {
        var siteCal = importedElements.SiteCalibrationView;
        // A calibration is created only when the record carries something, meaning any location
        // value, or a ground factor or offset that differs from its default. An existing
        // calibration is always overwritten, even when the record holds only defaults.
        if (siteCal != null || HasLocation || HasGroundOffsets)
        {
            if (siteCal == null)
            {
                siteCal = importedElements.BuildSiteCalibration();
            }

            // Location values are copied as read, so a NaN latitude, longitude or height reaches
            // the calibration unchanged; the three ground values have already been replaced by
            // their defaults when they are NaN.
            siteCal.LocationLatitude = LocalLatitude;
            siteCal.LocationLongitude = LocalLongitude;
            siteCal.LocationHeight = LocalHeight;
            siteCal.GroundCoordinatesScaleFactor = GridFactor;
            siteCal.GroundCoordinatesFalseNorthingOffset = FalseNorth;
            siteCal.GroundCoordinatesFalseEastingOffset = FalseEast;
        }
    }

    private double LocalLatitude
    {
        get
        {
            return m_pH.AsDouble;
        }
    }

    private double LocalLongitude
    {
        get
        {
            return m_pK.AsDouble;
        }
    }

    private double LocalHeight
    {
        get
        {
            return m_pM.AsDouble;
        }
    }

    /// <summary>
    /// A NaN scale becomes 1.0, the identity factor, so HasGroundOffsets treats a missing scale as
    /// the default.
    /// </summary>
    private double GridFactor
    {
        get
        {
            if (Double.IsNaN(m_pN.AsDouble))
            {
                return 1.0;
            }
            else
            {
                return m_pN.AsDouble;
            }
        }
    }

    /// <summary>
    /// A NaN false northing becomes 0.0; FalseEast below follows the same rule for the easting
    /// field.
    /// </summary>
    private double FalseNorth
    {
        get
        {
            if (Double.IsNaN(m_pO.AsDouble))
            {
                return 0.0;
            }
            else
            {
                return m_pO.AsDouble;
            }
        }
    }

    private double FalseEast
    {
        get
        {
            if (Double.IsNaN(m_pP.AsDouble))
            {
                return 0.0;
            }
            else
            {
                return m_pP.AsDouble;
            }
        }
    }

    /// <summary>
    /// True when at least one of the three location fields is not NaN, so a single height that was
    /// read is enough to build a calibration.
    /// </summary>
    private bool HasLocation
    {
        get
        {
            return !Double.IsNaN(LocalLatitude) ||
                !Double.IsNaN(LocalLongitude) ||
                !Double.IsNaN(LocalHeight);
        }
    }

    /// <summary>
    /// The comparison works to ten significant digits, so a scale such as 0.9996 counts as an
    /// offset while one equal to 1.0 to ten digits does not; missing values have already been
    /// defaulted and never count.
    /// </summary>
    private bool HasGroundOffsets
    {
        get
        {
            return !DoubleComparer.Equals(GridFactor, 1.0, DoubleComparer.SignificantDigits.Ten) ||
                !DoubleComparer.Equals(FalseNorth, 0.0, DoubleComparer.SignificantDigits.Ten) ||
                !DoubleComparer.Equals(FalseEast, 0.0, DoubleComparer.SignificantDigits.Ten);
        }
    }
}

[SupportedVersion("D8", FileVersion.SCVer1070, FileVersion.SCVer11)]
[ImportType(ImportType.Points)]
internal class ShiftGridRecord : AttributeRecordBase, IItemProcessor
{
    /// <summary>
    /// One 32-character text field runs from offset 4 to 36, the record length; an empty value
    /// means the record carries no shift grid.
    /// </summary>
    private Field m_pQ = new
        Field(Field.FieldKind.Text,
                                    4,
                                    32);

    public ShiftGridRecord(FileWriter pFileWriter)
        : base(pFileWriter, XorCharTransform.Transform("", 61153),
                                     XorCharTransform.Transform("", 63027),
                                     36,
                                     XorCharTransform.Transform("", 57380))
    {
        // With no shift grid on the source projection, an empty string is written, and a reader's
        // HasShiftGrid reports that as false.
        if (pFileWriter.SourceCSD.Projection.ShiftGrid != null)
        {
            m_pQ.Value = pFileWriter.SourceCSD.Projection.ShiftGrid.Description;
        }
        else
        {
            m_pQ.Value = String.Empty;
        }
    }

    public ShiftGridRecord(ByteBuffer buffer, FileReader pFileReader)
        : base(XorCharTransform.Transform("", 61153),
                                     XorCharTransform.Transform("", 63027),
                                     36,
                                     XorCharTransform.Transform("", 57380))
    {
        ReadFields(buffer, pFileReader);
    }

    public void Process(CoordinateSystemImporter importedElements, int element)
    {
        // The grid is applied only when a description was read and the importer already has a
        // projection; an invalid description assigns null, which replaces any grid the projection
        // had.
        if (HasShiftGrid)
        {
            if (importedElements.CoordinateDefinition.Projection != null)
            {
                importedElements.CoordinateDefinition.Projection.ShiftGrid = ShiftGridDefinition;
            }
        }
    }

    public bool HasShiftGrid
    {
        get
        {
            return m_pQ.AsString.Length != 0;
        }
    }

    public CoordinateSystemDefinition.ShiftGrid ShiftGridDefinition
    {
        get
        {
            // Callers must check HasShiftGrid first, because an empty description throws rather
            // than returning null; null is kept for a description that builds an invalid grid.
            if (!HasShiftGrid)
            {
                throw new System.InvalidOperationException(
                    "Can't get the Shift Grid from the Project Details when File->Version->Snake Grid section is not present.");
            }

            var pShiftGrid = new CoordinateSystemDefinition.ShiftGrid(m_pQ.AsString);

            if (pShiftGrid.IsValid)
            {
                return pShiftGrid;
            }
            return null;
        }
    }
}

[SupportedVersion("00", FileVersion.SCVer1)]
[ImportType(ImportType.Points)]
internal class ProjectUnitsRecord : AttributeRecordBase
{
    /// <summary>
    /// The fields tile offsets 4 to 46: version text 16 wide, a 4-wide integer, a 16-wide date
    /// stamp, then six one-character unit and style codes at offsets 40 to 45.
    /// </summary>
    private Field m_pA = new
     Field(Field.FieldKind.Text,
                                    4,
                                    16);
    private Field m_pB = new
    Field(Field.FieldKind.Integer,
                                    20,
                                    4);
    private Field m_pC = new
    Field(Field.FieldKind.Text,
                                    24,
                                    16);
    private Field m_pD = new
    Field(Field.FieldKind.Character,
                                    40,
                                    1);
    private Field m_pE = new
    Field(Field.FieldKind.Character,
                                    41,
                                    1);
    private Field m_pF = new
    Field(Field.FieldKind.Character,
                                    42,
                                    1);
    private Field m_pG = new
    Field(Field.FieldKind.Character,
                                    43,
                                    1);
    private Field m_pH = new
    Field(Field.FieldKind.Character,
                                    44,
                                    1);
    private Field m_pI = new
    Field(Field.FieldKind.Character,
                                    45,
                                    1);

    /// <summary>
    /// The unit converter comes from the project when there is one; only LinearToMetresFactor needs
    /// it, and that property throws while it is null.
    /// </summary>
    private Brimeto.Vce.Interfaces.Units.IUnits m_pUnits;

    public ProjectUnitsRecord(FileWriter pFileWriter)
        : base(pFileWriter, XorCharTransform.Transform("", 57567),
                                     XorCharTransform.Transform("", 63027),
                                     46,
                                     XorCharTransform.Transform("", 62093))
    {
        if (pFileWriter.Project != null)
        {
            // we may not always have a project.
            m_pUnits = pFileWriter.Project.Units;
        }

        Create();
    }

    private void Create()
    {
        m_pA.Value = VersionSupport.GetVersionName(writer.TargetDCVersion);
        // DateTime.ToString with the invariant culture uses the general pattern MM/dd/yyyy
        // HH:mm:ss, which is 19 characters; cutting it to the field width (constructed as 16)
        // keeps the date, hours and minutes and drops the seconds.
        m_pC.Value = DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo).Substring(0, m_pC.Width);
        // The length code comes from the writer's DistanceUnit, while the angle, pressure and
        // temperature codes come from the project's units.
        m_pD.Value = AngularUnitConvert(writer.Project.Units.Angular.DisplayType);
        m_pE.Value = LinearUnitConvert(writer.DistanceUnit);
        m_pF.Value = PressureUnitConvert(writer.Project.Units.Pressure.DisplayType);
        m_pG.Value = TemperatureUnitConvert(writer.Project.Units.Temperature.DisplayType);
        m_pH.Value = AxisKind.Default;
        m_pI.Value = DateFormatStyle.Short;
        // Axis default, short date style and 0 decimal places are fixed codes, written the same
        // whatever the project holds.
        m_pB.Value = 0;
    }

    /// <summary>
    /// Pascals and millibars are both written as millibars, as is any type not listed; only inches
    /// of mercury gets its own code.
    /// </summary>
    private UnitKind PressureUnitConvert(Brimeto.Vce.Interfaces.Units.PressureType type)
    {
        switch (type)
        {
            case Brimeto.Vce.Interfaces.Units.PressureType.Pascals:
                return UnitKind.Millibars;
            case Brimeto.Vce.Interfaces.Units.PressureType.SI_MilliBar:
                return UnitKind.Millibars;
            case Brimeto.Vce.Interfaces.Units.PressureType.Inches_Mercury:
                return UnitKind.InchesMercury;
            default:
                return UnitKind.Millibars;
        }
    }

    private ScaleKind TemperatureUnitConvert(Brimeto.Vce.Interfaces.Units.TemperatureType type)
    {
        switch (type)
        {
            case Brimeto.Vce.Interfaces.Units.TemperatureType.Fahrenheit:
                return ScaleKind.Fahrenheit;
            case Brimeto.Vce.Interfaces.Units.TemperatureType.Celsius:
                return ScaleKind.Celsius;
            default:
                return ScaleKind.Celsius;
        }
    }

    /// <summary>
    /// Any unit other than the two kinds of feet, including unlisted ones, is written as metres.
    /// </summary>
    private LinearDisplayMode LinearUnitConvert(Brimeto.Vce.Interfaces.Units.LinearType type)
    {
        switch (type)
        {
            case Brimeto.Vce.Interfaces.Units.LinearType.International_Feet:
                return LinearDisplayMode.InternationalFeet;
            case Brimeto.Vce.Interfaces.Units.LinearType.US_Survey_Feet:
                return LinearDisplayMode.UsSurveyFeet;
            default:
                return LinearDisplayMode.Metres;
        }
    }

    /// <summary>
    /// Gon and Gradians share the Gradians code, and every other angular type is written as
    /// Degrees, so this writer never produces the Radians or DegreesMinutesSeconds codes.
    /// </summary>
    private AngularDisplayMode AngularUnitConvert(Brimeto.Vce.Interfaces.Units.AngularType type)
    {
        switch (type)
        {
            case Brimeto.Vce.Interfaces.Units.AngularType.Gon:
            case Brimeto.Vce.Interfaces.Units.AngularType.Gradians:
                return AngularDisplayMode.Gradians;
            default:
                return AngularDisplayMode.Degrees;
        }
    }

    public ProjectUnitsRecord(ByteBuffer buffer, FileReader pFileReader)
        : base(XorCharTransform.Transform("", 57567),
                                     XorCharTransform.Transform("", 63027),
                                     46,
                                     XorCharTransform.Transform("", 62093))
    {
        // A missing project leaves m_pUnits null, so LinearToMetresFactor will throw for this
        // record.
        if (pFileReader.Project != null)
        {
            m_pUnits = pFileReader.Project.Units;
        }

        ReadFields(buffer, pFileReader);
    }

    public FileVersion TargetFileVersion
    {
        get
        {
            // Only a ConversionException from parsing is wrapped, as a ReadException carrying the
            // parser's message; any other exception passes through.
            try
            {
                return VersionSupport.ParseVersion(m_pA.AsString);
            }
            catch (ConversionException e)
            {
                throw new ReadException("Invalid Version or Version string: " + e.Message);
            }
        }
    }

    public int DecimalPlaces
    {
        get
        {
            return m_pB.AsIntOrMinusOne;
        }
    }

    /// <summary>
    /// Maps the stored angle code to radians per unit: degrees give π/180 ≈ 0.0174533, gradians
    /// π/200 ≈ 0.0157080 and radians 1; any code other than 1 to 4 throws.
    /// </summary>
    public double RadiansPerAngularUnit
    {
        get
        {
            if (m_pD.FirstDigit == (int)AngularDisplayMode.Degrees)
            {
                return System.Math.PI / 180.0;
            }
            if (m_pD.FirstDigit == (int)AngularDisplayMode.Gradians)
            {
                return System.Math.PI / 200.0;
            }
            if (m_pD.FirstDigit == (int)AngularDisplayMode.Radians)
            {
                return 1.0;
            }
            if (m_pD.FirstDigit == (int)AngularDisplayMode.DegreesMinutesSeconds)
            {
                // The degrees-minutes-seconds code is accepted only when the parsed file version,
                // taken as an integer, is at least 10, and it then converts like degrees; the
                // parsing can itself throw a ReadException.
                if ((int)TargetFileVersion < 10)
                {
                    throw new ValidationException("AngleType.AngleGons is not supported in SC Versions less than 10.0.");
                }
                return System.Math.PI / 180.0;
            }
            throw new ValidationException("Cannot find Angle.");
        }
    }

    public double LinearToMetresFactor
    {
        get
        {
            if (m_pUnits == null)
            {
                throw new ValidationException("Invalid Units.");
            }
            // Returns the size of one stored unit in metres as the project's converter reports it,
            // for example 0.3048 for International feet and 1200/3937 ≈ 0.3048006 for US survey
            // feet by their standard definitions; the metres case asks the converter for one metre
            // in metres.
            switch (m_pE.FirstDigit)
            {
                case (int)LinearDisplayMode.Metres:
                    return m_pUnits.Linear.Convert(
                            Brimeto.Vce.Interfaces.Units.LinearType.Meters, 1,
                            Brimeto.Vce.Interfaces.Units.LinearType.Meters);
                case (int)LinearDisplayMode.InternationalFeet:
                    return m_pUnits.Linear.Convert(
                            Brimeto.Vce.Interfaces.Units.LinearType.International_Feet,
                            1, Brimeto.Vce.Interfaces.Units.LinearType.Meters);
                case (int)LinearDisplayMode.UsSurveyFeet:
                    return m_pUnits.Linear.Convert(
                            Brimeto.Vce.Interfaces.Units.LinearType.US_Survey_Feet,
                            1, Brimeto.Vce.Interfaces.Units.LinearType.Meters);
                default:
                    throw new ValidationException("Unsupported Linear Unit Type in DC.");
            }
        }
    }

    /// <summary>
    /// Casts the raw digit with no range check; the writer stores AxisKind.Default here, and the
    /// temperature and pressure getters below also pass any digit through unchecked.
    /// </summary>
    public AxisKind AngularDisplay
    {
        get
        {
            return (AxisKind)m_pH.FirstDigit;
        }
    }

    public ScaleKind TemperatureDisplay
    {
        get
        {
            return (ScaleKind)m_pG.FirstDigit;
        }
    }

    public UnitKind PressureDisplay
    {
        get
        {
            return (UnitKind)m_pF.FirstDigit;
        }
    }

    public string DateStamp
    {
        get
        {
            return m_pC.AsString;
        }
    }

    /// <summary>
    /// The values of this enum and of LinearDisplayMode are the digits stored in the one-character
    /// unit fields; changing them changes both what is written and how FirstDigit is matched on
    /// reading.
    /// </summary>
    private enum AngularDisplayMode : int
    {
        Degrees = 1,
        Gradians = 2,
        Radians = 3,
        DegreesMinutesSeconds = 4,
    }

    private enum LinearDisplayMode : int
    {
        Metres = 1,
        InternationalFeet = 2,
        UsSurveyFeet = 3,
    }

    /// <summary>
    /// Stored in the last one-character field, where the writer always puts Short.
    /// </summary>
    private enum DateFormatStyle : int
    {
        Short = 1,
        Long = 2,
    }
}
