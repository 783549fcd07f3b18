using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>The experiment's targets: one row per assay with its colour, tube and dye.</summary>
    public partial class ReportDetectorControl : UserControl
    {
        public ReportDetectorControl()
        {
            InitializeComponent();
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView()
        {
            dgDetectors.ItemsSource = ExperimentViewModel.BaseInfoViewModel.Detectors;
        }
    }
}
