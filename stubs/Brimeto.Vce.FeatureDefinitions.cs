// Stand-in for the office program's feature definitions (Brimeto.Vce.FeatureDefinitions). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.FeatureDefinitions
{
    public static class FeatureDefinitionsMarker
    {
    }
}
