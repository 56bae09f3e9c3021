using Brimeto.Vce.Units;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[SupportedVersion("49", FileVersion.SCVer2)]
[ImportType(ImportType.Points)]
internal class DatumRecord : AttributeRecordBase, IItemProcessor
{
	public DatumRecord(FileWriter d) : base(d, "[BaseFileVersion]", "[ReferenceVersion]", 149, "[InstrumentModelName]")
	{WriteDatum();
	}

	private void WriteDatum()
	{
		CoordinateSystemDefinition.CSDefinition sourceCsd = writer.SourceCSD;
		datumKind.Value = DatumKind.Wgs84;
		ellipsoidSemiMajorAxis.Value = CoordinateSystemDefinition.CSDefinition.Constants.WGS84SemiMajorAxis;
		ellipsoidInverseFlattening.Value = CoordinateSystemDefinition.CSDefinition.Constants.WGS84InverseFlattenning;
		rotationX.Value = 0.0;
		rotationY.Value = 0.0;
		rotationZ.Value = 0.0;
		translationX.Value = 0.0;
		translationY.Value = 0.0;
		translationZ.Value = 0.0;
		scaleFactor.Value = 0.0;
		CoordinateSystemDefinition.SevenParameterDatum sevenParameterDatum = sourceCsd.Datum as CoordinateSystemDefinition.SevenParameterDatum;
		CoordinateSystemDefinition.MolodenskyDatum molodenskyDatum = sourceCsd.Datum as CoordinateSystemDefinition.MolodenskyDatum;
		CoordinateSystemDefinition.WGS84Datum wgs84Datum = sourceCsd.Datum as CoordinateSystemDefinition.WGS84Datum;
		CoordinateSystemDefinition.SevenParameterDirectionConverter sevenParameterDirectionConverter = new CoordinateSystemDefinition.SevenParameterDirectionConverter();
		if (sevenParameterDatum != null)
		{
			double value;
			double value2;
			double value3;
			double value4;
			double value5;
			double value6;
			double value7;
			datumKind.Value = DatumKind.SevenParameter;
			sevenParameterDirectionConverter.ForwardParameters(sevenParameterDatum.TranslationX, sevenParameterDatum.TranslationY, sevenParameterDatum.TranslationZ, sevenParameterDatum.RotationX, sevenParameterDatum.RotationY, sevenParameterDatum.RotationZ, sevenParameterDatum.ScaleFactor);
			sevenParameterDirectionConverter.ReverseParameters(out value, out value2, out value3, out value4, out value5, out value6, out value7);
			rotationX.Value = value4;
			rotationY.Value = value5;
			rotationZ.Value = value6;
			translationX.Value = value;
			translationY.Value = value2;
			translationZ.Value = value3;
			scaleFactor.Value = (value7 - 1.0) * 1000000.0;
			return;
		}
		if (molodenskyDatum != null)
		{
			datumKind.Value = DatumKind.Molodensky;
			translationX.Value = -molodenskyDatum.TranslationX;
			translationY.Value = -molodenskyDatum.TranslationY;
			translationZ.Value = -molodenskyDatum.TranslationZ;
			return;
		}
		if (wgs84Datum != null)
		{
			datumKind.Value = DatumKind.Molodensky;
		}
	}

	public DatumRecord(ByteBuffer d, FileReader e) : base("[BaseFileVersion]", "[ReferenceVersion]", 149, "[InstrumentModelName]")
	{ReadFields(d, e);
	}

	public void Process(CoordinateSystemImporter d, int e)
	{
		CoordinateSystemDefinition.Datum datum;
		switch ((DatumKind)datumKind.FirstDigit)
		{
		case DatumKind.SevenParameter:
			datum = CoordinateSystemDefinition.CSDefinition.CreateDatum(CoordinateSystemDefinition.DatumMethodID.SevenParameter);
			break;
		case DatumKind.Molodensky:
			datum = CoordinateSystemDefinition.CSDefinition.CreateDatum(CoordinateSystemDefinition.DatumMethodID.Molodensky);
			break;
		case DatumKind.Wgs84:
			datum = CoordinateSystemDefinition.CSDefinition.CreateDatum(CoordinateSystemDefinition.DatumMethodID.WGS84);
			break;
		default:
			return;
		}
		double value = translationX.AsDouble;
		double value2 = translationY.AsDouble;
		double value3 = translationZ.AsDouble;
		double value4 = rotationX.AsDouble;
		double value5 = rotationY.AsDouble;
		double value6 = rotationZ.AsDouble;
		double num = scaleFactor.AsDouble / 1000000.0 + 1.0;
		if (!(datum is CoordinateSystemDefinition.WGS84Datum))
		{
			datum.Name = CoordinateSystemDefinition.CSDefinition.DatumFromDataCollector;
		}
		CoordinateSystemRecord2 crdSysRecord = d.Reader.EntityStore.FindPrevious(typeof(CoordinateSystemRecord2), d.Reader.EntityStore.Count - 1) as CoordinateSystemRecord2;
		if (crdSysRecord != null)
		{
			if (crdSysRecord.DatumName != string.Empty)
			{
				datum.Name = crdSysRecord.DatumName;
			}
		}
		if (datum is CoordinateSystemDefinition.SevenParameterDatum)
		{
			CoordinateSystemDefinition.SevenParameterDatum sevenParameterDatum = datum as CoordinateSystemDefinition.SevenParameterDatum;
			CoordinateSystemDefinition.SevenParameterDirectionConverter sevenParameterDirectionConverter = new CoordinateSystemDefinition.SevenParameterDirectionConverter();
			sevenParameterDirectionConverter.ForwardParameters(value, value2, value3, value4, value5, value6, num);
			sevenParameterDirectionConverter.ReverseParameters(out value, out value2, out value3, out value4, out value5, out value6, out num);
			sevenParameterDatum.RotationX = value4;
			sevenParameterDatum.RotationY = value5;
			sevenParameterDatum.RotationZ = value6;
			sevenParameterDatum.TranslationX = value;
			sevenParameterDatum.TranslationY = value2;
			sevenParameterDatum.TranslationZ = value3;
			sevenParameterDatum.ScaleFactor = num;
		}
		else if (datum is CoordinateSystemDefinition.MolodenskyDatum)
		{
			CoordinateSystemDefinition.MolodenskyDatum molodenskyDatum = datum as CoordinateSystemDefinition.MolodenskyDatum;
			molodenskyDatum.TranslationY = -1.0 * value2;
			molodenskyDatum.TranslationZ = -1.0 * value3;
			molodenskyDatum.TranslationX = -1.0 * value;
			if (molodenskyDatum.IsWGS84Datum)
			{
				datum = CoordinateSystemDefinition.CSDefinition.CreateDatum(CoordinateSystemDefinition.DatumMethodID.WGS84);
			}
		}
		if (!(datum is CoordinateSystemDefinition.WGS84Datum))
		{
			MolodenskyPointImport pointImport = d.ProjectDatabase.FindPrevious(typeof(MolodenskyPointImport), e) as MolodenskyPointImport;
			if (pointImport == null)
			{
				pointImport = (d.ProjectDatabase.FindNext(typeof(MolodenskyPointImport), e) as MolodenskyPointImport);
				if (pointImport == null)
				{
					throw new ReadException(AssemblyContext.GetResourceText(XorCharTransform.Transform("", 58478)));
				}
			}
			datum = pointImport.ResolveDatum(datum);
		}
		d.CoordinateDefinition.Datum = datum;
	}

	private Field datumKind = new Field(FieldKind.Digit, 4, 1);

	private Field ellipsoidSemiMajorAxis = new Field(FieldKind.Distance, 5, 16);

	private Field ellipsoidInverseFlattening = new Field(FieldKind.Scalar, 21, 16);

	private Field rotationX = new Field(FieldKind.Angle, 37, 16);

	private Field rotationY = new Field(FieldKind.Angle, 53, 16);

	private Field rotationZ = new Field(FieldKind.Angle, 69, 16);

	private Field translationX = new Field(FieldKind.Distance, 85, 16);

	private Field translationY = new Field(FieldKind.Distance, 101, 16);

	private Field translationZ = new Field(FieldKind.Distance, 117, 16);

	private Field scaleFactor = new Field(FieldKind.Scalar, 133, 16);

	private enum DatumKind
	{
		Wgs84 = 1,
		SevenParameter = 2,
		Molodensky = 3,
		Unspecified = 4
	}
}
