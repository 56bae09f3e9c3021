// Stand-in for the office program's reports (Brimeto.Vce.Reports). Not the real one:
// only the snap-in type that VclProjectSetup registers by name.
namespace Brimeto.Vce.Reports
{
    public class Reports
    {
    }
}
