// Stand-in for the office program's progress-bar interface (Brimeto.Vce.Interfaces.ProgressBar). Not the real one:
// only the members that the project's code uses, written from its callers.
using System;

namespace Brimeto.Vce.Interfaces.ProgressBar
{
    public delegate void ProgressBarProcessFunction(IProgressBarControl progressBarControl);

    public interface IProgressBarControl
    {
        string Title { get; set; }

        string Description { get; set; }

        bool Cancelled { get; }

        void SetProgress(int percentage);
    }

    public interface IProgressBar
    {
        bool RunWithProgressBar(ProgressBarProcessFunction process);
    }

    public class ProgressBarCancelledException : Exception
    {
        public ProgressBarCancelledException()
        {
        }
    }
}
