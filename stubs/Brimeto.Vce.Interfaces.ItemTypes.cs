// Stand-in for the office program's item type interfaces (Brimeto.Vce.Interfaces.ItemTypes). Not the real one.
// The project's code names this namespace only in a using line; the type below only makes the namespace exist.
namespace Brimeto.Vce.Interfaces.ItemTypes
{
    public static class ItemTypesMarker
    {
    }
}
