// Stand-in for the office program's sync service integration (Brimeto.Vce.SyncServiceIntegration). Not the real one:
// only the snap-in type that VclProjectSetup registers by name.
namespace Brimeto.Vce.SyncServiceIntegration
{
    public class SyncServiceIntegrationProject
    {
    }
}
