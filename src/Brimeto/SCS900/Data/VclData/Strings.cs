/*
 * Fixed English texts for the computation, traverse-adjustment and resection code: error messages,
 * two format patterns with a {0} slot, and the display names under which coordinate, scale,
 * orientation and observation values are keyed.
 */
namespace Brimeto.SCS900.Data.VclData
{
	/// <summary>
	/// Messages and names of the computation, the traverse adjustment and the resection.
	/// </summary>
	internal static class Strings
	{
		/// <summary>
		/// The {0} slot is a composite-format placeholder, so the point number has to be filled in
		/// with a formatting call before the text is shown.
		/// </summary>
		internal const string POINT_NR_NOT_FOUND = "Point {0} not found";
		internal const string IDS_TraverseBaseIsMargin = "The traverse is not set";
		internal const string IDS_CompEngineIsNULL = "The computation engine is not set";
		/// <summary>
		/// The {0} slot takes the text that is being qualified as counter-clockwise.
		/// </summary>
		internal const string IDS_CounterClockwiseFmt = "{0} counter-clockwise";
		internal const string stationSetMultipleTimes = "The station is set more than once";
		internal const string unknownStation = "Unknown station";
		internal const string unknownObservationType = "Unknown observation type";
		internal const string exceptionNotANumber = "The value is not a number";
		/// <summary>
		/// These key names are plain English text, so changing one changes every place that shows
		/// or looks up a value by that name.
		/// </summary>
		internal const string northingKeyName = "Northing";
		internal const string eastingKeyName = "Easting";
		internal const string elevationKeyName = "Elevation";
		internal const string horizontalDistanceScaleFactorKeyName = "Horizontal distance scale factor";
		internal const string orientationKeyName = "Orientation";
		internal const string resectionCorrelatedObservationsCount = "Correlated observations of the resection";
		internal const string horizontalAngleKeyName = "Horizontal angle";
		internal const string horizontalDistanceKeyName = "Horizontal distance";
		internal const string verticalDistanceKeyName = "Vertical distance";
		internal const string verticalAngleKeyName = "Vertical angle";
	}
}
