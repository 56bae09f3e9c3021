// Stand-in for the field program's UI framework (Brimeto.SCS900.UI). Not the real one:
// only the members that the project's code uses, written from its callers.
using Brimeto.Notelib;

namespace Brimeto.SCS900.UI
{
    /// <summary>The host's way to show a message to the user.</summary>
    public interface IGCUIFactory
    {
        void ShowErrorMessage(NLSmartString message);
    }
}
