using System.Windows;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Views.Other
{
    /// <summary>
    /// A step's advanced settings: the cycle (1 to the stage's cycle count) from which its
    /// touchdown and hold time change apply, and the hold time change per cycle. Read only unless editable.
    /// </summary>
    public partial class SeniorSetting : Window
    {
        private readonly RunStepViewModel step;

        public SeniorSetting(RunStepViewModel step, int maxBeginCycle, bool editable)
        {
            InitializeComponent();
            this.step = step;
            Owner = Application.Current.MainWindow;
            udBeginCycle.Maximum = maxBeginCycle;
            udBeginCycle.Value = System.Math.Min(System.Math.Max(1, step.RunStep.ExtensionBeginCycle), maxBeginCycle);
            udExtensionSeconds.Value = step.RunStep.ExtensionSeconds;
            udBeginCycle.IsEnabled = udExtensionSeconds.IsEnabled = btnOk.IsEnabled = editable;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            step.RunStep.ExtensionBeginCycle = udBeginCycle.Value ?? 1;
            step.RunStep.ExtensionSeconds = udExtensionSeconds.Value;
            DialogResult = true;
        }
    }
}
