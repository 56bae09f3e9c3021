// Stand-in for the office program's feature coding (Brimeto.Vce.Features.FeatureCoding). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Features.FeatureCoding
{
    public static class FeatureCodingMarker
    {
    }
}
