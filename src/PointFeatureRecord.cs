/*
 * Builds a feature-code record of type 104 in one of two ways: from a code string when writing, or
 * from a buffer when reading. When the record is accepted into an observation list, it passes its
 * code to the record directly before it.
 */
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[ImportType(ImportType.Points)]
[SupportedVersion("B6", FileVersion.SCVer7)]
class PointFeatureRecord : AttributeRecordBase
{
	private Field bp_n = new Field(FieldKind.Text, 4, 100);

	public PointFeatureRecord(Brimeto.Vce.Data.DC.FileWriter pWriter, string featureCode)
		: base(pWriter, XorCharTransform.Transform("", 61386), XorCharTransform.Transform("", 63027), 104, XorCharTransform.Transform("", 58461))
	{
		bp_n.Value = featureCode;
	}

	public PointFeatureRecord(ByteBuffer pInitChunk, Brimeto.Vce.Data.DC.FileReader pReader)
	{
		recordType = 104;
		description = XorCharTransform.Transform("", 58461);
		ReadFields(pInitChunk, pReader);
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList rec, int i)
	{
		// Only the record directly before this one can receive the code, and only if it provides a
		// feature code; at index 0 nothing is set, and the record is accepted in every case.
		if (i > 0 && rec.InheritsTypeAt(i - 1, typeof(IFeatureCodeProviderRecord)))
		{
			IFeatureCodeProviderRecord provider = (IFeatureCodeProviderRecord)rec[i - 1];
			provider.FeatureCode = FeatureCode;
		}
		return true;
	}

	public string FeatureCode
	{
		get { return bp_n.AsString; }
	}
}
