/*
 * Holds three process-wide traverse settings in static fields that any code can read or overwrite
 * at any time; until a value is assigned each holds its type's default, so ScaleFactor reads 0.
 */
using Brimeto.Notelib.Units;

namespace Brimeto.SCS900.Data.VclData
{
	public static class VclTraverseSettings
	{
		private static double scaleFactor;

		private static AzimuthFormats azimuthFormats;

		private static GridCoordinate gridCoordinate;

		public static double ScaleFactor
		{
			get
			{
				return scaleFactor;
			}
			set
			{
				scaleFactor = value;
			}
		}

		public static AzimuthFormats AzimuthFormats
		{
			get
			{
				return azimuthFormats;
			}
			set
			{
				azimuthFormats = value;
			}
		}

		public static GridCoordinate GridCoordinate
		{
			get
			{
				return gridCoordinate;
			}
			set
			{
				gridCoordinate = value;
			}
		}
	}
}
