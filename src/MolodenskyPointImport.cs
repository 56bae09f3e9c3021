/*
 * Moves ellipsoid parameters between a coordinate system definition and a record holding a
 * semi-major axis and a flattening value. The writer constructor takes both from the source
 * datum's ellipsoid, and the reader constructor parses them from a byte buffer. Process then
 * replaces the importer's datum, when one exists, with the datum that ResolveDatum derives from
 * it.
 */
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.Points;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Coordinates;

[ImportTypeAttribute(ImportType.Points)]
[SupportedVersion("65")]
internal class MolodenskyPointImport : AttributeRecordBase, IItemProcessor
{
    private Field m_dblSemiMajorAxis = new Field(Field.FieldKind.Length, 4, 16);
    private Field m_dblFlattening = new Field(Field.FieldKind.Real, 20, 16);
	public MolodenskyPointImport(FileWriter writer) : base(writer, XorCharTransform.Transform("", 61301), XorCharTransform.Transform("", 63027), 36, XorCharTransform.Transform("", 58690))
    {
		ConstructEllipsoidRecord();
	}

	private void ConstructEllipsoidRecord()
	{
        CSDefinition csd = writer.SourceCSD;
        m_dblSemiMajorAxis.Value = csd.Datum.Ellipsoid.SemiMajorAxis;
        // Stores the reciprocal, so a Flattening of 0.0033528 is written as about 298.26.
        m_dblFlattening.Value = 1.0 / csd.Datum.Ellipsoid.Flattening;
	}

	public MolodenskyPointImport(ByteBuffer reader, FileReader sReader) : base(XorCharTransform.Transform("", 61301), XorCharTransform.Transform("", 63027), 36, XorCharTransform.Transform("", 58690))
    {
        ReadFields(reader, sReader);
    }

    public void Process(CoordinateSystemImporter importer, int i)
    {
        Datum newDatum = importer.CoordinateDefinition.Datum;
        if (newDatum != null) importer.CoordinateDefinition.Datum = this.ResolveDatum(newDatum);
    }

    public Datum ResolveDatum(Datum datum)
    {
        // If either field failed to parse as a number, the datum is returned unchanged and no
        // ellipsoid is built.
        if (double.IsNaN(m_dblSemiMajorAxis.AsDouble) || double.IsNaN(m_dblFlattening.AsDouble))
        {
            return datum;
        }

        Ellipsoid ellipsoid = new Ellipsoid(CSDefinition.EllipsoidfromDataCollector, m_dblSemiMajorAxis.AsDouble, m_dblFlattening.AsDouble, EllipsoidParametrisationType.PurelyGeometric);

        //Keep the WGS84 datum if required
        if (datum is WGS84Datum && ellipsoid.IsWGS84Ellipsoid)
        {
            return datum;
        }
        else if (datum is WGS84Datum)
        {
            // A WGS84 datum whose ellipsoid differs from the record's is replaced by a new
            // Molodensky datum. The new datum keeps the old name and has zero translations, so
            // only the ellipsoid changes.
            string name = datum.Name;
            datum = CSDefinition.CreateDatum(DatumMethodID.Molodensky);
            datum.Ellipsoid = ellipsoid;
            datum.Name = name;
            MolodenskyDatum molodenskyDatum = (MolodenskyDatum)datum;
            molodenskyDatum.TranslationX = molodenskyDatum.TranslationY = molodenskyDatum.TranslationZ = 0.0;
            return datum;
        }
        else
        {
            // Any other datum is changed in place, so the caller's object changes too. A
            // Molodensky datum that then reports itself as WGS84 is swapped for a fresh geocentric
            // datum.
            datum.Ellipsoid = ellipsoid;
            if (datum is MolodenskyDatum)
            {
                MolodenskyDatum mDatum = (MolodenskyDatum)datum;
                if (mDatum.IsWGS84Datum)
                {
                    return CSDefinition.CreateDatum(DatumMethodID.Geocentric);
                }
            }
        }

        return datum;
    }
}
