/*
 * Holds a fixed-width coordinate-system record made of a one-character mode code and three
 * 32-character text fields. The writer constructor fills the fields from the writer's source
 * coordinate definition, and the reader constructor fills them from a byte buffer through
 * ReadFields. Process then applies the mode and names it read to the importer's coordinate
 * definition. DatumName gives callers the third text field.
 */
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;

[SupportedVersion("C8", FileVersion.SCVer750)]
[ImportType(ImportType.Points)]
internal class CoordinateSystemRecord2 : AttributeRecordBase, IItemProcessor
{
    internal const string DefaultCountry = "United Kingdom";
    internal const string DefaultGridName = "Snake Grid";

    /// <summary>
    /// The fields tile the record from offset 4 with no gaps: 4+1=5, 5+32=37, 37+32=69 and
    /// 69+32=101, which matches the 101 passed to both base constructors.
    /// </summary>
    private Field m_pQ = new
        Field(Field.FieldKind.Character,
                                    4,
                                    1);
    private Field m_pV = new
        Field(Field.FieldKind.Text,
                                    5,
                                    32);
    private Field m_pW = new
        Field(Field.FieldKind.Text,
                                    37,
                                    32);
    private Field m_pX = new
        Field(Field.FieldKind.Text,
                                    69,
                                    32);

    public CoordinateSystemRecord2(FileWriter pFileWriter)
        : base(pFileWriter, XorCharTransform.Transform("", 59547),
                                     XorCharTransform.Transform("", 63027),
                                     101,
                                     XorCharTransform.Transform("", 58142))
    {
        AddFields();
    }

    private void AddFields()
    {
        // Populate with our values
        CoordinateSystemDefinition.CSDefinition pCSD = writer.SourceCSD;

        // The writer always stores Unspecified, so when the record is read back, Process keeps the
        // written system and zone only when both are non-empty.
        m_pQ.Value = CoordinateMode.Unspecified;
        m_pV.Value = pCSD.CoordinateSystem;
        m_pW.Value = pCSD.Zone;
        m_pX.Value = pCSD.Datum.Name;
    }

    public CoordinateSystemRecord2(ByteBuffer buffer, FileReader pFileReader)
        : base(XorCharTransform.Transform("", 59547),
                                     XorCharTransform.Transform("", 63027),
                                     101,
                                     XorCharTransform.Transform("", 58142))
    {
        ReadFields(buffer, pFileReader);
    }

    public void Process(CoordinateSystemImporter importedElements, int element)
    {
        // The mode is the first digit of the character field, cast to CoordinateMode; a digit
        // outside 1 to 4 matches no case and leaves the importer unchanged.
        switch ((CoordinateMode)m_pQ.FirstDigit)
        {
            case CoordinateMode.UseFlag:
            case CoordinateMode.Unspecified:
                // The names are copied only as a pair: if either one is empty, the existing
                // definition is kept, so a record with a system but no zone changes nothing.
                if (m_pV.AsString.Length > 0 && m_pW.AsString.Length > 0)
                {
                    importedElements.CoordinateDefinition.CoordinateSystem = m_pV.AsString;
                    importedElements.CoordinateDefinition.Zone = m_pW.AsString;
                }
                break;
            case CoordinateMode.UseDefault:
                importedElements.CoordinateDefinition.CoordinateSystem =
                    CoordinateSystemDefinition.CSDefinition.DefaultCoordSystemName;
                importedElements.CoordinateDefinition.Zone =
                    CoordinateSystemDefinition.CSDefinition.DefaultCoordZoneName;
                break;
            case CoordinateMode.UseNamed:
                // Unlike the other modes, this one turns import on and always changes the
                // definition: an empty system or zone makes it fall back to both default names.
                importedElements.IsImportEnabled = true;
                if (m_pV.AsString.Length > 0 && m_pW.AsString.Length > 0)
                {
                    importedElements.CoordinateDefinition.CoordinateSystem = m_pV.AsString;
                    importedElements.CoordinateDefinition.Zone = m_pW.AsString;
                }
                else
                {
                    importedElements.CoordinateDefinition.CoordinateSystem =
                        CoordinateSystemDefinition.CSDefinition.DefaultCoordSystemName;
                    importedElements.CoordinateDefinition.Zone =
                        CoordinateSystemDefinition.CSDefinition.DefaultCoordZoneName;
                }
                break;
        }
    }

    public string DatumName
    {
        get
        {
            return m_pX.AsString;
        }
    }

    private enum CoordinateMode : int
    {
        UseDefault = 1,
        UseNamed = 2,
        UseFlag = 3,
        Unspecified = 4,
    }
}
