/*
 * Defines fixed-layout records for the observation file: each constructor that takes a ByteBuffer
 * fills its Field members through ReadFields, and typed properties decode those fields on every
 * read. The two terrestrial observation records expose their values through IInstrumentSpec, and
 * their Handle sets importer flags. The point attribute record gathers the attribute records that
 * follow it. The projection records turn the source coordinate system's azimuth and axis
 * directions into single digits when writing, and apply them back to the importer's projection in
 * Process; the height variant also sets the site calibration's location height.
 */
using System;
using System.Collections.Generic;

using Brimeto.Geodetic.Optical;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Coordinates;

#pragma warning disable 1591

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("75", FileVersion.SCVer1, FileVersion.SCVer10)]
internal class TerrObservationRecord10 : RecordBase, ICurrentRecord, IItemHandler, IInstrumentSpec
{
	/// <summary>
	/// Field initializers run before this body, so every Field member already exists with its
	/// offset and width when ReadFields runs.
	/// </summary>
	public TerrObservationRecord10(ByteBuffer buffer, FileReader file)
	{
		recordType = 75;
		description = _From;
		ReadFields(buffer, file);
	}

	/// <summary>
	/// The interface members map onto differently named properties: EdmOffsetCorrection comes from
	/// InstrumentHeight, JConstant from TargetHeight, NConstant from ReflectorHeight, and both
	/// collimations from StartHeight/EndHeight, which are NaN in this layout.
	/// </summary>
	string IInstrumentSpec.Name { get { return SerialNumber; } }
	uint IInstrumentSpec.Id { get { return ModelCode; } }
	string IInstrumentSpec.Model { get { return Remarks; } }
	Brimeto.Geodetic.Optical.InstrumentMountType IInstrumentSpec.InstrumentMountType { get { return MountType2; } }
	double IInstrumentSpec.EdmOffsetCorrection { get { return InstrumentHeight; } }
	double IInstrumentSpec.JConstant { get { return TargetHeight; } }
	double IInstrumentSpec.NConstant { get { return ReflectorHeight; } }
	double IInstrumentSpec.HzCollimation { get { return StartHeight; } }
	double IInstrumentSpec.VCollimation { get { return EndHeight; } }

	public string SerialNumber
	{
		get
		{
			return serialField.AsString;
		}
	}

	public uint ModelCode
	{
		get
		{
			// In the default unchecked context a -1 result becomes uint.MaxValue (4294967295)
			// after the cast.
			return (uint)codeField4.AsIntOrMinusOne;
		}
	}

	public string Remarks
	{
		get
		{
			// This layout has no remarks field, so IInstrumentSpec.Model is always empty here.
			return "";
		}
	}

	public Brimeto.Geodetic.Optical.InstrumentMountType MountType2
	{
		get
		{
			// The digit is cast straight to the enum, so it must equal one of the enum's numeric
			// values.
			return (Brimeto.Geodetic.Optical.InstrumentMountType)mountField.FirstDigit;
		}
	}

	public double InstrumentHeight
	{
		get
		{
			return heightOffsetField.AsDouble;
		}
	}

	public double TargetHeight
	{
		get
		{
			return targetHeightField.AsDouble;
		}
	}

	public double ReflectorHeight
	{
		get
		{
			return reflectorHeightField.AsDouble;
		}
	}

	public double StartHeight
	{
		get
		{
			// Both collimation values are NaN for this layout because it has no angle fields.
			return Double.NaN;
		}
	}

	public double EndHeight
	{
		get
		{
			return Double.NaN;
		}
	}

	public void Handle(DcImporter importer, int index)
	{
		// The check is case-sensitive. The flags are OR-ed in, so flags already set on the
		// importer stay set, and index is not used.
		bool isRedirect = this.SerialNumber.StartsWith("r");
		if (isRedirect)
		{
			importer.Flags |= DcImporter.ImportFlags.HasPointId;
			importer.Flags |= DcImporter.ImportFlags.HasInstrument;
			importer.Flags |= DcImporter.ImportFlags.HasAtmosphere;
		}
	}
	/// <summary>
	/// Fields sit back to back: serial 4–19, code 20–25, mount 26, then three 16-character lengths
	/// starting at 27, 43 and 59.
	/// </summary>
	protected Field serialField = new Field(Field.FieldKind.Text, 4, 16);
	protected Field codeField4 = new Field(Field.FieldKind.Integer, 20, 6);
	protected Field mountField = new Field(Field.FieldKind.Character, 26, 1);
	protected Field heightOffsetField = new Field(Field.FieldKind.Length, 27, 16);
	protected Field targetHeightField = new Field(Field.FieldKind.Length, 43, 16);
	protected Field reflectorHeightField = new Field(Field.FieldKind.Length, 59, 16);
}

/// <summary>
/// This layout adds a remarks field and two angle fields, so StartHeight and EndHeight return real
/// values here.
/// </summary>
[SupportedVersion("E4", FileVersion.SCVer1070)]
[ImportType(ImportType.TerrObservations)]
internal class TerrObservationRecord1070 : RecordBase, ICurrentRecord, IItemHandler, IInstrumentSpec
{
    public TerrObservationRecord1070(ByteBuffer buffer, FileReader file)
    {
        recordType = 127;
        description = _From;
        ReadFields(buffer, file);
    }

    string IInstrumentSpec.Name { get { return SerialNumber; } }
    uint IInstrumentSpec.Id { get { return ModelCode; } }
    string IInstrumentSpec.Model { get { return Remarks; } }
    Brimeto.Geodetic.Optical.InstrumentMountType IInstrumentSpec.InstrumentMountType { get { return MountType3; } }
    double IInstrumentSpec.EdmOffsetCorrection { get { return InstrumentHeight; } }
    double IInstrumentSpec.JConstant { get { return TargetHeight; } }
    double IInstrumentSpec.NConstant { get { return ReflectorHeight; } }
    double IInstrumentSpec.HzCollimation { get { return StartHeight; } }
    double IInstrumentSpec.VCollimation { get { return EndHeight; } }

    public string SerialNumber
    {
        get
        {
            return serialField.AsString;
        }
    }

    public uint ModelCode
    {
        get
        {
            return (uint)codeField5.AsIntOrMinusOne;
        }
    }

    public string Remarks
    {
        get
        {
            return remarksField.AsString;
        }
    }

    public Brimeto.Geodetic.Optical.InstrumentMountType MountType3
    {
        get
        {
            return (Brimeto.Geodetic.Optical.InstrumentMountType)mountField.FirstDigit;
        }
    }

    public double InstrumentHeight
    {
        get
        {
            return instrumentHeightField.AsDouble;
        }
    }

    public double TargetHeight
    {
        get
        {
            return targetHeightField.AsDouble;
        }
    }

    public double ReflectorHeight
    {
        get
        {
            return reflectorHeightField.AsDouble;
        }
    }

    public double StartHeight
    {
        get
        {
            return startHeightField.AsDouble;
        }
    }

    public double EndHeight
    {
        get
        {
            return endHeightField.AsDouble;
        }
    }

    public void Handle(DcImporter importer, int index)
    {
        bool isRedirect = this.SerialNumber.StartsWith("r");
        if (isRedirect)
        {
            importer.Flags |= DcImporter.ImportFlags.HasPointId;
            importer.Flags |= DcImporter.ImportFlags.HasInstrument;
            importer.Flags |= DcImporter.ImportFlags.HasAtmosphere;
        }
    }
    /// <summary>
    /// Offsets: serial 4–19, code 20–29, remarks 30–45, mount 46, lengths at 47, 63 and 79, and
    /// angles at 95 and 111, so the last field ends at 126.
    /// </summary>
    protected Field serialField = new Field(Field.FieldKind.Text, 4, 16);
    protected Field codeField5 = new Field(Field.FieldKind.Text, 20, 10);
    protected Field remarksField = new Field(Field.FieldKind.Text, 30, 16);
    protected Field mountField = new Field(Field.FieldKind.Character, 46, 1);
    protected Field instrumentHeightField = new Field(Field.FieldKind.Length, 47, 16);
    protected Field targetHeightField = new Field(Field.FieldKind.Length, 63, 16);
    protected Field reflectorHeightField = new Field(Field.FieldKind.Length, 79, 16);
    /// <summary>
    /// Despite the property names StartHeight/EndHeight, these are Angle fields, and they feed
    /// HzCollimation and VCollimation.
    /// </summary>
    protected Field startHeightField = new Field(Field.FieldKind.Angle, 95, 16);
    protected Field endHeightField = new Field(Field.FieldKind.Angle, 111, 16);
}

[SupportedVersion("87", FileVersion.SCVer7)]
[ImportType(ImportType.Points)]
internal class PointAttributesRecord : AttributeRecordBase
{
	/// <summary>
	/// The writing constructor needs only the point name; the record length of 24 goes to the base.
	/// </summary>
	public PointAttributesRecord(FileWriter writer, string Name) : base(writer, _RecordName, HCTerry_20, 24, "")
	{
		m_PointID.Value = Name;
	}

	public PointAttributesRecord(ByteBuffer buffer, FileReader file)
	{
		recordType = 24;
		description = "";
		ReadFields(buffer, file);
	}

	/// <summary>
	/// Collects the run of IDCAttribute entries that directly follow index and stops at the first
	/// entry that is not one. For example, with [P, A, A, X, A] and index 0 it adds two. It always
	/// returns true, and because the list is never cleared, a second call appends the same entries
	/// again.
	/// </summary>
	public override bool Accepts(ObservationFileReader reader, ObservationList observations, int index)
	{
		for (int i = index + 1; i < observations.Count; i++)
		{
			IDCAttribute rec = observations[i] as IDCAttribute;
			if (rec == null)
				break;
			attributes.Add(rec);
		}
		return true;
	}

	public string Description6 { get { return m_PointID.AsString; } }

	public IDCAttribute[] Attributes
	{
		get
		{
			// Returns a new array on each call, so callers cannot change the internal list through
			// it.
			return attributes.ToArray();
		}
	}
	private Field m_PointID = new Field(Field.FieldKind.Text, 4, 20);
	private List<IDCAttribute> attributes = new List<IDCAttribute>();
}

[ImportType(ImportType.Points)]
[SupportedVersion("78", FileVersion.SCVer7, FileVersion.SCVer7)]
internal class ProjectionSettingsRecord : AttributeRecordBase, IItemProcessor
{
	protected ProjectionSettingsRecord()
	{
	}

	public ProjectionSettingsRecord(FileWriter writer) : base(writer, _RecordName, HCTerry_20, 6, "")
	{
		LoadSourceProjection();
	}

	protected ProjectionSettingsRecord(FileWriter writer, string recordName, string headerChar, int recordlength, string text)
		: base(writer, recordName, headerChar, recordlength, text)
	{
		LoadSourceProjection();
	}

    protected void LoadSourceProjection()
    {
        // Encoding: south azimuth is 2, otherwise 1. Increase direction is 1 for north and east, 3
        // for north only, 4 for east only, and 2 for neither. NorthIncreases and EastIncreases
        // decode the same digits.
        CoordinateSystemDefinition.CSDefinition def = writer.SourceCSD;
        if (def.Projection.SouthAzimuthSystem)
        {
            southAzimuthField.Value = 2;
        }
        else
        {
            southAzimuthField.Value = 1;
        }

        if (def.Projection.IncreaseNorth)
        {
            if (def.Projection.IncreaseEast)
            {
                increaseDirectionField.Value = 1;
                return;
            }
            increaseDirectionField.Value = 3;
            return;
        }
        if (def.Projection.IncreaseEast)
        {
            increaseDirectionField.Value = 4;
            return;
        }
        increaseDirectionField.Value = 2;
    }

	/// <summary>
	/// Reading goes through the base constructor with record length 6, the same length the writer
	/// uses.
	/// </summary>
	public ProjectionSettingsRecord(ByteBuffer buffer, FileReader file)
        : base(_RecordName, HCTerry_20, 6, "")
	{
		ReadFields(buffer, file);
	}

    public virtual void Process(CoordinateSystemImporter importer, int index)
    {
        // If the importer has no projection, this record changes nothing.
        if (importer.CoordinateDefinition.Projection != null)
        {
            importer.CoordinateDefinition.Projection.SouthAzimuthSystem = this.UsesSouthAzimuth;
            importer.CoordinateDefinition.Projection.IncreaseNorth = this.NorthIncreases;
            importer.CoordinateDefinition.Projection.IncreaseEast = this.EastIncreases;
        }
    }

	public bool UsesSouthAzimuth
	{
		get
		{
			return southAzimuthField.FirstDigit == 2;
		}
	}
	public bool EastIncreases
	{
		get
		{
            // Digits 1 and 4 are the codes that include east; for example, 3 gives false here but
            // true for NorthIncreases.
            return increaseDirectionField.FirstDigit == 1 || increaseDirectionField.FirstDigit == 4;
		}
	}
	public bool NorthIncreases
	{
		get
		{
            return increaseDirectionField.FirstDigit == 1 || increaseDirectionField.FirstDigit == 3;
		}
	}
	/// <summary>
	/// Both settings are single characters at offsets 4 and 5, read back through FirstDigit.
	/// </summary>
	protected Field southAzimuthField = new Field(Field.FieldKind.Character, 4, 1);
	protected Field increaseDirectionField = new Field(Field.FieldKind.Character, 5, 1);
}

[SupportedVersion("D4", FileVersion.SCVer750, FileVersion.SCVer770)]
[ImportType(ImportType.Points)]
internal class ProjectionHeightRecord : ProjectionSettingsRecord, IItemProcessor
{
    /// <summary>
    /// The base constructor calls LoadSourceProjection, so the azimuth and direction fields are
    /// filled before the height field.
    /// </summary>
    public ProjectionHeightRecord(FileWriter writer)
        : base(writer, _RecordName, HCTerry_20, 22, "")
    {
        InitializeDefaults();
    }

    protected void InitializeDefaults()
    {
    }

	public ProjectionHeightRecord(ByteBuffer buffer, FileReader file)
    {
        recordType = 22;
        description = "";
        ReadFields(buffer, file);
    }

	/// <summary>
	/// Overrides rather than extends the base Process, so the projection assignments are repeated
	/// here before the height is handled.
	/// </summary>
	public override void Process(CoordinateSystemImporter importer, int index)
    {
        CoordinateSystemDefinition.Projection proj = importer.CoordinateDefinition.Projection;
        if (proj != null)
        {
            proj.SouthAzimuthSystem = UsesSouthAzimuth; //they should be the default, but just in case...
            proj.IncreaseNorth = NorthIncreases;           //they should be the default, but just in case...
            proj.IncreaseEast = EastIncreases;             //they should be the default, but just in case...
        }
        // A NaN height leaves the site calibration untouched; otherwise the importer's calibration
        // is created if missing and then given this height.
        if (!Double.IsNaN(this.ProjectionHeight))
        {
            CoordinateSystemDefinition.SiteCalibration sc = importer.SiteCalibrationView;

            if (sc == null)
            {
                sc = importer.BuildSiteCalibration();
            }
            sc.LocationHeight = this.ProjectionHeight;
        }
    }

    public double ProjectionHeight { get { return heightValueField.AsDouble; } }

	/// <summary>
	/// Starts at offset 6, right after the two one-character settings at 4 and 5.
	/// </summary>
	protected Field heightValueField = new Field(Field.FieldKind.Length, 6, 16);
}

/// <summary>
/// Same layout and behavior as the base record under the same "78" code, registered for SCVer10
/// through SCVer11.
/// </summary>
[ImportType(ImportType.Points)]
[SupportedVersion("78", FileVersion.SCVer10, FileVersion.SCVer11)]
internal class ProjectionSettingsLegacyRecord : ProjectionSettingsRecord
{
    public ProjectionSettingsLegacyRecord(ByteBuffer buffer, FileReader file)
        : base(buffer, file)
    {
    }

    public ProjectionSettingsLegacyRecord(FileWriter writer)
        : base(writer)
    {
    }
}

#pragma warning restore 1591
