/*
 * Base for records that carry a feature code, which a derived record fills either from its own
 * default or from the record immediately after it in the list.
 */
using Brimeto.Vce.Data.DC.Records;

internal abstract class FeatureCodeRecordBase : RecordBase, IFeatureCodeProviderRecord
{
	protected string featureCode;

	public string FeatureCode
	{
		get
		{
			return featureCode;
		}
		set
		{
			featureCode = value;
		}
	}

	protected FeatureCodeRecordBase()
	{
	}

	protected void ReadFeatureCode(string defaultFeatureCode, ObservationList recordContents, int index)
	{
		featureCode = defaultFeatureCode;
		// The bound keeps index + 1 in range, so with Count 5 and index 4 the default stays; a
		// following PointFeatureRecord replaces it, even with a null code.
		if (index < recordContents.Count - 1)
		{
			PointFeatureRecord strValue = recordContents[index + 1] as PointFeatureRecord;
			if (strValue != null)
			{
				featureCode = strValue.FeatureCode;
			}
		}
	}
}
