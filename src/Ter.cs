using System;
using System.Collections;
using System.Collections.Generic;

using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.RawData;

#region Class StationRecord

/// <summary>
/// The points list is stored by reference, so later changes to it show through; SetupSerialNumber
/// is read once from the station at construction.
/// </summary>
class StationRecord
{
	public readonly List<Point> Points;
	public readonly RDPhotoStation PhotoStation;
	public readonly CoordinateComponent Owner;
	public readonly uint SetupSerialNumber;
	public StationRecord(RDPhotoStation pst, CoordinateComponent owner, List<Point> pts)
	{
		PhotoStation = pst;
		Owner = owner;
		Points = pts;
		SetupSerialNumber = pst.StationSetupSerialNumber;
	}
}

#endregion

[ImportType(ImportType.TerrObservations)]
[SupportedVersion("B7", FileVersion.SCVer7)]
class TerrObservationRecord8 : FeatureCodeRecordBase, IItemHandler, IObservationInfo, IQualifiedObservation
{
	/// <summary>
	/// Set through IsMarked when Accepts finds that the two faces' first values do not compare
	/// equal.
	/// </summary>
	private bool is_two_face_duplicate;
	/// <summary>
	/// The first observation in a series
	/// </summary>
	private TerrObservationRecord4 face_I_observation;
	/// <summary>
	/// The second observation in a series
	/// </summary>
	private TerrObservationRecord4 face_II_observation;
	/// <summary>
	/// The nearest earlier TerrAbsoluteRecord, or null if none exists; when it is null, the
	/// standard deviation and ppm kinds report disabled and NaN.
	/// </summary>
	protected TerrAbsoluteRecord MatchData;
	/// <summary>
	/// Each field takes a kind, a start offset and a width; the offsets rise in steps of 16 from 4
	/// to 132, and the one-character flag follows at 148.
	/// </summary>
	private Field
	maxRice = new Field(FieldKind.Text, 4, 16),
	npts = new Field(FieldKind.Text, 20, 16);
	private Field
	to = new Field(FieldKind.Angle, 36, 16),
	alpham = new Field(FieldKind.Angle, 52, 16),
	ihtm = new Field(FieldKind.Angle, 68, 16),
	ahtm = new Field(FieldKind.Angle, 84, 16);
	private Field
	azimuth = new Field(FieldKind.Length, 100, 16),
	zenith = new Field(FieldKind.Length, 116, 16);
	private Field
	direction = new Field(FieldKind.Text, 132, 16),
	flag = new Field(FieldKind.Character, 148, 1);

	public TerrObservationRecord8(ByteBuffer pInitChunk, Brimeto.Vce.Data.DC.FileReader pReader)
	{
		recordType = 149;
		description = XorCharTransform.Transform("", 61316);
		ReadFields(pInitChunk, pReader);
	}

	public override bool Accepts(ObservationFileReader reader, ObservationList rec, int i)
	{
		ReadFeatureCode(direction.AsString, rec, i);
		RecordBase previous = rec.FindPrevious(typeof(TerrAbsoluteRecord), i);
		if (previous != null)
		{
			this.MatchData = (TerrAbsoluteRecord)previous;
		}
		TerrObservationRecord4 block;
		// Walks backwards from the previous record, so the nearest matches win; entries that are
		// not TerrObservationRecord4, or whose RecordLabel and RecordId differ from FirstLabel and
		// SecondLabel, are skipped.
		for (int blocki = i - 1; blocki >= 0; blocki--)
		{
			block = rec[blocki] as TerrObservationRecord4;
			if (block == null)
			{
				continue;
			}
			if (block.RecordLabel != this.FirstLabel)
			{
				continue;
			}
			if (block.RecordId != this.SecondLabel)
			{
				continue;
			}
			if (this.face_I_observation == null && block.FaceType == ObservationType.Face1)
			{
				this.face_I_observation = block;
			}
			if (this.face_II_observation == null && block.FaceType == ObservationType.Face2)
			{
				this.face_II_observation = block;
			}
			// The search stops once both faces are found, so older matches further back are
			// ignored.
			if (this.face_I_observation != null && this.face_II_observation != null)
			{
				break;
			}
		}
		// A missing face aborts acceptance with an exception instead of returning false.
		if (this.face_I_observation == null || this.face_II_observation == null)
		{
			throw new ApplicationException(XorCharTransform.Transform("", 59728));
		}
		// If the faces' first values compare equal under DoubleComparer with argument 4, both
		// faces are selected; otherwise this pair record is marked instead.
		if (Brimeto.Geodetic.Math.DoubleComparer.Equals(this.face_I_observation.Observation.FirstValue, this.face_II_observation.Observation.FirstValue, 4))
		{
			this.face_I_observation.IsSelected = true;
			this.face_II_observation.IsSelected = true;
		}
		else
		{
			this.IsMarked = true;
		}
		return true;
	}

	public void Handle(DcImporter importer, int index)
	{
		importer.ReplayDeferred(this);
	}

	string IObservationInfo.Name { get { return FirstLabel; } }
	bool IObservationInfo.IsValid { get { return IsValid2; } }
	TerrObservationRecord IObservationInfo.Source { get { return Geometry; } }
	ObservationType IObservationInfo.Kind { get { return PairType; } }
	IList IObservationInfo.Items { get { return FaceList; } }
	FeatureCodeKind IQualifiedObservation.Category { get { return QualityCode; } }
	ObservationQuality IQualifiedObservation.Quality { get { return QualityLevel; } }

	public string FirstLabel
	{
		get { return npts.AsString; }
	}
	public string SecondLabel
	{
		get { return maxRice.AsString; }
	}
	public bool IsValid2
	{
		get { return this.QualityCode == FeatureCodeKind.Reset; }
	}
	public FeatureCodeKind QualityCode
	{
		// The flag's first digit is cast directly to FeatureCodeKind, which also drives IsValid2
		// and QualityLevel.
		get { return (FeatureCodeKind)this.flag.FirstDigit; }
	}
	public ObservationQuality QualityLevel
	{
		get
		{
			if (QualityCode == FeatureCodeKind.Hidden)
			{
				return ObservationQuality.Bad;
			}
			return ObservationQuality.Normal;
		}
	}
	public bool IsMarked
	{
		get { return this.is_two_face_duplicate; }
		set { this.is_two_face_duplicate = value; }
	}
	public TerrObservationRecord Geometry
	{
		get { return this.face_I_observation.Observation; }
	}

	public bool IsEnabled(GeometryKind x)
	{
		switch (x)
		{
			case GeometryKind.HzCircleReading:
				return !double.IsNaN(this.to.AsDouble);
			case GeometryKind.VtCircleReading:
				return !double.IsNaN(this.ihtm.AsDouble);
			case GeometryKind.EdmDistance:
				return !double.IsNaN(this.azimuth.AsDouble);
			case GeometryKind.HzStdDev:
				if (this.MatchData == null)
					return false;
				return !double.IsNaN(this.MatchData.FirstAbsolute);
			case GeometryKind.VtStdDev:
				if (this.MatchData == null)
					return false;
				return !double.IsNaN(this.MatchData.SecondAbsolute);
			case GeometryKind.DistStdDev:
				if (this.MatchData == null)
					return false;
				return !double.IsNaN(this.MatchData.ThirdAbsolute);
			case GeometryKind.DistPpm:
				if (this.MatchData == null)
					return false;
				return !double.IsNaN(this.MatchData.FourthAbsolute);
			default:
				return false;
		}
	}

	public double GetValue(GeometryKind x)
	{
		switch (x)
		{
			case GeometryKind.HzCircleReading:
			{
				// The face II reading alpham is turned by π toward face I: π is subtracted above π
				// and added otherwise. If to is less than alpham, alpham − π is used instead. For
				// example, to = 0.5 and alpham = 3.65 give the readings 0.5 and 0.5084, and to =
				// 3.7 and alpham = 0.56 give 3.7 and 3.7016.
				double face2 = this.alpham.AsDouble;
				if (face2 > Math.PI)
					face2 -= Math.PI;
				else
					face2 += Math.PI;
				if (this.to.AsDouble < this.alpham.AsDouble)
					face2 = this.alpham.AsDouble - Math.PI;
				return Brimeto.Geodetic.Math.Angle.AngleMeanValue(new double[] { this.to.AsDouble, face2 });
			}
			case GeometryKind.VtCircleReading:
				// Face II is reflected as 2π − ahtm before averaging, so ihtm = 1.5 and ahtm =
				// 4.78 give 1.5 and 1.5032.
				return Brimeto.Geodetic.Math.Angle.AngleMeanValue(new double[] { this.ihtm.AsDouble, 2 * Math.PI - this.ahtm.AsDouble });
			case GeometryKind.EdmDistance:
				// This is the plain mean of the two length fields, so 100.002 and 100.004 give
				// 100.003.
				return (this.azimuth.AsDouble + this.zenith.AsDouble) / 2d;
			case GeometryKind.HzStdDev:
				if (this.MatchData == null)
					return double.NaN;
				return this.MatchData.FirstAbsolute;
			case GeometryKind.VtStdDev:
				if (this.MatchData == null)
					return double.NaN;
				return this.MatchData.SecondAbsolute;
			case GeometryKind.DistStdDev:
				if (this.MatchData == null)
					return double.NaN;
				return this.MatchData.ThirdAbsolute;
			case GeometryKind.DistPpm:
				if (this.MatchData == null)
					return double.NaN;
				return this.MatchData.FourthAbsolute;
			default:
				// Unknown kinds throw here, whereas IsEnabled returns false for them.
				throw new ApplicationException(XorCharTransform.Transform("", 62968));
		}
	}

	public TerrObservationRecord4 FirstFace
	{
		get { return this.face_I_observation; }
	}
	public TerrObservationRecord4 SecondFace
	{
		get { return this.face_II_observation; }
	}
	public ObservationType PairType
	{
		get { return ObservationType.MatchedPair; }
	}
	public IList FaceList
	{
		get
		{
			ArrayList faces = new ArrayList();
			faces.Add(this.face_I_observation);
			faces.Add(this.face_II_observation);
			return faces;
		}
	}
}
