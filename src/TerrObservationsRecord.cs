/*
 * Reads one imported record during construction and exposes its 16-wide text identifier, taken
 * from offset 4, as a string.
 */
using System;
using Brimeto.Vce.Data.DC;

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("C1", FileVersion.SCVer750)]
internal class TerrObservationsRecord : RecordBase
{
    private Field identifierField = new Field(Field.FieldKind.Text, 4, 16);

    /// <summary>
    /// Sets record type 21 and then reads the fields from io. Unlike PointsRecord, it has no Handle
    /// step.
    /// </summary>
    public TerrObservationsRecord(ByteBuffer io, FileReader fileReader)
    {
        this.recordType = 21;
        this.description = XorCharTransform.Transform("", 58203);
        this.ReadFields(io, fileReader);
    }

    public string Identifier
    {
        get { return this.identifierField.AsString; }
    }
}
