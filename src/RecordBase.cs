/*
 * Base for fixed-width records. A derived constructor sets recordType and description, then calls
 * ReadFields, which first forces the buffer to exactly recordType characters and then has each
 * Field member parse the buffer. Field members are created by field initializers, which run before
 * any constructor body, so they already exist when ReadFields finds them by reflection.
 */
using System;
using System.Reflection;
using Brimeto.Vce.Data.DC;

internal abstract class RecordBase
{
    public int Flags
    {
        get { return _version; }
        set { _version = value; }
    }

    public virtual bool Accepts(ObservationFileReader reader, ObservationList observations, Int32 nestingCount)
    {
        return true;
    }

    /// <summary>
    /// A buffer shorter than recordType is padded. A longer one may hold only whitespace past
    /// recordType. For recordType 69, a 72-character buffer ending in three spaces is cut to 69
    /// characters, while one ending in "abc" throws WriteException.
    /// </summary>
    protected void ReadFields(ByteBuffer reader, FileReader caller)
    {
        if (reader.Length != recordType)
        {
            if (reader.Length <= recordType)
            {
                reader.PadTo(recordType);
            }
            else
            {
                String tmpstr = reader.SubstringFrom(recordType);
                String str = tmpstr.Trim();
                if (str != String.Empty)
                {
                    throw new WriteException("");
                }

                reader.Truncate(recordType);
            }
        }

        // Reflection on the runtime type finds the derived record's own fields plus the protected
        // typeField and codeField, and every member whose type is Field is parsed.
        MemberInfo[] mis = this.GetType().GetMembers(BindingFlags.Instance |
                                    BindingFlags.Public |
                                    BindingFlags.NonPublic);
        int i = 0;
        while (i < mis.Length)
        {
            FieldInfo fi = mis[i] as FieldInfo;
            if (fi != null)
            {
                Type fieldType = fi.FieldType;
                try
                {
                    if (fieldType == typeof(Field))
                    {
                        Field s = (Field)fi.GetValue(this);
                        s.Parse(reader, caller);
                    }
                }
                catch ( FormatException e )
                {
                    // Format and overflow errors from parsing are rethrown as WriteException. It
                    // carries the buffer text, with the original error kept as the inner
                    // exception.
                    throw new WriteException("Peek first 20 bytes or so: " + reader.ToString(), e);
                }
                catch (OverflowException e)
                {
                    throw new WriteException("Peek first 20 bytes or so: " + reader.ToString(), e);
                }
            }

            i++;
        }
    }

    protected Field typeField = new Field(Field.FieldKind.Text, 0, 2);

    protected Field codeField = new Field(Field.FieldKind.Text, 2, 2);

    protected int recordType;
    protected string description;

    // Placeholder ids and description of the records that do not name their own.
    protected const string _RecordName = "[RecordName]";
    protected const string HCTerry_20 = "[ReferenceVersion]";
    protected const string _From = "[Description]";

    private Int32 _version = 0;

    protected RecordBase()
    {
    }

    public int RecordType
    {
        get { return this.recordType; }
    }

    public string Description
    {
        get { return this.description; }
    }

    public string Code
    {
        get { return codeField.AsString.ToUpper(); }
    }
}
