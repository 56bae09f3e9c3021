// Stand-in for the office program's results (Brimeto.Vce.Data.Results). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Runtime.CompilerServices;
using Brimeto.Vce.Core.Components;

namespace Brimeto.Vce.Data.Results
{
    /// <summary>The host's hook that computes the points of a project.</summary>
    public interface IComputePoints
    {
    }

    public delegate bool ComputePointsDelegate(Project project, bool intermediateComputation);

    /// <summary>The project's computation state.</summary>
    public class ResultContainer
    {
        private static readonly ConditionalWeakTable<Project, ResultContainer> containers = new ConditionalWeakTable<Project, ResultContainer>();

        private bool lastComputationCancelledByUser;

        public static ResultContainer ProvideResultContainer(Project project)
        {
            return containers.GetValue(project, p => new ResultContainer());
        }

        public bool ProjectNeedsRecompute { get; set; } = true;

        public void SetLastComputationCancelledByUser(bool cancelled)
        {
            lastComputationCancelledByUser = cancelled;
        }
    }
}
