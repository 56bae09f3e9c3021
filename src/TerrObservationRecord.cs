/*
 * Record of type 53 that reads three Field values from the buffer. It is not an ICurrentRecord, so
 * RecordProcessor passes it to RecordProcessed handlers but never indexes it for lookup.
 */
using Brimeto.Vce.Data.DC;

// Terrestrial observations (VER 7 and above)
[ImportTypeAttribute(ImportType.TerrObservations)]
[SupportedVersion("77", FileVersion.SCVer7)]
internal class TerrObservationRecord : RecordBase
{
    public TerrObservationRecord(ByteBuffer buffer, FileReader caller)
    {
        recordType = 53;
        description = "1";
        ReadFields(buffer, caller);
    }

    public double FirstValue
    {
        get
        {
            return _hzAngle.AsDouble;
        }
    }

    public double SecondValue
    {
        get
        {
            // Divides the raw value by 1000, so 12345 becomes 12.345.
            return _slopeDist.AsDouble / 1000.0;
        }
    }

    public double ThirdValue
    {
        get
        {
            return _vertAngle.AsDouble;
        }
    }

    private Field _hzAngle = new Field(Field.FieldKind.Length, 4, 16);

    private Field _slopeDist = new Field(Field.FieldKind.Real, 20, 16);

    private Field _vertAngle = new Field(Field.FieldKind.Length, 36, 16);
}
