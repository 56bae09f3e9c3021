/*
 * Reads a terrestrial observation header record made of text and numeric fields. During acceptance
 * it finds which later observation records belong to it and whether it should be imported as a
 * traverse group. Accepts must run before Handle, because it sets previousRecord, children and
 * importAsGroup, which Handle reads. Handle passes the record to the importer only when no
 * TerrObservationRecord6 was found and grouping is still on.
 */
using System.Collections;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.RawData;

[ImportTypeAttribute(ImportType.TerrObservations)]
[SupportedVersion("C0", FileVersion.SCVer750)]
internal class TerrObservationRecord9 : RecordBase, IItemHandler
{
	private TerrObservationRecord6 previousRecord;

	/// <summary>
	/// The offsets step by 16 from 4, so the seven fields sit in adjacent 16-wide slots ending at
	/// 116.
	/// </summary>
	private Field siteIdField = new Field(Field.FieldKind.Text, 4, 16);

	private Field operatorField = new Field(Field.FieldKind.Text, 20, 16);

	private Field instrumentField = new Field(Field.FieldKind.Text, 36, 16);

	private Field temperatureField = new Field(Field.FieldKind.Angle, 52, 16);

	private Field projectField = new Field(Field.FieldKind.Text, 68, 16);

	private Field surveyorField = new Field(Field.FieldKind.Text, 84, 16);

	private Field pressureField = new Field(Field.FieldKind.Angle, 100, 16);

	private IList children = new ArrayList();

	/// <summary>
	/// Starts true; Accepts turns it off in the cases that must not be imported as a group.
	/// </summary>
	private bool importAsGroup = true;

	public TerrObservationRecord9(ByteBuffer buffer, FileReader reader)
	{
		recordType = 117;
		description = "TERRESTRIAL";
		ReadFields(buffer, reader);
	}

	public override bool Accepts(ObservationFileReader fileReader, ObservationList records, int recordIndex)
	{
		// When a TerrObservationRecord6 is found, the record accepts. If a later record of this
		// type has the same site id, that TerrObservationRecord6 is deactivated and grouping is
		// turned off.
		previousRecord = (TerrObservationRecord6)records.FindNext(typeof(TerrObservationRecord6), recordIndex);
		if (previousRecord != null)
		{
			TerrObservationRecord9 sameSite = FindNextWithSiteId(SiteId, records, recordIndex);
			if (sameSite != null)
			{
				importAsGroup = false;
				previousRecord.Deactivate();
			}
			return true;
		}
		int nextIndex;
		// Otherwise the observation records between this record and the next record of this type
		// become its children; if there are none, grouping is turned off.
		TerrObservationRecord9 next = (TerrObservationRecord9)records.FindNextIndexed(typeof(TerrObservationRecord9), recordIndex, out nextIndex);
		if (next != null)
		{
			children = records.CollectPreviousMatches(typeof(TerrObservationsRecord), nextIndex, recordIndex, false);
			if (children.Count == 0)
			{
				importAsGroup = false;
			}
			return true;
		}
		int statusIndex;
		// With no following header, a following status record marks where the children end.
		// Without one, grouping is off and children stays empty. Every path returns true.
		RecordBase status = records.FindNextIndexed(typeof(TerrStatusRecord), recordIndex, out statusIndex);
		if (status == null)
		{
			importAsGroup = false;
			return true;
		}
		children = records.CollectPreviousMatches(typeof(TerrObservationsRecord), statusIndex, recordIndex, false);
		return true;
	}

	private TerrObservationRecord9 FindNextWithSiteId(string siteId, ObservationList records, int recordIndex)
	{
		for (int index = recordIndex + 1; index < records.Count; index++)
		{
			// Scans forward from the next index and returns the first record of this type whose
			// site id is equal, or null.
			if (!records.ImplementsTypeAt(index, typeof(TerrObservationRecord9)) && !records.InheritsTypeAt(index, typeof(TerrObservationRecord9)))
			{
				continue;
			}
			TerrObservationRecord9 candidate = records[index] as TerrObservationRecord9;
			if (candidate.SiteId == siteId)
			{
				return candidate;
			}
		}
		return null;
	}

	public void Handle(DcImporter importer, int index)
	{
		if (previousRecord == null && importAsGroup)
		{
			importer.ImportTraverseGroup(this);
		}
	}

	public string SiteId
	{
		get
		{
			return siteIdField.AsString;
		}
	}

	public string Operator
	{
		get
		{
			return operatorField.AsString;
		}
	}

	public string Instrument
	{
		get
		{
			return instrumentField.AsString;
		}
	}

	public double Temperature
	{
		get
		{
			return temperatureField.AsDouble;
		}
	}

	public string Project
	{
		get
		{
			return projectField.AsString;
		}
	}

	public string Surveyor
	{
		get
		{
			return surveyorField.AsString;
		}
	}

	public double Pressure
	{
		get
		{
			return pressureField.AsDouble;
		}
	}

	public IList Children
	{
		get
		{
			return children;
		}
	}
}
