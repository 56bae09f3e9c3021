// Stand-in for the field program's framework (Brimeto.SCS900.Framework.Spatial). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.SCS900.Framework.Spatial
{
    public static class SpatialMarker
    {
    }
}
