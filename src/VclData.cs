/*
 * Maps fixed-layout records of an imported data file onto typed properties and the interfaces the
 * importer consumes, and builds point records for export. Each record declares its Field slots at
 * fixed positions, fills them through ReadFields from a buffer when read, and hands itself to the
 * DcImporter in Handle. PointRecord2 also works the other way: its export constructor takes
 * coordinates and quality from a model point and writes them into the same fields.
 * SupportedVersionAttribute tags each record class with a code and the range of file versions it
 * applies to.
 */
using System;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;


#region VclData

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("E0", FileVersion.SCVer1070)]
class TerrObservationsRecord2 : RecordBase, IItemHandler, IInstrumentLocation
{
	private IBounds m_observations;
	private IInstrumentSpec m_header;
	/// <summary>
	/// Each slot starts where the previous one ends: 4 plus 16 is 20, 20 plus 16 is 36, 36 plus 16
	/// is 52, followed by a character one position wide.
	/// </summary>
	private Field m_iCode = new Field(FieldKind.Text, 4, 16);
	private Field m_ldLatitude = new Field(FieldKind.Length, 20, 16);
	private Field m_ldLongitude = new Field(FieldKind.Real, 36, 16);
	private Field m_cbIndicator = new Field(FieldKind.Character, 52, 1);

	#region Constructors

	public TerrObservationsRecord2(ByteBuffer buffer, FileReader fr)
		: base()
	{
		recordType = 53;
		description = XorCharTransform.Transform("", 63131);
		ReadFields(buffer, fr);
	}
	#endregion
	#region IItemHandler

	/// <summary>
	/// Looks up the bounds and instrument spec records through the importer before starting the
	/// station import. The Bounds and Instrument members return these fields, so the order makes
	/// them set when the importer reads this location; before Handle runs they are unset.
	/// </summary>
	public void Handle(DcImporter importer, int index)
	{
		m_observations = (IBounds)importer.FindRecord(typeof(IBounds));
		m_header = (IInstrumentSpec)importer.FindRecord(typeof(IInstrumentSpec));
		importer.BeginStationImport(this);
	}
	#endregion
	string IInstrumentLocation.Name { get { return Code18; } }
	double IInstrumentLocation.Easting { get { return Latitude; } }
	double IInstrumentLocation.Northing { get { return Longitude; } }
	IBounds IInstrumentLocation.Bounds { get { return Observations; } }
	IInstrumentSpec IInstrumentLocation.Instrument { get { return Header; } }
	public string Code18 { get { return m_iCode.AsString; } }
	public double Latitude { get { return m_ldLatitude.AsDouble; } }
	public double Longitude { get { return m_ldLongitude.AsDouble; } }
	public IBounds Observations { get { return m_observations; } }
	public IInstrumentSpec Header { get { return m_header; } }
}
#endregion

#region VclData

[ImportType(ImportType.Points)]
[SupportedVersion("68", FileVersion.SCVer4)]
class PointRecord2 : AttributeRecordBase, ICurrentRecord, IItemHandler, ICoordinateRecord, IFeatureCodeProviderRecord
{
	/// <summary>
	/// Slots run back to back from 4 to 86: five slots 16 wide end at 84, then two characters one
	/// wide sit at 84 and 85, so the end at 86 matches the 86 passed to both base constructors.
	/// </summary>
	private Field m_iPointId = new Field(FieldKind.Text, 4, 16);
	private Field m_ldEasting = new Field(FieldKind.Longitude, 20, 16);
	private Field m_ldNorthing = new Field(FieldKind.Latitude, 36, 16);
	private Field m_ldHeight = new Field(FieldKind.Length, 52, 16);
	private Field m_baFeatureCode = new Field(FieldKind.Text, 68, 16);
	private Field m_cbAdjustmentStep = new Field(FieldKind.Character, 84, 1);
	private Field m_cbSolutionType = new Field(FieldKind.Character, 85, 1);
	
	#region Construction

	/// <summary>
	/// Creates points record for point exported from the model.
	/// </summary>
	/// <param name="p">Point to export.</param>
	/// <param name="featureCode"> Feature code.</param>
	/// <param name="wr">FileWriter.</param>
	public PointRecord2(Point p, string featureCode, FileWriter wr)
		: base(wr, "S", "A", 86, "LA")
	{
		// The feature code is set before the coordinates because ExportPointCoordinates writes
		// only the id, coordinate and quality fields and leaves this one as given.
		m_baFeatureCode.Value = featureCode;
		ExportPointCoordinates(p);
	}

	public PointRecord2(ByteBuffer buffer, FileReader fr)
		: base("S", "A", 86, "LA")
	{
		ReadFields(buffer, fr);
	}

	/// <summary>
	/// A point may be followed by a feature record. When the base accepts and the next record in
	/// the list is a PointFeatureRecord, its feature code replaces the one read into this record;
	/// any other next record leaves the code unchanged.
	/// </summary>
	public override bool Accepts(ObservationFileReader reader, ObservationList records, int i)
	{
		if (base.Accepts(reader, records, i) == false)
			return false;
			
		// Skips the look-ahead on the last record so that records[i + 1] stays within range.
		if ( i < records.Count - 1)
		{
			PointFeatureRecord na = records[i + 1] as PointFeatureRecord;
			if (na != null)
			{
				m_baFeatureCode.Value = na.FeatureCode;
			}
		}
		return true;
	}
	#endregion

	#region IItemHandler
	public void Handle(DcImporter importer, int index)
	{
		importer.ImportRecord(this);
	}	
	#endregion

	#region Properties

	string ICoordinateRecord.CoordName { get { return PointId; } }
	double ICoordinateRecord.Northing5 { get { return Northing; } }
	double ICoordinateRecord.Easting5 { get { return Easting; } }
	double ICoordinateRecord.Elevation { get { return Height; } }
	CoordComponentType ICoordinateRecord.ComponentKind { get { return ComponentType; } }
	string ICoordinateRecord.Description3 { get { return FeatureCode; } }
	FeatureCodeKind ICoordinateRecord.Category { get { return SolutionType; } }
	CoordQuality ICoordinateRecord.Quality { get { return Quality4; } }
	public string PointId { get { return m_iPointId.AsString; } }
	public double Easting { get { return m_ldEasting.AsDouble; } }
	public double Northing { get { return m_ldNorthing.AsDouble; } }
	public double Height { get { return m_ldHeight.AsDouble; } }
	public CoordSystem CoordinateSystem { get { return CoordSystem.Local; } }
	public CoordComponentType ComponentType { get { return CoordComponentType.Elevation; } }
	/// <summary>
	/// The solution type and adjustment step are each stored in one character and read back as its
	/// first digit; Quality4 combines the two through GetQuality.
	/// </summary>
	public FeatureCodeKind SolutionType { get { return (FeatureCodeKind)m_cbSolutionType.FirstDigit; } }
	public CoordQuality Quality4 { get { return ObservationBatch.GetQuality(SolutionType, (AdjustmentStep)m_cbAdjustmentStep.FirstDigit); } }

	public String FeatureCode
	{
		get { return m_baFeatureCode.AsString; }
		set { m_baFeatureCode.Value = value; }
	}

	#endregion
	#region Export

	/// <summary>
	/// Fills the id, coordinate and quality fields from the model point. The record has no single
	/// quality slot, so the horizontal and vertical qualities from GetPointValues are merged into a
	/// solution type and an adjustment step.
	/// </summary>
	private void ExportPointCoordinates(Point p)
	{
		FeatureCodeKind solution;
		AdjustmentStep step;
		PointValues values = GetPointValues(p);
		m_iPointId.Value = writer.GetExportPointID(p);
		m_ldEasting.Value = values.X;
		m_ldNorthing.Value = values.Y;
		m_ldHeight.Value = values.Z;
		ObservationBatch.MergeQuality(values.PointQuality, values.ComponentQuality, out solution, out step);
		m_cbSolutionType.Value = solution;
		m_cbAdjustmentStep.Value = step;
	}

	/// <summary>
	/// Every value starts at NaN or Unknown, so a point with no local LLH position, or one missing
	/// a component, leaves those values as NaN. For example, a point with only an elevation gets
	/// NaN for X and Y and a set Z, which HasAnyCoordinate still reports as true.
	/// </summary>
	private PointValues GetPointValues(Point p)
	{
		PointValues values = new PointValues();
		values.X = double.NaN;
		values.Y = double.NaN;
		values.Z = double.NaN;
		values.PointQuality = CoordQuality.Unknown;
		values.ComponentQuality = CoordQuality.Unknown;
		ICoordinate position = p.GetPosition(CoordType.LLHLocal);
		if (position == null)
			return values;

		if (position.HasComponent(CoordComponentType.LatLong))
		{
			Component horizontal = position.GetComponent(CoordComponentType.LatLong);
			values.X = horizontal[0];
			values.Y = horizontal[1];
			values.PointQuality = horizontal.CoordQuality;
		}
		if (position.HasComponent(CoordComponentType.Elevation))
		{
			Component vertical = position.GetComponent(CoordComponentType.Elevation);
			values.Z = vertical[0];
			values.ComponentQuality = vertical.CoordQuality;
		}
		return values;
	}

	#endregion
	#region Queries

	public bool HasAnyCoordinate()
	{
		// Returns false only when all three coordinates are NaN; one present value is enough for
		// true.
		return ((!double.IsNaN(m_ldNorthing.AsDouble)) || (!double.IsNaN(m_ldEasting.AsDouble)) || (!double.IsNaN(m_ldHeight.AsDouble)));
	}


	#endregion

	private struct PointValues
	{
		public double X;
		public double Y;
		public double Z;
		public CoordQuality PointQuality;
		public CoordQuality ComponentQuality;
	}
}
#endregion

#region Serialization attributes

[AttributeUsage(AttributeTargets.Class)]
class SupportedVersionAttribute : Attribute
{
	readonly string m_id;
	readonly FileVersion m_minVersion;
	readonly FileVersion m_maxVersion;

	/// <summary>
	/// Without a given range the attribute covers SCVer1 through SCVer11; the two-argument form
	/// below sets only the lower bound and keeps SCVer11 as the upper one.
	/// </summary>
	internal SupportedVersionAttribute(string id)
	{
		m_id = id;
		m_minVersion = FileVersion.SCVer1;
		m_maxVersion = FileVersion.SCVer11;
	}

	internal SupportedVersionAttribute(string id, FileVersion min)
	{
		m_id = id;
		m_minVersion = min;
		m_maxVersion = FileVersion.SCVer11;
	}

	internal SupportedVersionAttribute(string id, FileVersion min, FileVersion max)
	{
		m_id = id;
		m_minVersion = min;
		m_maxVersion = max;
	}

	internal string Code
	{
		get { return m_id; }
	}

	internal FileVersion FirstVersion
	{
		get { return m_minVersion; }
	}

	internal FileVersion LastVersion
	{
		get { return m_maxVersion; }
	}

}
#endregion
