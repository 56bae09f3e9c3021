/*
 * Holds one fixed-layout imported points record, parsed into typed fields at construction. Handle
 * passes the whole record to the importer's initialization step, and the getters convert the
 * stored fields to strings, times and enum values.
 */
using System;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Data.DC;

[ImportType(ImportType.Points)]
[SupportedVersion("71", FileVersion.SCVer750)]
internal class PointsRecord : RecordBase, IItemHandler
{
    /// <summary>
    /// Each field starts where the previous one ends, so the fields run contiguously from offset 4
    /// to 95. For example, the week at 5 is 4 wide, so the seconds start at 9.
    /// </summary>
    private Field kindField = new Field(Field.FieldKind.Character, 4, 1);

    private Field weekField = new Field(Field.FieldKind.Unsigned, 5, 4);

    private Field secondsField = new Field(Field.FieldKind.Real, 9, 16);

    private Field groupField = new Field(Field.FieldKind.Character, 25, 1);

    private Field flagField = new Field(Field.FieldKind.Character, 26, 1);

    private Field countField = new Field(Field.FieldKind.Integer, 27, 4);

    private Field descriptionField = new Field(Field.FieldKind.Text, 31, 16);

    private Field firstValueField = new Field(Field.FieldKind.Angle, 47, 16);

    private Field secondValueField = new Field(Field.FieldKind.Angle, 63, 16);

    private Field thirdValueField = new Field(Field.FieldKind.Angle, 79, 16);

    /// <summary>
    /// Fields are read from io here, so the getters below only convert values that are already
    /// parsed.
    /// </summary>
    public PointsRecord(ByteBuffer io, FileReader fileReader)
    {
        this.recordType = 96;
        this.description = XorCharTransform.Transform("", 61848);
        this.ReadFields(io, fileReader);
    }

    /// <summary>
    /// The index argument is not used.
    /// </summary>
    public void Handle(DcImporter importer, int index)
    {
        importer.ImportInitialization(this);
    }

    public string Description4
    {
        get { return this.descriptionField.AsString; }
    }

    public GPSTime Time
    {
        // Combines week and seconds into a GPSTime. The week comes from AsIntOrMinusOne, so -1 is
        // passed when it has no integer value.
        get { return new GPSTime(this.weekField.AsIntOrMinusOne, this.secondsField.AsDouble); }
    }

    public ExportFormat Group
    {
        // Casts the first digit of a one-character field to an enum. The cast does not validate,
        // so a digit outside the defined members yields an unnamed value.
        get { return (ExportFormat)this.groupField.FirstDigit; }
    }

    public ProcessingOption Kind
    {
        get { return (ProcessingOption)this.kindField.FirstDigit; }
    }
}
