/*
 * Holds one point as a fixed-column record of ID, two plane ordinates, elevation, feature code and
 * two quality digits, and presents it to the importer as a Cartesian coordinate. Writing fills the
 * fields from a point's grid position or from an explicitly given coordinate. Reading parses the
 * fields from a buffer and records the file's axis convention, which decides which stored ordinate
 * is reported as northing and which as easting. While observations are being accepted, the feature
 * code of a directly following point feature record replaces the record's own, and Handle then
 * passes the record to the importer.
 */
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.DC;

[ImportType(ImportType.Points)]
[SupportedVersion("69", FileVersion.SCVer4)]
internal class PointRecord : AttributeRecordBase, ICurrentRecord, IItemHandler, ICoordinateRecord, IFeatureCodeProviderRecord
{
	public PointRecord(Point point, string code, FileWriter fileWriter) : base(fileWriter, "[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{featureCode.Value = code;
		SetFromPoint(point);
	}

	/// <summary>
	/// Takes the exported ID from the point but the ordinates from the supplied coordinate, not
	/// from the point's own position.
	/// </summary>
	public PointRecord(Point point, ICoordinate coordinate, string code, FileWriter fileWriter) : base(fileWriter, "[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{featureCode.Value = code;
		SetValues(fileWriter.GetExportPointID(point), ToPointData(coordinate));
	}

	public PointRecord(ByteBuffer buffer, FileReader reader) : base("[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{ReadFields(buffer, reader);
		// Only this constructor sets axisKind; records built for writing keep its default value.
		axisKind = reader.FileContainer.AngularDisplay;
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList observations, int index)
	{
		if (!base.Accepts(reader, observations, index))
		{
			return false;
		}
		// The bounds check stops the last observation from looking past the end of the list. In
		// that case the code read from the record is kept.
		if (index < observations.Count - 1 && observations[index + 1] is PointFeatureRecord)
		{
			featureCode.Value = ((PointFeatureRecord)observations[index + 1]).FeatureCode;
		}return true;
	}

	public void Handle(DcImporter importer, int index)
	{
		importer.ImportRecord(this);
	}

	/// <summary>
	/// These explicit members map the interface onto the public properties below. The coordinate
	/// system and component kind they return are constants.
	/// </summary>
	string ICoordinateRecord.CoordName { get { return PointId; } }
	double ICoordinateRecord.Northing5 { get { return Northing3; } }
	double ICoordinateRecord.Easting5 { get { return Easting3; } }
	double ICoordinateRecord.Elevation { get { return Elevation3; } }
	CoordSystem ICoordinateRecord.CoordinateSystem { get { return SystemType; } }
	CoordComponentType ICoordinateRecord.ComponentKind { get { return ComponentType; } }
	string ICoordinateRecord.Description3 { get { return FeatureCode; } }
	FeatureCodeKind ICoordinateRecord.Category { get { return ComponentKind2; } }
	CoordQuality ICoordinateRecord.Quality { get { return Quality2; } }

	public string PointId
	{
		get
		{
			return pointId.AsString;
		}
	}

	public double Easting3
	{
		get
		{
			// With XYAsNorthEast, the second stored ordinate is the easting and the first is the
			// northing. Any other axis kind reverses this, and Northing3 applies the same test.
			if (axisKind == AxisKind.XYAsNorthEast)
			{
				return secondOrdinate.AsDouble;
			}
			return firstOrdinate.AsDouble;
		}
	}

	public double Northing3
	{
		get
		{
			if (axisKind == AxisKind.XYAsNorthEast)
			{
				return firstOrdinate.AsDouble;
			}
			return secondOrdinate.AsDouble;
		}
	}

	public double Elevation3
	{
		get
		{
			return elevation.AsDouble;
		}
	}

	public CoordSystem SystemType
	{
		get
		{
			return CoordSystem.Cartesian;
		}
	}

	public CoordComponentType ComponentType
	{
		get
		{
			return CoordComponentType.Elevation;
		}
	}

	public FeatureCodeKind ComponentKind2
	{
		get
		{
			return (FeatureCodeKind)featureCodeKind.FirstDigit;
		}
	}

	public CoordQuality Quality2
	{
		get
		{
			// Rebuilds the quality from the kind and step digits that SetValues stored through
			// MergeQuality.
			return ObservationBatch.GetQuality(ComponentKind2, (AdjustmentStep)adjustmentStep.FirstDigit);
		}
	}

	public string FeatureCode
	{
		get
		{
			return featureCode.AsString;
		}
		set
		{
			featureCode.Value = value;
		}
	}

	private void SetFromPoint(Point point)
	{
		PointRecord.PointData pointData = GetPointData(point);
		SetValues(writer.GetExportPointID(point), pointData);
	}

	private void SetValues(string exportPointId, PointRecord.PointData pointData)
	{
		FeatureCodeKind kind;
		AdjustmentStep step;
		pointId.Value = exportPointId;
		firstOrdinate.Value = pointData.FirstOrdinate;
		secondOrdinate.Value = pointData.SecondOrdinate;
		elevation.Value = pointData.ThirdOrdinate;
		// Horizontal and vertical qualities are merged into one kind and one step, each stored as
		// a single character.
		ObservationBatch.MergeQuality(pointData.HorizontalQuality, pointData.VerticalQuality, out kind, out step);
		featureCodeKind.Value = kind;
		adjustmentStep.Value = step;
	}

	private PointRecord.PointData GetPointData(Point point)
	{
		// Points are exported from their grid north, east and elevation position.
		ICoordinate position = point.GetPosition(CoordType.GridNEE);
		return ToPointData(position);
	}

	private PointRecord.PointData ToPointData(ICoordinate coordinate)
	{
		// Ordinates start as NaN and qualities as Unknown. A null coordinate or a missing
		// component therefore leaves those slots unset rather than zero.
		PointRecord.PointData result = default(PointRecord.PointData);
		result.FirstOrdinate = double.NaN;
		result.SecondOrdinate = double.NaN;
		result.ThirdOrdinate = double.NaN;
		result.HorizontalQuality = CoordQuality.Unknown;
		result.VerticalQuality = CoordQuality.Unknown;
		if (coordinate != null)
		{
			if (coordinate.HasComponent(CoordComponentType.GridNE))
			{
				Component component = coordinate.GetComponent(CoordComponentType.GridNE);
				// Component index 0 goes to the first ordinate and index 1 to the second.
				result.SecondOrdinate = component[1];
				result.FirstOrdinate = component[0];
				result.HorizontalQuality = component.CoordQuality;
			}
			if (coordinate.HasComponent(CoordComponentType.Elevation))
			{
				Component component = coordinate.GetComponent(CoordComponentType.Elevation);
				result.ThirdOrdinate = component[0];
				result.VerticalQuality = component.CoordQuality;
			}
			return result;
		}
		return result;
	}

	public bool HasAnyCoordinate()
	{
		// Returns false only when all three ordinates read as NaN. ToPointData leaves them that
		// way for a null coordinate or for one with neither component.
		return !double.IsNaN(firstOrdinate.AsDouble) || !double.IsNaN(secondOrdinate.AsDouble) || !double.IsNaN(elevation.AsDouble);
	}

	private readonly AxisKind axisKind;

	/// <summary>
	/// Layout: the 16-character ID, the three ordinates and the code run end to end from offset 4,
	/// followed by the step at 84 and the kind at 85.
	/// </summary>
	private Field pointId = new Field(FieldKind.Text, 4, 16);

	private Field firstOrdinate = new Field(FieldKind.Length, 20, 16);

	private Field secondOrdinate = new Field(FieldKind.Length, 36, 16);

	private Field elevation = new Field(FieldKind.Length, 52, 16);

	private Field featureCode = new Field(FieldKind.Text, 68, 16);

	private Field adjustmentStep = new Field(FieldKind.Character, 84, 1);

	private Field featureCodeKind = new Field(FieldKind.Character, 85, 1);

	/// <summary>
	/// Carries the ordinates and the per-direction qualities from ToPointData to SetValues.
	/// </summary>
	private struct PointData
	{
		public double FirstOrdinate;

		public double SecondOrdinate;

		public double ThirdOrdinate;

		public CoordQuality HorizontalQuality;

		public CoordQuality VerticalQuality;
	}
}
