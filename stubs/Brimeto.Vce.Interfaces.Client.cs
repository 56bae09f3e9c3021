// Stand-in for the office program's client interfaces (Brimeto.Vce.Interfaces.Client). Not the real one.
namespace Brimeto.Vce.Interfaces.Client
{
    public interface IProject
    {
    }

    public enum MandatoryContainers
    {
        WorldView = 0,
        DefaultWorldView = 1,
        Trajectories = 2,
        GemTrajectoryContainer = Trajectories,
        Layers = 3,
    }
}
