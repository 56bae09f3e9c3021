// Stand-in for the office program's feature results (Brimeto.Vce.Data.Results.Features). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Data.Results.Features
{
    public static class FeatureResultsMarker
    {
    }
}
