using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.DC;

[ImportType(ImportType.Points)]
[SupportedVersion("69", FileVersion.SCVer4)]
internal class PointRecord : AttributeRecordBase, ICurrentRecord, IItemHandler, ICoordinateRecord, IFeatureCodeProviderRecord
{
	public PointRecord(Point d, string e, FileWriter t) : base(t, "[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{featureCode.Value = e;
		SetFromPoint(d);
	}

	public PointRecord(Point d, ICoordinate e, string t, FileWriter v) : base(v, "[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{featureCode.Value = t;
		SetValues(v.GetExportPointID(d), ToPointData(e));
	}

	public PointRecord(ByteBuffer d, FileReader e) : base("[BaseFileVersion]", "[ReferenceVersion]", 86, "[InstrumentModelName]")
	{ReadFields(d, e);
		axisKind = e.FileContainer.AngularDisplay;
	}

	public override bool Accepts(ObservationFileReader d, ObservationList e, int t)
	{
		if (!base.Accepts(d, e, t))
		{
			return false;
		}
		if (t < e.Count - 1 && e[t + 1] is PointFeatureRecord)
		{
			featureCode.Value = ((PointFeatureRecord)e[t + 1]).FeatureCode;
		}return true;
	}

	public void Handle(DcImporter d, int e)
	{
		d.ImportRecord(this);
	}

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
			if (axisKind == AxisKind.Reversed)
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
			if (axisKind == AxisKind.Reversed)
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

	private void SetFromPoint(Point d)
	{
		PointRecord.PointData e = GetPointData(d);
		SetValues(writer.GetExportPointID(d), e);
	}

	private void SetValues(string d, PointRecord.PointData e)
	{
		FeatureCodeKind value;
		AdjustmentStep value2;
		pointId.Value = d;
		firstOrdinate.Value = e.FirstOrdinate;
		secondOrdinate.Value = e.SecondOrdinate;
		elevation.Value = e.ThirdOrdinate;
		ObservationBatch.MergeQuality(e.HorizontalQuality, e.VerticalQuality, out value, out value2);
		featureCodeKind.Value = value;
		adjustmentStep.Value = value2;
	}

	private PointRecord.PointData GetPointData(Point d)
	{
		ICoordinate position = d.GetPosition(CoordType.GridNEE);
		return ToPointData(position);
	}

	private PointRecord.PointData ToPointData(ICoordinate d)
	{
		PointRecord.PointData result = default(PointRecord.PointData);
		result.FirstOrdinate = double.NaN;
		result.SecondOrdinate = double.NaN;
		result.ThirdOrdinate = double.NaN;
		result.HorizontalQuality = CoordQuality.Unknown;
		result.VerticalQuality = CoordQuality.Unknown;
		if (d != null)
		{
			if (d.HasComponent(CoordComponentType.GridNE))
			{
				Component component = d.GetComponent(CoordComponentType.GridNE);
				result.SecondOrdinate = component[1];
				result.FirstOrdinate = component[0];
				result.HorizontalQuality = component.CoordQuality;
			}
			if (d.HasComponent(CoordComponentType.Elevation))
			{
				Component component = d.GetComponent(CoordComponentType.Elevation);
				result.ThirdOrdinate = component[0];
				result.VerticalQuality = component.CoordQuality;
			}
			return result;
		}
		return result;
	}

	public bool HasAnyCoordinate()
	{
		return !double.IsNaN(firstOrdinate.AsDouble) || !double.IsNaN(secondOrdinate.AsDouble) || !double.IsNaN(elevation.AsDouble);
	}

	private readonly AxisKind axisKind;

	private Field pointId = new Field(FieldKind.Text, 4, 16);

	private Field firstOrdinate = new Field(FieldKind.Distance, 20, 16);

	private Field secondOrdinate = new Field(FieldKind.Distance, 36, 16);

	private Field elevation = new Field(FieldKind.Distance, 52, 16);

	private Field featureCode = new Field(FieldKind.Text, 68, 16);

	private Field adjustmentStep = new Field(FieldKind.Digit, 84, 1);

	private Field featureCodeKind = new Field(FieldKind.Digit, 85, 1);

	private struct PointData
	{
		public double FirstOrdinate;

		public double SecondOrdinate;

		public double ThirdOrdinate;

		public CoordQuality HorizontalQuality;

		public CoordQuality VerticalQuality;
	}
}
