using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// The melt curves of every well (omitted ones left out) and channel against temperature, in
    /// the well's colour: the fluorescence, or the derivative (the melt analysis gives it the
    /// sign of the melt setting).
    /// </summary>
    public partial class ReportMeltGraphControl : UserControl
    {
        public ReportMeltGraphControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView(bool isFlr)
        {
            var exp = ExperimentViewModel.Experiment;
            var plate = ExperimentViewModel.PlateSettingViewModel.Wells;
            Helper.RemoveLineAndPointsFromGrahp(plotter);
            plotter.ShowNegative = !isFlr;
            foreach (var wc in exp.Analysis.Result.MeltResult.AssayResults.SelectMany(a => a.WcResults))
            {
                var values = isFlr ? wc.Intensities : wc.Derivatives;
                double step = values.Length > 1 ? (wc.EndTemp - wc.StartTemp) / (values.Length - 1) : 0;
                var well = plate.GetWellByIndex(wc.WellIndex);
                if (well != null && !well.IsOmit && values.Length > 0)
                {
                    plotter.AddLineGraph(new RawDataSource(values.Select((v, i) => new Point(wc.StartTemp + i * step, v))), well.WellColor, 1);
                }
            }
            plotter.FitToView();
        }
    }
}
