/*
 * Carries a grid datum name between a coordinate system definition and a fixed-width text record.
 * The writer constructor fills the station-name field from the source definition's datum when that
 * datum is a GridDatum. The reader constructor parses the fields from a byte buffer. Process then
 * gives a non-blank name to the importer as its datum grid name.
 */
using System;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.Points;
using Brimeto.Vce.ForeignCad;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Coordinates;

[SupportedVersion("74", FileVersion.SCVer7)]
[ImportTypeAttribute(ImportType.Points)]
internal class GridDatumImport : AttributeRecordBase, IItemProcessor
{
    private Field m_ID_StationName = new Field(Field.FieldKind.Text, 4, 32);
    private Field m_ID_ManufRadio = new Field(Field.FieldKind.Text, 36, 30);

    public GridDatumImport(FileWriter writer) : base(writer, XorCharTransform.Transform("", 62754), XorCharTransform.Transform("", 63027), 66, XorCharTransform.Transform("", 62192))
    {
        ConstructETIdRecord();
    }

    private void ConstructETIdRecord()
    {
        GridDatum d;
        // For any other datum type, both fields keep their initial values.
        if (writer.SourceCSD.Datum is GridDatum)
        {
            d = (GridDatum)writer.SourceCSD.Datum;
            m_ID_StationName.Value = ((Datum)d).Name;
            m_ID_ManufRadio.Value = "";
        }
    }

    public GridDatumImport(ByteBuffer reader, FileReader sReader) : base(XorCharTransform.Transform("", 62754), XorCharTransform.Transform("", 63027), 66, XorCharTransform.Transform("", 62192))
    {
        ReadFields(reader, sReader);
    }

    public void Process(CoordinateSystemImporter importer, int i)
    {
        // A name made only of spaces counts as absent and leaves the importer's grid name
        // unchanged, but a non-blank name is stored untrimmed.
        if (m_ID_StationName.AsString.Trim().Length > 0)
        {
            importer.DatumGridName = m_ID_StationName.AsString;
        }
    }
}
