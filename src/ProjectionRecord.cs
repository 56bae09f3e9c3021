/*
 * Converts one coordinate-system record, type 217, between a source coordinate system definition
 * and fixed-position fields for the oblique Mercator, Denmark zone, United Kingdom national grid
 * and projection-grid methods. The writing constructor fills the fields from writer.SourceCSD, and
 * it relies on GetProjectionMethodKind to set the azimuth source and variant flags. The reading
 * constructor parses the same fields from a buffer. On import, Process rebuilds a Projection
 * through BuildProjection, and ProjectionId turns the azimuth source and variant flags back into
 * the matching ProjectionID, so all four oblique Mercator IDs survive a write followed by a read.
 */
using System;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.RawData;
using AzimuthType = Brimeto.Vce.Data.RawData.AzimuthType;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;

[ ImportType(ImportType.Points)]
[SupportedVersion("D0", FileVersion.SCVer750, FileVersion.SCVer11)]
internal class ProjectionRecord : CoordinateSystemRecord
{
	/// <summary>
	/// The single-character and numeric fields sit at offsets 149 to 152, and the two 32-character
	/// grid file descriptions follow at 153 and 185.
	/// </summary>
	private Field originField = new Field(Field.FieldKind.Character, 149, 1);
	private Field azimuthSourceField = new Field(Field.FieldKind.Character, 150, 1);
	/// <summary>
	/// Holds 1 or 2; a value of 2 marks the Hotine and rectified skewed orthomorphic forms, as read
	/// by HasVariant.
	/// </summary>
	private Field variantField = new Field(Field.FieldKind.Unsigned, 151, 1);
	private Field denmarkZoneField = new Field(Field.FieldKind.Character, 152, 1);
	private Field northGridFileField = new Field(Field.FieldKind.Text, 153, 32);
	private Field eastGridFileField = new Field(Field.FieldKind.Text, 185, 32);

	private enum AzimuthSource
	{
		Standard = 1,
		Alternate = 2
	}

	private enum DenmarkZoneKind
	{
		Unset = 1,
		FirstSystem = 2,
		SecondSystem = 3,
		ThirdSystem = 4
	}

	private enum OriginKind
	{
		AtEquator = 1,
		OffEquator = 2
	}

	public ProjectionRecord(FileWriter fileWriter)
		: base(fileWriter, "EasySurveyProjection", "GridFileDescription", 217, "CoordinateSystemDefinition")
	{
		InitializeFields();
	}

	/// <summary>
	/// Defaults are written first so that GetProjectionMethodKind, called afterwards, can overwrite
	/// the azimuth source and variant for the oblique Mercator IDs, while other methods keep these
	/// defaults.
	/// </summary>
	private void InitializeFields()
	{
		if (variantField.AsIntOrMinusOne == -1)
		{
			variantField.Value = 1;
		}
		denmarkZoneField.Value = DenmarkZoneKind.Unset;
		azimuthSourceField.Value = AzimuthSource.Standard;
		originField.Value = OriginKind.OffEquator;
		ProjectionMethodKind method = GetProjectionMethodKind(writer.SourceCSD.Projection.ProjectionMethod);
		switch (method)
		{
		case ProjectionMethodKind.ObliqueMercator:
		{
			PrjObliqueMercator projection = writer.SourceCSD.Projection as PrjObliqueMercator;
			// AzimuthType reads the azimuth source that GetProjectionMethodKind has just set. For
			// example, RectifiedSkewedOrthomorphic sets Alternate (2), which reads as grid north,
			// so the convergence is stored instead of the azimuth.
			if (AzimuthType == AzimuthType.GridNorthAzimuth)
			{
				RotationAboutOriginParameter.Value = projection.Convergence;
			}
			else
			{
				RotationAboutOriginParameter.Value = projection.Azimuth;
			}
			if (projection.OriginAtEquator)
			{
				// The raw values 1 and 2 match OriginKind.AtEquator and OffEquator, which
				// OriginAtEquator reads back through the first digit.
				originField.Value = 1;
			}
			else
			{
				originField.Value = 2;
			}
			return;
		}
		case ProjectionMethodKind.DenmarkZone:
		{
			PrjDenmarkZone projection = writer.SourceCSD.Projection as PrjDenmarkZone;
			// A Denmark type that is not listed here leaves the field at Unset.
			switch (projection.Type)
			{
			case PrjDenmarkZone.csdDenmarkSystemTypes.Zone1:
				denmarkZoneField.Value = DenmarkZoneKind.FirstSystem;
				break;
			case PrjDenmarkZone.csdDenmarkSystemTypes.AtlanticIsland:
				denmarkZoneField.Value = DenmarkZoneKind.SecondSystem;
				break;
			case PrjDenmarkZone.csdDenmarkSystemTypes.Greenland:
				denmarkZoneField.Value = DenmarkZoneKind.ThirdSystem;
				break;
			}
			return;
		}
		case ProjectionMethodKind.UnitedKingdomNationalGrid:
		{
			PrjUnitedKingdomNationalGridZone projection = writer.SourceCSD.Projection as PrjUnitedKingdomNationalGridZone;
			northGridFileField.Value = projection.NorthGridFileDescription;
			eastGridFileField.Value = projection.EastGridFileDescription;
			return;
		}
		case ProjectionMethodKind.ProjectionGrid:
		{
			PrjProjectionGrid projection = writer.SourceCSD.Projection as PrjProjectionGrid;
			northGridFileField.Value = projection.FileDescription;
			return;
		}
		}
		if (method == ProjectionMethodKind.None)
		{
			throw new CalculationException(AssemblyContext.GetResourceText("UnsupportedNEZ"));
		}
	}

	/// <summary>
	/// The reading constructor sets the record type and description itself instead of passing them
	/// to the base, and then parses the fields from the buffer.
	/// </summary>
	public ProjectionRecord(ByteBuffer buffer, FileReader reader)
	{
		recordType = 217;
		description = "CoordinateSystemDefinition";
		ReadFields(buffer, reader);
	}

	public override void Process(CoordinateSystemImporter importer, int index)
	{
		// A record whose method resolves to None adds no projection.
		if (base.ProjectionMethod == ProjectionMethodKind.None)
		{
			return;
		}
		Projection projection = BuildProjection(importer, importer.Reader.FileContainer.TargetFileVersion);
		// Direction settings come from the nearest ProjectionSettingsRecord before this index. If
		// none exists or no projection was built, the settings are not copied, although the
		// projection is still assigned.
		ProjectionSettingsRecord settings = (ProjectionSettingsRecord)importer.ProjectDatabase.FindPrevious(typeof(ProjectionSettingsRecord), index);
		if (projection != null && settings != null)
		{
			projection.SouthAzimuthSystem = settings.UsesSouthAzimuth;
			projection.IncreaseNorth = settings.NorthIncreases;
			projection.IncreaseEast = settings.EastIncreases;
		}
		importer.CoordinateDefinition.Projection = projection;
	}

	protected override Projection BuildProjection(CoordinateSystemImporter importer, FileVersion version)
	{
		Projection projection = base.BuildProjection(importer, version);
		PrjObliqueMercator obliqueMercator = projection as PrjObliqueMercator;
		if (obliqueMercator != null)
		{
			obliqueMercator.OriginAtEquator = OriginAtEquator;
			return projection;
		}
		PrjDenmarkZone denmarkZone = projection as PrjDenmarkZone;
		if (denmarkZone != null)
		{
			// Only the first digit is used. Unset (1) and any unknown digit fall back to
			// AtlanticIsland, so a written Unset value reads back as AtlanticIsland.
			switch ((DenmarkZoneKind)denmarkZoneField.FirstDigit)
			{
			case DenmarkZoneKind.FirstSystem:
				denmarkZone.Type = PrjDenmarkZone.csdDenmarkSystemTypes.Zone1;
				break;
			case DenmarkZoneKind.ThirdSystem:
				denmarkZone.Type = PrjDenmarkZone.csdDenmarkSystemTypes.Greenland;
				break;
			case DenmarkZoneKind.SecondSystem:
				denmarkZone.Type = PrjDenmarkZone.csdDenmarkSystemTypes.AtlanticIsland;
				break;
			default:
				denmarkZone.Type = PrjDenmarkZone.csdDenmarkSystemTypes.AtlanticIsland;
				break;
			}
			return projection;
		}
		PrjUnitedKingdomNationalGridZone nationalGrid = projection as PrjUnitedKingdomNationalGridZone;
		if (nationalGrid != null)
		{
			// The north description is passed with true and the east description with false.
			nationalGrid.GridFileName(true, northGridFileField.AsString);
			nationalGrid.GridFileName(false, eastGridFileField.AsString);
			return projection;
		}
		PrjProjectionGrid projectionGrid = projection as PrjProjectionGrid;
		if (projectionGrid != null)
		{
			// A projection grid uses only the north field, and the east field is ignored.
			projectionGrid.GridFileName(northGridFileField.AsString);
		}
		return projection;
	}

	private bool HasVariant => variantField.AsIntOrMinusOne == 2;

	private bool OriginAtEquator => originField.FirstDigit == 1;

	protected override AzimuthType AzimuthType
	{
		get
		{
			// Digit 1 (Standard) maps to the azimuth at the central point and digit 2 (Alternate)
			// maps to grid north azimuth; any other digit throws.
			switch (azimuthSourceField.FirstDigit)
			{
			case 1:
				return AzimuthType.AzimuthAtCentralPoint;
			case 2:
				return AzimuthType.GridNorthAzimuth;
			default:
				throw new ApplicationException(XorCharTransform.Transform("", 61461));
			}
		}
	}

	protected override ProjectionID ProjectionId
	{
		get
		{
			// This is the inverse of the mapping in GetProjectionMethodKind. For example,
			// HotineObliqueMercator writes source 1 and variant 2, which reads back as a
			// central-point azimuth with the variant, giving HotineObliqueMercator again. Methods
			// that are not listed defer to the base.
			switch (base.ProjectionMethod)
			{
			case ProjectionMethodKind.ObliqueMercator:
				if (HasVariant)
				{
					if (AzimuthType == AzimuthType.AzimuthAtCentralPoint)
					{
						return ProjectionID.HotineObliqueMercator;
					}
					return ProjectionID.RectifiedSkewedOrthomorphic;
				}
				if (AzimuthType == AzimuthType.AzimuthAtCentralPoint)
				{
					return ProjectionID.NEAzimuthObliqueMercator;
				}
				return ProjectionID.NEConvergenceObliqueMercator;
			case ProjectionMethodKind.UnitedKingdomNationalGrid:
				return ProjectionID.UnitedKingdomNationalGrid;
			case ProjectionMethodKind.DenmarkZone:
				return ProjectionID.DenmarkZone;
			case ProjectionMethodKind.ProjectionGrid:
				return ProjectionID.ProjectionGrid;
			}
			return base.ProjectionId;
		}
	}

	protected override ProjectionMethodKind GetProjectionMethodKind(ProjectionID projectionId)
	{
		string message = "";
		// IDs the base class already resolves take precedence. Only the four oblique Mercator IDs
		// are handled here, and as a side effect they set the azimuth source and variant fields,
		// so this call must run before those fields are read; any other ID throws.
		ProjectionMethodKind method = base.GetProjectionMethodKind(projectionId);
		if (method != ProjectionMethodKind.None)
		{
			return method;
		}
		switch (projectionId)
		{
		case ProjectionID.HotineObliqueMercator:
			azimuthSourceField.Value = AzimuthSource.Standard;
			variantField.Value = 2;
			return ProjectionMethodKind.ObliqueMercator;
		case ProjectionID.RectifiedSkewedOrthomorphic:
			azimuthSourceField.Value = AzimuthSource.Alternate;
			variantField.Value = 2;
			return ProjectionMethodKind.ObliqueMercator;
		case ProjectionID.NEConvergenceObliqueMercator:
			azimuthSourceField.Value = AzimuthSource.Alternate;
			variantField.Value = 1;
			return ProjectionMethodKind.ObliqueMercator;
		case ProjectionID.NEAzimuthObliqueMercator:
			azimuthSourceField.Value = AzimuthSource.Standard;
			variantField.Value = 1;
			return ProjectionMethodKind.ObliqueMercator;
		default:
			throw new CalculationException(message);
		}
	}
}
