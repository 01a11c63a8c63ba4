// Stand-in for Syncfusion's SfProgressBar step types (not served here): a step's status and the
// arguments of a tap on a step.
using System;

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus
    {
        NotStarted,
        InProgress,
        Completed
    }

    public class StepTappedEventArgs : EventArgs
    {
        public StepTappedEventArgs()
        {
        }

        public StepTappedEventArgs(int index)
        {
            Index = index;
        }

        /// <summary>The zero-based index of the tapped step.</summary>
        public int Index { get; set; }
    }
}
