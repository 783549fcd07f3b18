using System;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>The status bar's busy bar: indeterminate while work runs, or moved on by progress steps.</summary>
    public class IndeterminateProgressBar : ProgressBar
    {
        public IndeterminateProgressBar()
        {
            Height = 14;
        }

        /// <summary>Moves the bar on by the step (of Maximum, 100 by default); it stops being indeterminate.</summary>
        public void ProcessForward(double step)
        {
            IsIndeterminate = false;
            Value = Math.Min(Maximum, Value + step);
        }
    }
}
