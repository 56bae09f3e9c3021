/*
 * Extends the base observation record with three more fields read from the same record, used for
 * the three standard-deviation kinds when the base cannot supply them. Every query goes first to
 * the base implementation, and only kinds it reports disabled fall through to the fields here.
 */
using System;
using Brimeto.Vce.Data.DC;

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("D9", FileVersion.SCVer1070)]
internal class ExtendedTerrObservationRecord2 : TerrObservationRecord4
{
	/// <summary>
	/// These continue the base record's layout: their second numbers 101, 117 and 133 step by 16,
	/// after the base's one-character field at 100.
	/// </summary>
	protected Field horizontalMeasure = new Field(FieldKind.Length, 101, 16);

	protected Field verticalMeasure = new Field(FieldKind.Angle, 117, 16);

	protected Field slopeMeasure = new Field(FieldKind.Angle, 133, 16);

	public ExtendedTerrObservationRecord2(ByteBuffer record, FileReader reader)
	{
		recordType = 149;
		description = XorCharTransform.Transform("", 59573);
		ReadFields(record, reader);
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList recordContents, int ix)
	{
		return base.Accepts(reader, recordContents, ix);
	}

	public double SlopeMeasure
	{
		get
		{
			return slopeMeasure.AsDouble;
		}
	}

	public double HorizontalMeasure
	{
		get
		{
			return horizontalMeasure.AsDouble;
		}
	}

	public double VerticalMeasure
	{
		get
		{
			return verticalMeasure.AsDouble;
		}
	}

	public override bool IsEnabled(GeometryKind domain)
	{
		if (base.IsEnabled(domain))
		{
			return true;
		}
		switch (domain)
		{
		case GeometryKind.HzStdDev:
			return !double.IsNaN(slopeMeasure.AsDouble);
		case GeometryKind.VtStdDev:
			return !double.IsNaN(verticalMeasure.AsDouble);
		case GeometryKind.DistStdDev:
			return !double.IsNaN(horizontalMeasure.AsDouble);
		default:
			return false;
		}
	}

	public override double GetValue(GeometryKind domain)
	{
		// Base values win whenever the base reports them enabled, so a non-NaN value from the
		// linked absolute record hides this record's own field.
		if (base.IsEnabled(domain))
		{
			return base.GetValue(domain);
		}
		// Reached only when the base reports the kind disabled; kinds other than these three then
		// throw, e.g. an EdmDistance whose base field is NaN, where the base GetValue would have
		// returned NaN.
		switch (domain)
		{
		case GeometryKind.HzStdDev:
			return slopeMeasure.AsDouble;
		case GeometryKind.VtStdDev:
			return verticalMeasure.AsDouble;
		case GeometryKind.DistStdDev:
			return horizontalMeasure.AsDouble;
		default:
			throw new ApplicationException(XorCharTransform.Transform("", 62968));
		}
	}
}
