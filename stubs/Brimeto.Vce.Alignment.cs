// Stand-in for the office program's alignments (Brimeto.Vce.Alignment). Not the real one:
// only the members that the project's code uses, written from its callers.
namespace Brimeto.Vce.Alignment
{
    public class ProfileView
    {
    }
}
