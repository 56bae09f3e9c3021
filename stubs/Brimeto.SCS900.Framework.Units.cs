// Stand-in for the field program's framework (Brimeto.SCS900.Framework.Units). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.SCS900.Framework.Units
{
    public static class UnitsMarker
    {
    }
}
