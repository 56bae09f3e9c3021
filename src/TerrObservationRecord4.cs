/*
 * Represents one terrestrial observation record read from a file buffer and, once it is placed in
 * an observation list, links it to earlier observation and absolute records. Geometry queries go
 * through IsEnabled and GetValue, which read either this record's own fields or the linked
 * absolute record, so Accepts must run before the standard-deviation and ppm kinds can report
 * anything. Status comes from the first digit of the kind field and drives the reverse-face test,
 * the quality and whether the importer supports the record.
 */
using System;
using System.Collections;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.RawData;

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("79", FileVersion.SCVer7, FileVersion.SCVer10)]
internal class TerrObservationRecord4 : FeatureCodeRecordBase, IItemHandler, IObservationInfo, IQualifiedObservation
{
	protected bool isSelected;

	protected TerrObservationRecord observation;

	protected TerrAbsoluteRecord extraObservation;

	/// <summary>
	/// The second numbers run 4, 20, 36, 52, 68, 84 and 100, each 16 past the previous, matching
	/// the 16 in every field but the one-character kind field.
	/// </summary>
	protected Field recordId = new Field(FieldKind.Text, 4, 16);

	protected Field recordLabel = new Field(FieldKind.Text, 20, 16);

	protected Field hzValue = new Field(FieldKind.Length, 36, 16);

	protected Field angleValue = new Field(FieldKind.Angle, 52, 16);

	protected Field slopeValue = new Field(FieldKind.Angle, 68, 16);

	protected Field pointCode = new Field(FieldKind.Text, 84, 16);

	protected Field observationKind = new Field(FieldKind.Character, 100, 1);

	protected TerrObservationRecord4()
	{
	}

	public TerrObservationRecord4(ByteBuffer record, FileReader reader)
	{
		recordType = 101;
		description = XorCharTransform.Transform("", 58401);
		ReadFields(record, reader);
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList recordContents, int ix)
	{
		// The feature code defaults to this record's point code unless the next list entry is a
		// point feature record.
		ReadFeatureCode(pointCode.AsString, recordContents, ix);
		// A null result stays null through the cast; the absolute record below is stored only when
		// found, so otherwise any earlier link stays in place.
		observation = (TerrObservationRecord)recordContents.FindPrevious(typeof(TerrObservationRecord), ix);
		object absolute = recordContents.FindPrevious(typeof(TerrAbsoluteRecord), ix);
		if (absolute != null)
		{
			extraObservation = (TerrAbsoluteRecord)absolute;
		}
		return true;
	}

	public void Handle(DcImporter importer, int index)
	{
		// Only records whose status the importer does not support are handed back for deferred
		// replay; supported records are left alone here.
		if (!IsSupported)
		{
			importer.ReplayDeferred(this);
		}
	}

	public string RecordLabel
	{
		get
		{
			return recordLabel.AsString;
		}
	}

	string IObservationInfo.Name { get { return RecordLabel; } }
	/// <summary>
	/// The interface members forward to the public properties, and IsValid is the reverse-face
	/// test.
	/// </summary>
	bool IObservationInfo.IsValid { get { return IsReverseFace; } }
	TerrObservationRecord IObservationInfo.Source { get { return Observation; } }
	ObservationType IObservationInfo.Kind { get { return FaceType; } }
	IList IObservationInfo.Items { get { return Children; } }
	FeatureCodeKind IQualifiedObservation.Category { get { return Status; } }
	ObservationQuality IQualifiedObservation.Quality { get { return Quality3; } }

	public string RecordId
	{
		get
		{
			return recordId.AsString;
		}
	}

	public bool IsReverseFace
	{
		get
		{
			return Status == FeatureCodeKind.ReverseFace;
		}
	}

	public FeatureCodeKind Status
	{
		get
		{
			// The first digit of the one-character kind field, cast directly to FeatureCodeKind.
			return (FeatureCodeKind)observationKind.FirstDigit;
		}
	}

	public ObservationQuality Quality3
	{
		get
		{
			if (Status == FeatureCodeKind.Backsight)
			{
				return ObservationQuality.Unknown;
			}
			return ObservationQuality.Normal;
		}
	}

	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			isSelected = value;
		}
	}

	public TerrObservationRecord Observation
	{
		get
		{
			return observation;
		}
	}

	public bool IsSupported
	{
		get
		{
			return DcImporter.IsSupportedKind(Status);
		}
	}

	public virtual bool IsEnabled(GeometryKind domain)
	{
		switch (domain)
		{
		case GeometryKind.HzCircleReading:
			return !double.IsNaN(slopeValue.AsDouble);
		case GeometryKind.VtCircleReading:
			return !double.IsNaN(angleValue.AsDouble);
		case GeometryKind.EdmDistance:
			return !double.IsNaN(hzValue.AsDouble);
		case GeometryKind.HzStdDev:
			// The standard-deviation and ppm kinds come from the absolute record linked in
			// Accepts; without one they are disabled.
			if (extraObservation == null)
			{
				return false;
			}
			return !double.IsNaN(extraObservation.FirstAbsolute);
		case GeometryKind.VtStdDev:
			if (extraObservation == null)
			{
				return false;
			}
			return !double.IsNaN(extraObservation.SecondAbsolute);
		case GeometryKind.DistStdDev:
			if (extraObservation == null)
			{
				return false;
			}
			return !double.IsNaN(extraObservation.ThirdAbsolute);
		case GeometryKind.DistPpm:
			if (extraObservation == null)
			{
				return false;
			}
			return !double.IsNaN(extraObservation.FourthAbsolute);
		default:
			return false;
		}
	}

	public virtual double GetValue(GeometryKind domain)
	{
		switch (domain)
		{
		// Values are returned even when NaN, so callers check IsEnabled to tell a missing value
		// from a present one; kinds outside this switch throw.
		case GeometryKind.HzCircleReading:
			return slopeValue.AsDouble;
		case GeometryKind.VtCircleReading:
			return angleValue.AsDouble;
		case GeometryKind.EdmDistance:
			return hzValue.AsDouble;
		case GeometryKind.HzStdDev:
			if (extraObservation == null)
			{
				return double.NaN;
			}
			return extraObservation.FirstAbsolute;
		case GeometryKind.VtStdDev:
			if (extraObservation == null)
			{
				return double.NaN;
			}
			return extraObservation.SecondAbsolute;
		case GeometryKind.DistStdDev:
			if (extraObservation == null)
			{
				return double.NaN;
			}
			return extraObservation.ThirdAbsolute;
		case GeometryKind.DistPpm:
			if (extraObservation == null)
			{
				return double.NaN;
			}
			return extraObservation.FourthAbsolute;
		default:
			throw new ApplicationException(XorCharTransform.Transform("", 62968));
		}
	}

	public ObservationType FaceType
	{
		get
		{
			// Face2 when the inherited Code equals either of two fixed strings; any other code
			// gives Face1.
			if (Code == XorCharTransform.Transform("", 60361) || Code == XorCharTransform.Transform("", 59061))
			{
				return ObservationType.Face2;
			}
			return ObservationType.Face1;
		}
	}

	public IList Children
	{
		get
		{
			// A new empty list is built on every call, so items added to it are not kept.
			return new ArrayList();
		}
	}
}
