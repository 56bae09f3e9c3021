// Stand-in for the office program's geometry (Brimeto.Vce.Geometry). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Geometry
{
    /// <summary>The side of a line, with the same values 0..9 as VCLSide.</summary>
    public enum Side
    {
        On = 0,
        Left = 1,
        Right = 2,
    }
}
