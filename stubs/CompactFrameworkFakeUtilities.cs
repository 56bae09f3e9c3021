// Stand-in for the field program's framework helpers (CompactFrameworkFakeUtilities). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace CompactFrameworkFakeUtilities
{
    public static class CompactFrameworkFakeUtilitiesMarker
    {
    }
}
