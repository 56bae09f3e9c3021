/*
 * Record of type 69 for terrestrial observations holding four raw values. It implements
 * ICurrentRecord, so RecordProcessor indexes it by type for later lookup.
 */
using System;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[SupportedVersion("C7", FileVersion.SCVer750, FileVersion.SCVer11)]
[ImportTypeAttribute(ImportType.TerrObservations)]
internal class TerrAbsoluteRecord : RecordBase, ICurrentRecord
{
    public TerrAbsoluteRecord(ByteBuffer buffer, FileReader caller)
    {
        // recordType must be set before ReadFields, which uses it as the required buffer length.
        recordType = 69;
        description = "7";
        ReadFields(buffer, caller);
    }

    public double FirstAbsolute
    {
        get
        {
            return Math.Abs(firstRaw.AsDouble);
        }
    }

    public double SecondAbsolute
    {
        get
        {
            return Math.Abs(secondRaw.AsDouble);
        }
    }

    public double ThirdAbsolute
    {
        get
        {
            return Math.Abs(thirdRaw.AsDouble);
        }
    }

    public double FourthAbsolute
    {
        get
        {
            // The fourth value is scaled by one millionth before its magnitude is taken, so
            // -2500000 gives 2.5.
            return Math.Abs(fourthRaw.AsDouble * 0.000001);
        }
    }

    protected Field firstRaw = new Field(Field.FieldKind.Angle, 4, 16);

    protected Field secondRaw = new Field(Field.FieldKind.Angle, 20, 16);

    protected Field thirdRaw = new Field(Field.FieldKind.Length, 36, 16);
    protected Field fourthRaw = new Field(Field.FieldKind.Real, 52, 16);
}
