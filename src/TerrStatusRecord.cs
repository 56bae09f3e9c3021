/*
 * Reads a terrestrial observation status record whose single-character fields at offsets 4, 5 and
 * 6 are exposed as integers through each field's first digit.
 */
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.RawData;

[ImportTypeAttribute(ImportType.TerrObservations)]
[SupportedVersion("C3", FileVersion.SCVer750)]
internal class TerrStatusRecord : RecordBase
{
	private Field versionField = new Field(Field.FieldKind.Character, 4, 1);

	private Field flags2Field = new Field(Field.FieldKind.Character, 5, 1);

	private Field statusField = new Field(Field.FieldKind.Character, 6, 1);

	public TerrStatusRecord(ByteBuffer buffer, FileReader reader)
	{
		recordType = 8;
		description = "TERR_OBS_STATUSFLAG";
		ReadFields(buffer, reader);
	}

	public int Version
	{
		get
		{
			return versionField.FirstDigit;
		}
	}

	public int Flags2
	{
		get
		{
			return flags2Field.FirstDigit;
		}
	}

	public int Status
	{
		get
		{
			return statusField.FirstDigit;
		}
	}
}
