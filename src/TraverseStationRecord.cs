/*
 * Takes a snapshot of one station's traverse adjustment result at construction and exposes it
 * read-only, except for the two correction values, which start as NaN until assigned. The derived
 * values, the azimuth correction and the position shift, are recomputed from the stored before and
 * after values on each read.
 */
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Geodetic.Math;

internal class TraverseStationRecord
{
	/// <summary>
	/// These fields are filled once in the constructor, and only the two corrections can change
	/// afterwards.
	/// </summary>
	private uint stationSerial_;

	private bool isFixed_;

	private double azimuthBeforeAdjustment_;

	private double azimuthAfterAdjustment_;

	private double reducedVtDistanceFwd;

	private double reducedhzdistance;

	private double reducedVtDistance;

	private double reducedVtDistanceRev;

	private double reducedHzDistanceFwd;

	private double vtCorrection_;

	private double hzCorrection_;

	private double reducedHzDistanceRev;

	private Point3D positionBeforeAdjustment_;

	private Point3D positionAfterAdjustment_;

	public uint StationSerial
	{
		get
		{
			return stationSerial_;
		}
	}

	public bool IsFixed
	{
		get
		{
			return isFixed_;
		}
	}

	public double AzimuthBeforeAdjustment
	{
		get
		{
			return azimuthBeforeAdjustment_;
		}
	}

	public double AzimuthAfterAdjustment
	{
		get
		{
			return azimuthAfterAdjustment_;
		}
	}

	public double AzimuthCorrection
	{
		get
		{
			// The after value minus the before value, passed through Angle.HalfCircle; e.g. before
			// 1.0 and after 1.25 give HalfCircle(0.25).
			return Angle.HalfCircle(azimuthAfterAdjustment_ - azimuthBeforeAdjustment_);
		}
	}

	public double ReducedHzDistance
	{
		get
		{
			return reducedhzdistance;
		}
	}

	public double ReducedVtDistance
	{
		get
		{
			return reducedVtDistance;
		}
	}

	public double ReducedHzDistanceFwd
	{
		get
		{
			return reducedHzDistanceFwd;
		}
	}

	public double ReducedHzDistanceRev
	{
		get
		{
			return reducedHzDistanceRev;
		}
	}

	public double VtCorrection
	{
		get
		{
			return vtCorrection_;
		}
		set
		{
			vtCorrection_ = value;
		}
	}

	public double HzCorrection
	{
		get
		{
			return hzCorrection_;
		}
		set
		{
			hzCorrection_ = value;
		}
	}

	public double ReducedVtDistanceFwd
	{
		get
		{
			return reducedVtDistanceFwd;
		}
	}

	public double ReducedVtDistanceRev
	{
		get
		{
			return reducedVtDistanceRev;
		}
	}

	public Point3D PositionBeforeAdjustment
	{
		get
		{
			return positionBeforeAdjustment_;
		}
	}

	public Point3D PositionAfterAdjustment
	{
		get
		{
			return positionAfterAdjustment_;
		}
	}

	public Point3D AdjustmentShift
	{
		get
		{
			// A new point is built on every read from the after-minus-before difference, so it
			// always follows the stored positions.
			return new Point3D(positionAfterAdjustment_ - positionBeforeAdjustment_);
		}
	}

	public TraverseStationRecord(TraverseStationResult traverseStationResult)
	{
		stationSerial_ = traverseStationResult.StationSerial;
		isFixed_ = traverseStationResult.IsFixed;
		azimuthBeforeAdjustment_ = traverseStationResult.AzimuthBeforeAdjustment;
		azimuthAfterAdjustment_ = traverseStationResult.AzimuthAfterAdjustment;
		// The forward and reverse reduced distances are kept alongside the combined ones,
		// unchanged from the result.
		reducedhzdistance = traverseStationResult.ReducedHzDistance;
		reducedVtDistance = traverseStationResult.ReducedVtDistance;
		reducedVtDistanceFwd = traverseStationResult.ReducedVtDistanceFwd;
		reducedVtDistanceRev = traverseStationResult.ReducedVtDistanceRev;
		reducedHzDistanceFwd = traverseStationResult.ReducedHzDistanceFwd;
		reducedHzDistanceRev = traverseStationResult.ReducedHzDistanceRev;
		// NaN marks a correction not yet assigned through its setter, and readers can test it with
		// double.IsNaN.
		vtCorrection_ = double.NaN;
		hzCorrection_ = double.NaN;
		positionBeforeAdjustment_ = traverseStationResult.PositionBeforeAdjustment;
		positionAfterAdjustment_ = traverseStationResult.PositionAfterAdjustment;
	}
}
