// Stand-in for the office program's namespace Brimeto.Vce.Interfaces.Support. Not the real one: the project's code only names
// the namespace in using directives and uses none of its types.
namespace Brimeto.Vce.Interfaces.Support
{
    internal static class NamespaceMarker
    {
    }
}
