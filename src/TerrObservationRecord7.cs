/*
 * Parses one fixed-layout record of surveyed coordinates and passes it to the importer as a
 * coordinate and as a station. The constructor reads the fields and notes how the file maps X and
 * Y to north and east. Handle then finds the bounds and instrument records and imports this
 * record.
 */
using System;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Coordinates;

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("02", FileVersion.SCVer7, FileVersion.SCVer10)]
internal class TerrObservationRecord7 : RecordBase, ICurrentRecord,
    IItemHandler, ICoordinateRecord, IInstrumentLocation
{
    /// <summary>
    /// Read from the file container after the fields; it decides which stored value is the northing
    /// and which is the easting.
    /// </summary>
    private readonly AxisKind m_basis;
    private IBounds m_header;
    private IInstrumentSpec m_footer;
    /// <summary>
    /// The numeric arguments step by 16 from 4 up to 84, so the six fields lie end to end in the
    /// record.
    /// </summary>
    private Field m_layerName = new Field(FieldKind.Text, 4, 16);
    private Field m_coordX = new Field(FieldKind.Angle, 20, 16);
    private Field m_coordY = new Field(FieldKind.Angle, 36, 16);
    private Field m_coordZ = new Field(FieldKind.Angle, 52, 16);
    private Field m_accuracy = new Field(FieldKind.Angle, 68, 16);
    private Field m_code = new Field(FieldKind.Text, 84, 16);

    public TerrObservationRecord7(ByteBuffer buffer, FileReader fileReader)
    {
        recordType = 100;
        description = XorCharTransform.Transform("", 63131);
        ReadFields(buffer, fileReader);
        m_basis = fileReader.FileContainer.AngularDisplay;
    }

    /// <summary>
    /// A record with an empty layer name is rejected before anything is imported.
    /// </summary>
    public void Handle(DcImporter importer, int index)
    {
        if (m_layerName.AsString == string.Empty)
            throw new ValidationException(XorCharTransform.Transform("", 63390));

        // These lookups come before the import calls because IInstrumentLocation.Bounds and
        // Instrument return the records found here.
        m_header = (IBounds)importer.FindRecord(typeof(IBounds));
        m_footer = (IInstrumentSpec)importer.FindRecord(typeof(IInstrumentSpec));
        importer.ImportRecord(this);
        importer.BeginStationImport(this);
    }

    #region Getters

    /// <summary>
    /// Each interface member forwards to a public property below, so one record serves as both a
    /// coordinate and an instrument location.
    /// </summary>
    string ICoordinateRecord.CoordName { get { return LayerName; } }
    double ICoordinateRecord.Northing5 { get { return Northing6; } }
    double ICoordinateRecord.Easting5 { get { return Easting6; } }
    double ICoordinateRecord.Elevation { get { return Elevation4; } }
    CoordComponentType ICoordinateRecord.ComponentKind { get { return CoordinateComponent; } }
    string ICoordinateRecord.Description3 { get { return m_code.AsString; } }
    FeatureCodeKind ICoordinateRecord.Category { get { return Orientation; } }
    CoordQuality ICoordinateRecord.Quality { get { return DefaultQuality; } }
    string IInstrumentLocation.Name { get { return LayerName; } }
    double IInstrumentLocation.Easting { get { return Accuracy; } }
    double IInstrumentLocation.Northing { get { return MissingValue; } }
    IBounds IInstrumentLocation.Bounds { get { return Header; } }
    IInstrumentSpec IInstrumentLocation.Instrument { get { return Footer; } }

    public string LayerName
    {
        get { return m_layerName.AsString; }
    }
    /// <summary>
    /// When the file treats X and Y as north and east, the Y field is returned. For example, with X
    /// = 5000 and Y = 2000 under XYAsNorthEast, Easting6 is 2000 and Northing6 is 5000.
    /// </summary>
    public double Easting6
    {
        get
        { return (m_basis == AxisKind.XYAsNorthEast) ? m_coordY.AsDouble : m_coordX.AsDouble; }
    }
    public double Northing6
    {
        get
        { return (m_basis == AxisKind.XYAsNorthEast) ? m_coordX.AsDouble : m_coordY.AsDouble; }
    }
    public double Elevation4
    {
        get
        { return m_coordZ.AsDouble; }
    }

    /// <summary>
    /// These values are the same for every record of this type and do not depend on the file
    /// contents.
    /// </summary>
    public CoordSystem CoordinateSystem { get { return CoordSystem.Grid; } }
    public CoordComponentType CoordinateComponent { get { return CoordComponentType.Surface; } }
    public FeatureCodeKind Orientation { get { return FeatureCodeKind.Point; } }
    public CoordQuality DefaultQuality { get { return CoordQuality.MethodNotRelevant; } }

    public double Accuracy
    {
        get { return m_accuracy.AsDouble; }
    }
    public double MissingValue
    {
        get { return Double.NaN; }
    }

    public IBounds Header
    {
        get { return m_header; }
    }
    public IInstrumentSpec Footer
    {
        get { return m_footer; }
    }
    #endregion
}
