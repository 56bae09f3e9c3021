/*
 * Maps a calibration point pair to a fixed-width record and back. The writing constructor copies
 * the two point IDs and a numeric use code into Field slots, while the reading constructor fills
 * the slots from a record buffer through the base class's ReadFields. Process stamps the record's
 * position and hands the record to the importer. The accessors then expose the IDs, the decoded
 * use and that position.
 */
using System;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;

[SupportedVersion("B1", FileVersion.SCVer7, FileVersion.SCVer11)]
[ImportTypeAttribute(Brimeto.Vce.Data.DC.ImportType.Points)]
internal class CalibrationPoint : AttributeRecordBase, IItemProcessor
{
    /// <summary>
    /// Offsets run back to back: the IDs sit at 4 and 20 (16 wide each), the use code at 36, then
    /// three 16-wide lengths at 37, 53 and 69, ending at 85, the same number passed to both base
    /// constructors.
    /// </summary>
    protected Field GpsId = new Field(Field.FieldKind.Text, 4, 16);
    protected Field GridId = new Field(Field.FieldKind.Text, 20, 16);
    protected Field UseCode = new Field(Field.FieldKind.Unsigned, 36, 1);
    protected Field Easting = new Field(Field.FieldKind.Length, 37, 16);
    protected Field Northing = new Field(Field.FieldKind.Length, 53, 16);
    protected Field Height = new Field(Field.FieldKind.Length, 69, 16);

    /// <summary>
    /// Stays -1 until Process supplies an index, so Position reads -1 for a record that was never
    /// processed.
    /// </summary>
    private int vaNumDetails = -1;


    /// <summary>
    /// Creates the record from a calibration point pair.
    /// </summary>
    public CalibrationPoint(CoordinateSystemDefinition.CalibrationPointPair calibration_point, Brimeto.Vce.Data.DC.FileWriter writer)
        : base(writer, Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.CALB (RSC)"), Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.RSC"), 85, Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.Calibration "))
    {
        this.set_calibrationPointPair_constructor_helper(calibration_point);
    }


    private void set_calibrationPointPair_constructor_helper(CoordinateSystemDefinition.CalibrationPointPair calibration_point)
    {
        GpsId.Value = calibration_point.GPSPoint.PointID;
        GridId.Value = calibration_point.GRIDPoint.PointID;
        this.UseCode.Value = ToUseCode(calibration_point.CalibrationUse);
    }


    /// <summary>
    /// Codes 1 to 4 follow the order Calibrate, Weak, SemiWeak, HeightOnly; any other value throws
    /// InvalidCastException, so the writing constructor fails for an unmapped use.
    /// </summary>
    private object ToUseCode(CoordinateSystemDefinition.CalibrationUse value)
    {
        switch (value)
        {
            case CoordinateSystemDefinition.CalibrationUse.Calibrate:
                return 1;
            case CoordinateSystemDefinition.CalibrationUse.Weak:
                return 2;
            case CoordinateSystemDefinition.CalibrationUse.SemiWeak:
                return 3;
            case CoordinateSystemDefinition.CalibrationUse.HeightOnly:
                return 4;
            default:
                throw new System.InvalidCastException(Brimeto.SCS900.Resources.Strings.LocalizedString("aw.kjPutEqual.000000"));
        }
    }


    /// <summary>
    /// Reads the record from a file.
    /// </summary>
    /// <param name="record"></param>
    public CalibrationPoint(ByteBuffer record, Brimeto.Vce.Data.DC.FileReader fileReader)
        : base(Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.CALB (RSC)"), Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.RSC"), 85, Brimeto.SCS900.Resources.Strings.LocalizedString("aw.aw.Calibration "))
    {
        ReadFields(record, fileReader);
    }


    #region Access


    public void Process(CoordinateSystemImporter visitor, int index)
    {
        // Stored before the record is passed on, so Position already holds the index while
        // SendOutput runs.
        this.vaNumDetails = index;
        visitor.SendOutput(this);
    }


    public string GpsPointId
    {
        get { return GpsId.AsString; }
    }

    public string GridPointId
    {
        get { return GridId.AsString; }
    }


    public CoordinateSystemDefinition.CalibrationUse Use
    {
        // A blank use field parses to null Content and reads back as -1 here, so -1 is what
        // FromLegacyUse receives in that case.
        get { return ObservationBatch.FromLegacyUse(UseCode.AsIntOrMinusOne); }
    }


    public int Position
    {
        get
        {
            return vaNumDetails;
        }
    }
    #endregion
}
