/*
 * Describes a fixed-layout points record whose fields sit back to back from offset 4 to offset 26:
 * a 16-character name followed by six one-character settings. The record is either built for
 * writing with default values or read from a buffer. Handle passes it to the importer as job
 * information, and Process copies the sea-level flag into the coordinate definition.
 */
using System;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[ImportType (ImportType.Points)]
[SupportedVersion ("10", FileVersion.SCVer1)]
internal class PointsRecord2 : AttributeRecordBase, ICurrentRecord, IItemHandler, IItemProcessor {
	private Field recordName = new Field (FieldKind.Text, 4, 16);
	private Field separator = new Field (FieldKind.Character, 20, 1);
	private Field refractionCoefficient = new Field (FieldKind.Character, 21, 1);
	private Field delta = new Field (FieldKind.Character, 22, 1);
	private Field height = new Field (FieldKind.Character, 23, 1);
	private Field correctionModel = new Field (FieldKind.Character, 24, 1);
	private Field seaLevel = new Field (FieldKind.Character, 25, 1);

	/// <summary>
	/// Used when writing: stores the description in the name field, then applies the default
	/// settings.
	/// </summary>
	public PointsRecord2 (FileWriter w, string desc ) : base ( w , XorCharTransform.Transform ("", 57657), XorCharTransform.Transform ("", 63027), 26, XorCharTransform.Transform ("", 62977)) {
		this.recordName.Value = desc;
		InitializeFields();
	}
	/// <summary>
	/// Used when reading: all values come from the buffer, and InitializeFields defaults are not
	/// applied.
	/// </summary>
	public PointsRecord2(ByteBuffer buffer, FileReader reader) : base(XorCharTransform.Transform ("", 57657), XorCharTransform.Transform ("", 63027), 26, XorCharTransform.Transform ("", 62977))
	{
		ReadFields(buffer, reader);
	}

	public void Handle (DcImporter importer, int recordNumber)
	{
		importer.SetJobInfo (this);
	}

	public void Process (CoordinateSystemImporter importer, int recordNumber)
	{
		importer.CoordinateDefinition.ApplySeaLevelReduction = IsSeaLevelReductionEnabled;
	}

	public string RecordName {
		get { return recordName. AsString; }
	}

	public double CorrectionFactor {
		get {
			// Only digits 1 and 2 are valid: 1 gives 0.142, 2 gives 0.2, and any other digit
			// throws ApplicationException.
			switch (correctionModel.FirstDigit) {
			case 1:	return 0.142;
			case 2:	return 0.2;
			}
			throw new System.ApplicationException (XorCharTransform.Transform ("", 62109));
		}
	}

	/// <summary>
	/// Each flag is true only for digit 2; any other digit, including 1, reads as false.
	/// </summary>
	public bool IsDeltaEnabled {
		get { return delta.FirstDigit == 2; }
	}

	public bool IsHeightEnabled {
		get { return height.FirstDigit == 2; }
	}

	public bool IsSeaLevelReductionEnabled {
		get { return seaLevel.FirstDigit == 2; }
	}

	/// <summary>
	/// Defaults for a new record are correction model 1, so CorrectionFactor is 0.142, with delta,
	/// height and sea-level reduction all set to 2 and so enabled.
	/// </summary>
	public void InitializeFields ()
	{
		separator. Value = 1. ToString ();
		refractionCoefficient. Value = 2. ToString ();
		delta. Value = 2. ToString ();
		height. Value = 2. ToString ();
		correctionModel. Value = 1. ToString ();
		seaLevel. Value = 2. ToString ();
	}
}
