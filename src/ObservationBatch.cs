/*
 * Collects calibration observations and a set of distinct names while records are read. It also
 * offers static helpers that convert calibration-use values to and from integer codes, split and
 * combine coordinate quality values, and screen coordinate records. CreateCoordinate turns a
 * record into a coordinate object. Its terrestrial handling depends on the inherited Reader's
 * UseTerrestrial setting.
 */
using System.Collections;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.DC;

internal class ObservationBatch : RecordProcessor
{
	private ArrayList observations = new ArrayList();

	/// <summary>
	/// Used as a set: each name is stored as both key and value.
	/// </summary>
	private Hashtable names = new Hashtable();

	public bool HasObservations
	{
		get
		{
			return observations.Count > 0;
		}
	}

	public IList Observations
	{
		get
		{
			// Each call returns a new list, so callers who add or remove entries leave the batch
			// unchanged; the capacity of 3 is only a starting size.
			ArrayList arrayList = new ArrayList(3);
			foreach (CalibrationPoint item in observations)
			{
				CalibrationPoint current = item;
				arrayList.Add(current);
			}
			return arrayList;
		}
	}

	public ObservationBatch(FileReader reader)
		: base(reader)
	{
	}

	public void AddObservation(CalibrationPoint observation)
	{
		observations.Add(observation);
	}

	public void ClearObservations()
	{
		observations.Clear();
	}

	public void AddName(string name)
	{
		// Duplicate names are skipped so Hashtable.Add does not throw; a null name throws from
		// ContainsKey.
		if (!names.ContainsKey(name))
		{
			names.Add(name, name);
		}
	}

	public bool ContainsName(string name)
	{
		return names.ContainsKey(name);
	}

	/// <summary>
	/// The three cup-correction uses map to 2, 3 and 4, and any other use gives 1. FromLegacyUse
	/// reverses this, so any code outside 2 to 4, including 1, comes back as NONE.
	/// </summary>
	public static int ToLegacyUse(CoordinateSystemDefinition.CalibrationUse use)
	{
		CoordinateSystemDefinition.CalibrationUse cupCorrection = use;
		switch (cupCorrection)
		{
		case CoordinateSystemDefinition.CalibrationUse.CUP_CORRECTION:
			return 2;
		case CoordinateSystemDefinition.CalibrationUse.OPPOSITE_CUP_CORRECTION:
			return 3;
		case CoordinateSystemDefinition.CalibrationUse.SWAP_CUP_CORRECTION:
			return 4;
		default:
			return 1;
		}
	}

	public static CoordinateSystemDefinition.CalibrationUse FromLegacyUse(int legacyUse)
	{
		int num = legacyUse;
		switch (num)
		{
		case 2:
			return CoordinateSystemDefinition.CalibrationUse.CUP_CORRECTION;
		case 3:
			return CoordinateSystemDefinition.CalibrationUse.OPPOSITE_CUP_CORRECTION;
		case 4:
			return CoordinateSystemDefinition.CalibrationUse.SWAP_CUP_CORRECTION;
		default:
			return CoordinateSystemDefinition.CalibrationUse.NONE;
		}
	}

	public static bool ValidateHeader(ICoordinateRecord coordinate, FileReader reader)
	{
		// A record whose third description is ATC, in any letter case, is rejected without a
		// report message; a null Description3 throws here.
		if (coordinate.Description3.ToUpper() == "ATC")
		{
			return false;
		}
		FeatureCodeKind category = coordinate.Category;
		// Categories 6 through 10 are rejected, and a report message naming the coordinate is
		// logged.
		if (category == (FeatureCodeKind)8 || category == (FeatureCodeKind)10 || category == (FeatureCodeKind)9 || category == (FeatureCodeKind)7 || category == (FeatureCodeKind)6)
		{
			reader.AddReportMessage((Brimeto.Vce.Data.LogMessage.ReportMessageType)0, string.Format(AssemblyContext.GetResourceText("TS_HAS_BAD_CONETARGET"), coordinate.CoordName), 0u);
			return false;
		}
		return true;
	}

	public static CoordQuality GetQuality(FeatureCodeKind kind, AdjustmentStep step)
	{
		// Kind 2 gives 3000 whatever the step is. Otherwise steps 1, 4, 5 and 10 give 4000, and
		// steps 3, 6, 7 and 9 give 6000. Any other step, such as 2, gives 9000.
		if (kind == (FeatureCodeKind)2)
		{
			return (CoordQuality)3000;
		}
		if (step == (AdjustmentStep)1 || step == (AdjustmentStep)5 || step == (AdjustmentStep)4 || step == (AdjustmentStep)10)
		{
			return (CoordQuality)4000;
		}
		if (step == (AdjustmentStep)3 || step == (AdjustmentStep)6 || step == (AdjustmentStep)7 || step == (AdjustmentStep)9)
		{
			return (CoordQuality)6000;
		}
		return (CoordQuality)9000;
	}

	public static void SplitQuality(CoordQuality quality, out FeatureCodeKind kind, out AdjustmentStep step)
	{
		// Step always comes back as 1. Only qualities 1000, 2000 and 3000 give kind 2, so 4000 or
		// 9000 give kind 1.
		step = (AdjustmentStep)1;
		if (quality == (CoordQuality)1000 || quality == (CoordQuality)2000 || quality == (CoordQuality)3000)
		{
			kind = (FeatureCodeKind)2;
			return;
		}
		kind = (FeatureCodeKind)1;
	}

	public static void MergeQuality(CoordQuality first, CoordQuality second, out FeatureCodeKind kind, out AdjustmentStep step)
	{
		// The larger numeric value is kept, and a tie keeps first. For example, 3000 and 6000 keep
		// 6000, which splits to kind 1 and step 1.
		CoordQuality worse = ((int)second <= (int)first) ? first : second;
		SplitQuality(worse, out kind, out step);
	}

	public ICoordinate CreateCoordinate(ICoordinateRecord coordinate)
	{
		CoordQuality quality = coordinate.Quality;
		// Category 4 gives status 2; every other category keeps status 0.
		EnabledStatus status = (EnabledStatus)0;
		if (coordinate.Category == (FeatureCodeKind)4)
		{
			status = (EnabledStatus)2;
		}
		if (coordinate.Description3 == "TERRESTRIAL")
		{
			// This comparison is exact-case. With UseTerrestrial on, the record becomes a
			// TravAdjusted at quality 4000 and skips the NaN checks below; otherwise it falls
			// through with its quality forced to 4000.
			if (Reader.UseTerrestrial)
			{
				return new TravAdjusted(coordinate.Northing5, coordinate.Easting5, (CoordQuality)4000, coordinate.Elevation, (CoordQuality)4000);
			}
			quality = (CoordQuality)4000;
		}
		Imported result = null;
		// The richest constructor is chosen. With all three values, a full coordinate is built;
		// with north and east only, a plan coordinate; with elevation only, a height-only
		// coordinate. If north or east is NaN and elevation is also NaN, the result is null.
		if (!double.IsNaN(coordinate.Northing5) && !double.IsNaN(coordinate.Easting5) && !double.IsNaN(coordinate.Elevation))
		{
			result = new Imported(coordinate.CoordinateSystem, coordinate.Northing5, coordinate.Easting5, quality, coordinate.Elevation, quality, coordinate.ComponentKind, status);
		}
		else if (!double.IsNaN(coordinate.Northing5) && !double.IsNaN(coordinate.Easting5))
		{
			result = new Imported(coordinate.CoordinateSystem, coordinate.Northing5, coordinate.Easting5, quality, status);
		}
		else if (!double.IsNaN(coordinate.Elevation))
		{
			result = new Imported(coordinate.CoordinateSystem, coordinate.Elevation, quality, coordinate.ComponentKind, status);
		}
		return result;
	}
}
