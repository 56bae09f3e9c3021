/*
 * Reads a type-36 record holding two length values from a byte buffer and exposes them as doubles.
 * Only a reading constructor exists.
 */
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[ImportTypeAttribute(ImportType.TerrObservations)]
[SupportedVersion("04")]
internal class TerrObservationRecord2 : RecordBase, ICurrentRecord
{
    /// <summary>
    /// Protected so that subclasses can read the raw fields. The fields are 16 wide and sit at
    /// offsets 4 and 20.
    /// </summary>
    protected Field firstValueField = new Field(Field.FieldKind.Length, 4, 16);
    protected Field secondValueField = new Field(Field.FieldKind.Length, 20, 16);

    public TerrObservationRecord2(ByteBuffer reader, FileReader sReader)
    {
        recordType = 36;
        description = XorCharTransform.Transform("", 61091);
        ReadFields(reader, sReader);
    }

    public double FirstValue
    {
        get
        {
            return firstValueField.AsDouble;
        }
    }
    public double SecondValue
    {
        get
        {
            return secondValueField.AsDouble;
        }
    }
}
