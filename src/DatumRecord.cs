/*
 * Converts a coordinate system's datum to and from a fixed-column record. Writing fills the fields
 * from the writer's source coordinate system definition. Reading parses the fields from a buffer,
 * and Process later turns them into a datum on the importer. The kind digit selects
 * seven-parameter, Molodensky or WGS84 handling. Seven-parameter values go through a
 * forward-then-reverse converter round trip in both directions, Molodensky translations are
 * negated in both directions, and scale is stored in parts per million. Process needs the entity
 * store and project database already loaded, because it looks up the latest coordinate system
 * record and a neighbouring Molodensky point import.
 */
using Brimeto.Vce.Units;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[SupportedVersion("49", FileVersion.SCVer2)]
[ImportType(ImportType.Points)]
internal class DatumRecord : AttributeRecordBase, IItemProcessor
{
	/// <summary>
	/// Write path: all fields are filled during construction, so the record is complete as soon as
	/// it is built.
	/// </summary>
	public DatumRecord(FileWriter fileWriter) : base(fileWriter, "[BaseFileVersion]", "[ReferenceVersion]", 149, "[InstrumentModelName]")
	{WriteDatum();
	}

	private void WriteDatum()
	{
		CoordinateSystemDefinition.CSDefinition sourceCsd = writer.SourceCSD;
		// These defaults cover any source datum that is none of the three handled types. Such a
		// datum is written as the WGS84 kind with WGS84 ellipsoid constants and every
		// transformation parameter at zero.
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
			double tx;
			double ty;
			double tz;
			double rx;
			double ry;
			double rz;
			double scale;
			datumKind.Value = DatumKind.SevenParameter;
			// The source parameters are loaded forward and read back in reverse form, and the
			// record stores those reverse values. Process repeats the same round trip when
			// reading.
			sevenParameterDirectionConverter.ForwardParameters(sevenParameterDatum.TranslationX, sevenParameterDatum.TranslationY, sevenParameterDatum.TranslationZ, sevenParameterDatum.RotationX, sevenParameterDatum.RotationY, sevenParameterDatum.RotationZ, sevenParameterDatum.ScaleFactor);
			sevenParameterDirectionConverter.ReverseParameters(out tx, out ty, out tz, out rx, out ry, out rz, out scale);
			rotationX.Value = rx;
			rotationY.Value = ry;
			rotationZ.Value = rz;
			translationX.Value = tx;
			translationY.Value = ty;
			translationZ.Value = tz;
			// Scale is stored as parts per million away from one. For example, 1.0000025 becomes
			// (1.0000025 - 1) * 1000000 = 2.5, and Process undoes this as 2.5 / 1000000 + 1.
			scaleFactor.Value = (scale - 1.0) * 1000000.0;
			return;
		}
		if (molodenskyDatum != null)
		{
			datumKind.Value = DatumKind.Molodensky;
			// Translations are stored with their sign flipped, and Process flips them back.
			// Rotations and scale stay at the zero defaults.
			translationX.Value = -molodenskyDatum.TranslationX;
			translationY.Value = -molodenskyDatum.TranslationY;
			translationZ.Value = -molodenskyDatum.TranslationZ;
			return;
		}
		if (wgs84Datum != null)
		{
			// A WGS84 source is written as the Molodensky kind, with the zero translations set
			// above, rather than as the WGS84 kind.
			datumKind.Value = DatumKind.Molodensky;
		}
	}

	/// <summary>
	/// Read path: this only parses the fields. No datum is built until Process runs.
	/// </summary>
	public DatumRecord(ByteBuffer buffer, FileReader reader) : base("[BaseFileVersion]", "[ReferenceVersion]", 149, "[InstrumentModelName]")
	{ReadFields(buffer, reader);
	}

	public void Process(CoordinateSystemImporter importer, int index)
	{
		CoordinateSystemDefinition.Datum datum;
		// Only the first digit of the kind field is used. Unspecified or any other digit returns
		// without touching the importer's datum.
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
		double tx = translationX.AsDouble;
		double ty = translationY.AsDouble;
		double tz = translationZ.AsDouble;
		double rx = rotationX.AsDouble;
		double ry = rotationY.AsDouble;
		double rz = rotationZ.AsDouble;
		double scale = scaleFactor.AsDouble / 1000000.0 + 1.0;
		// Non-WGS84 datums get a default name here, which the coordinate system record looked up
		// below can replace.
		if (!(datum is CoordinateSystemDefinition.WGS84Datum))
		{
			datum.Name = CoordinateSystemDefinition.CSDefinition.DatumFromDataCollector;
		}
		// Searches back from the last entity in the store for the latest coordinate system record.
		// A non-empty datum name there renames the datum whatever its type, WGS84 included.
		CoordinateSystemRecord2 crdSysRecord = importer.Reader.EntityStore.FindPrevious(typeof(CoordinateSystemRecord2), importer.Reader.EntityStore.Count - 1) as CoordinateSystemRecord2;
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
			// This is the same forward-then-reverse round trip used on write, applied to the
			// stored values before they are set on the datum.
			sevenParameterDirectionConverter.ForwardParameters(tx, ty, tz, rx, ry, rz, scale);
			sevenParameterDirectionConverter.ReverseParameters(out tx, out ty, out tz, out rx, out ry, out rz, out scale);
			sevenParameterDatum.RotationX = rx;
			sevenParameterDatum.RotationY = ry;
			sevenParameterDatum.RotationZ = rz;
			sevenParameterDatum.TranslationX = tx;
			sevenParameterDatum.TranslationY = ty;
			sevenParameterDatum.TranslationZ = tz;
			sevenParameterDatum.ScaleFactor = scale;
		}
		else if (datum is CoordinateSystemDefinition.MolodenskyDatum)
		{
			CoordinateSystemDefinition.MolodenskyDatum molodenskyDatum = datum as CoordinateSystemDefinition.MolodenskyDatum;
			molodenskyDatum.TranslationY = -1.0 * ty;
			molodenskyDatum.TranslationZ = -1.0 * tz;
			molodenskyDatum.TranslationX = -1.0 * tx;
			// When the Molodensky result reports itself as WGS84, it is replaced by a new WGS84
			// datum. That drops the name and translations just set and skips the point-import step
			// below.
			if (molodenskyDatum.IsWGS84Datum)
			{
				datum = CoordinateSystemDefinition.CSDefinition.CreateDatum(CoordinateSystemDefinition.DatumMethodID.WGS84);
			}
		}
		if (!(datum is CoordinateSystemDefinition.WGS84Datum))
		{
			// Non-WGS84 datums are resolved through a Molodensky point import, searched for first
			// before index and then after it. Finding neither raises a ReadException.
			MolodenskyPointImport pointImport = importer.ProjectDatabase.FindPrevious(typeof(MolodenskyPointImport), index) as MolodenskyPointImport;
			if (pointImport == null)
			{
				pointImport = (importer.ProjectDatabase.FindNext(typeof(MolodenskyPointImport), index) as MolodenskyPointImport);
				if (pointImport == null)
				{
					throw new ReadException(AssemblyContext.GetResourceText(XorCharTransform.Transform("", 58478)));
				}
			}
			datum = pointImport.ResolveDatum(datum);
		}
		importer.CoordinateDefinition.Datum = datum;
	}

	/// <summary>
	/// Layout: a one-character kind at offset 4, then nine 16-character fields laid end to end at
	/// offsets 5 through 133.
	/// </summary>
	private Field datumKind = new Field(FieldKind.Character, 4, 1);

	private Field ellipsoidSemiMajorAxis = new Field(FieldKind.Length, 5, 16);

	private Field ellipsoidInverseFlattening = new Field(FieldKind.Real, 21, 16);

	private Field rotationX = new Field(FieldKind.Angle, 37, 16);

	private Field rotationY = new Field(FieldKind.Angle, 53, 16);

	private Field rotationZ = new Field(FieldKind.Angle, 69, 16);

	private Field translationX = new Field(FieldKind.Length, 85, 16);

	private Field translationY = new Field(FieldKind.Length, 101, 16);

	private Field translationZ = new Field(FieldKind.Length, 117, 16);

	private Field scaleFactor = new Field(FieldKind.Real, 133, 16);

	/// <summary>
	/// Values match the digit held in the one-character kind field.
	/// </summary>
	private enum DatumKind
	{
		Wgs84 = 1,
		SevenParameter = 2,
		Molodensky = 3,
		Unspecified = 4
	}
}
