/*
 * Fixed-position records of a DC data file, with one constructor that fills fields from a byte
 * buffer and another that fills them for writing through a FileWriter. Each record lists Field
 * objects giving a kind, a start column and a width; the starts follow on from the previous start
 * plus width (for example 4+60=64, 64+1=65, 65+5=70). Reading constructors set the record type and
 * description before calling ReadFields, and the writing ones pass both through the base
 * constructor. A point record names a related coordinate file for the importer to load. The
 * attribute records expose a name, a boxed value and an AttributeTypes tag through IDCAttribute.
 */
using System;
using System.IO;

using static Brimeto.SCS900.Resources.Strings;
using Brimeto.SCS900.Data.VclData.Imports.SCLib;

using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.FeatureDefinitions;

using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Interfaces.FeatureDefinitions;

#region PointImportRecord

[SupportedVersion("95", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class PointImportRecord : RecordBase, IItemHandler, ILabeled
{		
	/// <summary>
	/// Joins the directory of the file being read with the trimmed file name text, so a name
	/// "pts.crd" read from "jobs/a.dc" gives "jobs/pts.crd". The path is stored before the
	/// emptiness check. An empty name stores just the directory plus a separator, and the importer
	/// is asked for the related file only when the name is not empty.
	/// </summary>
	public void Handle(DcImporter importer, int pointSerialNumber)
	{
		System.IO.FileInfo fileInfo = new System.IO.FileInfo(importer.Reader.FileName);
		string crdFile = fileInfo.Directory.FullName + System.IO.Path.DirectorySeparatorChar + this.SourceText;
		this.outputPath = crdFile;
		
		if(this.SourceText != string.Empty){
			importer.ImportRelatedFile(this);
		}
	}
	
	/// <summary>
	/// Related file name: 60 text characters starting at column 4.
	/// </summary>
	private Field crdFileRdFld = new Field(Field.FieldKind.Text, 4, 60);

	private Field validRecordFld = new Field(Field.FieldKind.Unsigned, 64, 1);

	private Field ptIdFld = new Field(Field.FieldKind.Unsigned, 65, 5);

	private Field supplementalInfoRdFld = new Field(Field.FieldKind.Text, 70, 20);

	private string outputPath = string.Empty;
	
	public PointImportRecord(ByteBuffer buffer, FileReader fr)
	{	
		recordType = 90;
		this.description = ConstantData.Strings.getString(DCImportStrings.crd_point_line);
		this.ReadFields(buffer, fr);
	}
	
	public string SourceText
	{
		get{
			return crdFileRdFld.AsString.Trim();
		}
	}
	
	/// <summary>
	/// Maps a field value of 1 to false and 2 to true. Any other value, including an unreadable
	/// field, throws WriteException from a getter, so callers reading this property must expect the
	/// exception.
	/// </summary>
	public bool HasValidMode
	{
		get{
			switch(validRecordFld.AsIntOrMinusOne){
				case 1:
					return false;
				case 2:
					return true;
				default:
					throw new WriteException("Unable to determine the type of valid field.");
			}
		}
	}

	public int Precision
	{
		get{
			return ptIdFld.AsIntOrMinusOne;
		}
	}

	public string Remarks
	{
		get{
			return supplementalInfoRdFld.AsString;
		}
	}

	/// <summary>
	/// Label is the resolved path, which stays empty until Handle has run.
	/// </summary>
	string ILabeled.Label { get { return OutputPath; } }

	public string OutputPath
	{
		get{
			return outputPath.Trim();
		}
	}
}
#endregion PointImportRecord

#region AttributeRecordBase

internal abstract class AttributeRecordBase : RecordBase
{
	/// <summary>
	/// Set only by the writing constructor; records built from a buffer leave it null.
	/// </summary>
	protected FileWriter writer;

	protected const string RMKHeader = "Description attribute";
	protected const string NumericHeader = "Scale attribute";
	protected const string ExtendedHeader = "Title attribute";

	/// <summary>
	/// Chains to the four-argument constructor first, so type, code, record type and description
	/// are set before the writer is stored.
	/// </summary>
	protected AttributeRecordBase(FileWriter fw, string type, string code, int recordType, string header) : this(type, code, recordType, header)
	{
		this.writer = fw;
	}

	protected AttributeRecordBase(string type, string code, int recordType, string header)
	{
		this.typeField.Value = type;
		this.codeField.Value = code;
		this.recordType = recordType;
		this.description = header;
	}

	protected AttributeRecordBase()
	{
	}

	/// <summary>
	/// None of the derived records here override this, so calling ToString on any of them throws.
	/// </summary>
	public override string ToString()
	{
		throw new InvalidOperationException();
	}
}
#endregion AttributeRecordBase

#region NumericAttribute

[SupportedVersion("88", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class NumericAttribute : AttributeRecordBase, IDCAttribute
{
	private AttributeTypes attributeType;
	private Field numericAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );
	private Field numericValueFld = new Field(Field.FieldKind.Real, 24, 16 );

	#region CTOR

	/// <summary>
	/// Writing always tags the value as Numeric, even for a whole number such as 5.0; only reading
	/// can produce the Integer tag.
	/// </summary>
	public NumericAttribute(FileWriter fw, string attName, double attValue) : base(fw, 
		DCHeader.NumericLabel, DCHeader.DescriptionVersion, 40, DCHeader.NumericAttributeHeader)
	{
		this.numericAttNameFld.Value = attName;
		this.numericValueFld.Value = attValue;
		this.attributeType = AttributeTypes.PointAttributeNumeric;
	}

	/// <summary>
	/// Reading starts as Numeric and switches to Integer only when the value text has no decimal
	/// point marker and Convert.ToInt32 accepts it. For example, "125" becomes Integer, "12.5"
	/// stays Numeric, and "99999999999" overflows and stays Numeric. Empty text fails parsing and
	/// also stays Numeric.
	/// </summary>
	public NumericAttribute(ByteBuffer buffer, FileReader fr)
	{
		this.recordType = 40;
		this.description = DCHeader.NumericAttributeHeader;
		this.ReadFields(buffer, fr);
		this.attributeType = AttributeTypes.PointAttributeNumeric;
		if(this.numericValueFld.Text.IndexOf(DCHeader.DecimalPoint, StringComparison.InvariantCulture) == -1){
			try{
				Convert.ToInt32(this.numericValueFld.Text);
				this.attributeType = AttributeTypes.PointAttributeInteger;
			}catch(FormatException){
			}catch(OverflowException){
			}
		}
	}

	#endregion CTOR

	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return numericAttNameFld.AsString;}
	}

	/// <summary>
	/// For Integer the text is parsed again to a boxed int, which the constructor has already shown
	/// succeeds; otherwise the field's double is returned.
	/// </summary>
	public object AttributeValue
	{
		get{
			if(attributeType == AttributeTypes.PointAttributeInteger){
				return Convert.ToInt32(numericValueFld.Text);
			}
			return numericValueFld.AsDouble;
		}
	}

	public AttributeTypes AttributeType
	{
		get{ return attributeType;}
	}

	#endregion IDCAttribute Members
}
#endregion NumericAttribute

#region DescriptionAttribute

[ImportType(ImportType.Points)]
[SupportedVersion("89", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
internal class DescriptionAttribute : AttributeRecordBase, IDCAttribute
{		
	#region CTOR
       		
	/// <summary>
	/// Record type 124, with a 20-character name and a value of up to 100 characters.
	/// </summary>
	public DescriptionAttribute(FileWriter fw, string attName, string attValue) : base(fw, 
		DCHeader.DescriptionLabel, DCHeader.DescriptionVersion, 124, RMKHeader)
	{
		this.rmkAttNameFld.Value = attName;
		this.rmkAttValueFld.Value = attValue;

	}

	public DescriptionAttribute(ByteBuffer buffer, FileReader fr)
	{			
		this.recordType = 124;
		this.description = RMKHeader;
		this.ReadFields(buffer, fr);
	}
	#endregion CTOR
    		
	#region Members
	private Field rmkAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );
	private Field rmkAttValueFld = new Field(Field.FieldKind.Text, 24, 100 );
	#endregion Members
		
	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return rmkAttNameFld.AsString;}
		
	}

	public string TextValue
	{
		get{ return rmkAttValueFld.AsString;}
	}
		
	public object AttributeValue
	{
		get{ return TextValue;}
		
	}
		
	public AttributeTypes AttributeType
	{
		get{ return AttributeTypes.PointAttributeText;}
		
	}
		
	#endregion IDCAttribute Members
}
#endregion DescriptionAttribute

#region CodeAttribute

[SupportedVersion("90", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class CodeAttribute : AttributeRecordBase, IDCAttribute
{
	#region CTOR

	/// <summary>
	/// Record type 34; the code value field is 10 characters wide.
	/// </summary>
	public CodeAttribute(FileWriter fw, string attName, string attValue) : base(fw, 
		DCHeader.CodeLabel, DCHeader.DescriptionVersion, 34, DCHeader.CodeHeader)
	{
		this.codeAttNameFld.Value = attName;
		this.codeValueFld.Value = attValue;
	}

	public CodeAttribute(ByteBuffer buffer, FileReader fr)
	{
		this.recordType = 34;
		this.description = DCHeader.CodeHeader;
		this.ReadFields(buffer, fr);
	}

	#endregion CTOR

	#region Members
	private Field codeAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );
	private Field codeValueFld = new Field(Field.FieldKind.Text, 24, 10 );
	#endregion Members

	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return codeAttNameFld.AsString;}
	}

	public string Code17
	{
		get{ return codeValueFld.AsString;}
	}

	public object AttributeValue
	{
		get{ return Code17;}
	}

	public AttributeTypes AttributeType
	{
		get{ return AttributeTypes.PointAttributeCode;}
	}

	#endregion IDCAttribute Members
}
#endregion CodeAttribute

#region NoteAttribute

[ImportType(ImportType.Points)]
[SupportedVersion("91", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
internal class NoteAttribute : AttributeRecordBase, IDCAttribute
{
	#region CTOR

	/// <summary>
	/// Record type 32; the note value field is only 8 characters wide.
	/// </summary>
	public NoteAttribute(FileWriter fw, string attName, string attValue) : base(fw, 
		DCHeader.NoteLabel, DCHeader.DescriptionVersion, 32, DCHeader.NoteHeader)
	{
		this.noteAttNameFld.Value = attName;
		this.noteValueFld.Value = attValue;
	}

	public NoteAttribute(ByteBuffer buffer, FileReader fr)
	{
		this.recordType = 32;
		this.description = DCHeader.NoteHeader;
		this.ReadFields(buffer, fr);
	}

	#endregion CTOR

	#region Members
	private Field noteAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );
	private Field noteValueFld = new Field(Field.FieldKind.Text, 24, 8 );
	#endregion Members

	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return noteAttNameFld.AsString;}
	}

	public string Note
	{
		get{ return noteValueFld.AsString;}
	}

	public object AttributeValue
	{
		get{ return Note;}
	}

	public AttributeTypes AttributeType
	{
		get{ return AttributeTypes.PointAttributeNote;}
	}

	#endregion IDCAttribute Members
}
#endregion NoteAttribute

#region ScaleAttribute

[SupportedVersion("92", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class ScaleAttribute : AttributeRecordBase, IDCAttribute
{		
	#region CTOR

	/// <summary>
	/// The width is stored only when it is between 0 and 998. For 999 or a negative value, the
	/// constructor returns early and the 3-digit width field keeps its default.
	/// </summary>
	public ScaleAttribute(FileWriter fw, string attName, string displayValue, int displayWidth)
		       : base(fw, 
				DCHeader.ScaleLabel, DCHeader.DescriptionVersion, 47, NumericHeader)
	{
	this.numericAttNameFld.Value = attName;
	this.numericDisplayFld.Value = displayValue;
	if (displayWidth >= 999 ||
		displayWidth < 0)
	{
		return;
	}
	this.numericDisplayWidthFld.Value = displayWidth;

	}

	public ScaleAttribute(ByteBuffer buffer, FileReader fr)
	{			
		this.recordType = 47;
		this.description = NumericHeader;
		this.ReadFields(buffer, fr);
	}
	#endregion CTOR
    		
	#region Members
       private Field numericAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );

	private Field numericDisplayFld = new Field(Field.FieldKind.Text, 24, 20 );

	private Field numericDisplayWidthFld = new Field(Field.FieldKind.Unsigned, 44, 3 );
	#endregion Members
			
	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return numericAttNameFld.AsString;}
		
	}

	public string ScaleText
	{
		get{ return numericDisplayFld.AsString;}
	}
		
	/// <summary>
	/// The display width read from the 3-digit unsigned field at column 44.
	/// </summary>
	public int Digits
	{
		get{ return numericDisplayWidthFld.AsIntOrMinusOne;}
		
	}

	/// <summary>
	/// The display text is returned as the value, not a parsed number.
	/// </summary>
	public object AttributeValue
	{
		get{ return ScaleText;}
		
	}
		
	public AttributeTypes AttributeType
	{
		get{ return AttributeTypes.PointAttributeScale;}
		
	}
		
	#endregion IDCAttribute Members
}
#endregion ScaleAttribute

#region TitleAttribute
[SupportedVersion("96", Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class TitleAttribute : AttributeRecordBase, IDCAttribute
{		
	#region CTOR
       		
	/// <summary>
	/// Uses the same record type (124) and the same field layout as DescriptionAttribute. They
	/// differ only in the header text and the reported attribute type.
	/// </summary>
	public TitleAttribute(FileWriter fw, string attName, string attValue) : base(fw, 
		DCHeader.TitleLabel, DCHeader.DescriptionVersion, 124, ExtendedHeader)
	{
		this.extendedAttNameFld.Value = attName;
		this.extendedDisplayFld.Value = attValue;

	}

	public TitleAttribute(ByteBuffer buffer, FileReader fr)
	{			
		this.recordType = 124;
		this.description = ExtendedHeader;
		this.ReadFields(buffer, fr);
	}
	#endregion CTOR
    		
	#region Members
	private Field extendedAttNameFld = new Field(Field.FieldKind.Text, 4, 20 );

	private Field extendedDisplayFld = new Field(Field.FieldKind.Text, 24, 100 );
	#endregion Members
			
	#region IDCAttribute Members

	public string AttributeName
	{
		get{ return extendedAttNameFld.AsString;}
		
	}

	public string Title
	{
		get{ return extendedDisplayFld.AsString;}
	}
		
	public object AttributeValue
	{
		get{ return Title;}
		
	}
		
	/// <summary>
	/// Always reports Title, whatever the field contents.
	/// </summary>
	public AttributeTypes AttributeType
	{
		get{ return AttributeTypes.PointAttributeTitle;}
		
	}
		
	#endregion IDCAttribute Members
}
#endregion TitleAttribute
