/*
 * Two terrain observation record types expose their values through IBounds. The base record reads
 * pressure and temperature fields from the buffer, takes refraction from a points record cached in
 * Accepts, and reports ppm as NaN. The extended record reads two more fields and overrides
 * refraction and ppm with them.
 */
using System;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

[SupportedVersion("05", Brimeto.Vce.Data.DC.FileVersion.SCVer1, Brimeto.Vce.Data.DC.FileVersion.SCVer7)]
[Brimeto.Vce.Data.DC.ImportType(Brimeto.Vce.Data.DC.ImportType.TerrObservations)]
internal class TerrObservationRecord3 : RecordBase, ICurrentRecord, IBounds
{
	private PointsRecord2 pointsRecord;

	protected Field PrimaryField = new Field(Field.FieldKind.Pressure, 4, 16);

	protected Field SecondaryField = new Field(Field.FieldKind.Temperature, 20, 16);

	protected TerrObservationRecord3()
	{
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList observations, int offset)
	{
		// Caches the points record that BlockValue reads later, so Accepts must run before
		// BlockValue is used; it returns true in every case.
		this.pointsRecord = (PointsRecord2)reader.GetRecord(typeof(PointsRecord2));
		return true;
	}

	public TerrObservationRecord3(ByteBuffer buffer, FileReader fileReader)
	{
		this.recordType = 36;
		this.description = XorCharTransform.Transform("", 63274);
		// Field initializers run before this body, so the Field objects already exist when
		// ReadFields fills them.
		this.ReadFields(buffer, fileReader);
	}

	public double PrimaryValue
	{
		get
		{
			return this.PrimaryField.AsDouble;
		}
	}

	public double SecondaryValue
	{
		get
		{
			return this.SecondaryField.AsDouble;
		}
	}

	double IBounds.Pressure { get { return PrimaryValue; } }
	double IBounds.Temperature { get { return SecondaryValue; } }
	/// <summary>
	/// Ppm maps to MissingValue, which is NaN here unless a subclass overrides it.
	/// </summary>
	double IBounds.Ppm { get { return MissingValue; } }
	double IBounds.Refraction { get { return BlockValue; } }

	public virtual double BlockValue
	{
		get
		{
			return this.pointsRecord.CorrectionFactor;
		}
	}

	public virtual double MissingValue
	{
		get
		{
			return Double.NaN;
		}
	}
}

[Brimeto.Vce.Data.DC.ImportType(Brimeto.Vce.Data.DC.ImportType.TerrObservations)]
[SupportedVersion("D2", Brimeto.Vce.Data.DC.FileVersion.SCVer750)]
internal class ExtendedTerrObservationRecord : TerrObservationRecord3
{
	protected Field ExtendedFirstField = new Field(Field.FieldKind.Real, 36, 16);
	protected Field ExtendedSecondField = new Field(Field.FieldKind.Real, 52, 16);

	public ExtendedTerrObservationRecord(ByteBuffer buffer, FileReader fileReader)
	{
		this.recordType = 68;
		this.description = XorCharTransform.Transform("", 63274);
		this.ReadFields(buffer, fileReader);
	}

	/// <summary>
	/// Takes refraction from this record's own field instead of the cached points record.
	/// </summary>
	public override double BlockValue
	{
		get
		{
			return this.ExtendedFirstField.AsDouble;
		}
	}

	public override double MissingValue
	{
		get
		{
			return this.ExtendedSecondField.AsDouble;
		}
	}
}
