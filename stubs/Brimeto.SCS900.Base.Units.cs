// Stand-in for the field program's base units (Brimeto.SCS900.Base.Units). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.SCS900.Base.Units
{
    public static class BaseUnitsMarker
    {
    }
}
