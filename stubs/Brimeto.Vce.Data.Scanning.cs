// Stand-in for the office program's scanning data (Brimeto.Vce.Data.Scanning). Not the real one:
// only the snap-in type that VclProjectSetup registers by name.
namespace Brimeto.Vce.Data.Scanning
{
    public class ScanningDataProject
    {
    }
}
