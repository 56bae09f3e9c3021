using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Geometry;

internal class SideConverter
{
	// Both enumerations share the same values from 0 to 9; anything else maps to the default side.
	private const int LastSideValue = 9;

	public static Side ToGeometrySide(VCLSide side)
	{
		int value = (int)side;
		// Values outside 0 to 9 fall back to the default side rather than casting blindly.
		if (value < 0 || value > LastSideValue)
		{
			return default(Side);
		}
		return (Side)value;
	}

	/// <summary>
	/// Mirrors the forward conversion, so in-range values round-trip unchanged.
	/// </summary>
	public static VCLSide ToFrameworkSide(Side side)
	{
		int value = (int)side;
		if (value < 0 || value > LastSideValue)
		{
			return default(VCLSide);
		}
		return (VCLSide)value;
	}
}
