// Stand-in for the office program's feature decoding (Brimeto.Vce.Core.Features.Decode). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Core.Features.Decode
{
    public static class DecodeMarker
    {
    }
}
