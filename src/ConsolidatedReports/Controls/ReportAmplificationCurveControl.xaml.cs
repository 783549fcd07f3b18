using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// The analysed amplification curves (CtData) of every target of every well that is not
    /// omitted, in the well's colour, with each assay's threshold as a red line; on a log scale
    /// the values are drawn as log10 and values at or below 0 are left out.
    /// </summary>
    public partial class ReportAmplificationCurveControl : UserControl
    {
        public ReportAmplificationCurveControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView(AmpCurveSettingViewModel setting)
        {
            bool log = setting.GraphType == ReportGraphScale.Log;
            Func<double, double> scale = v => !log ? v : v > 0 ? Math.Log10(v) : double.NaN;
            var analysis = ExperimentViewModel.Experiment.Analysis;
            Helper.RemoveLineAndPointsFromGrahp(plotter);
            plotter.ShowNegative = log;
            int cycles = 0;
            foreach (var well in ExperimentViewModel.PlateSettingViewModel.Wells.SelectMany(r => r.RowWells).Where(w => !w.IsOmit))
            {
                foreach (var target in well.Targets)
                {
                    var values = analysis.CtData.GetIntensities(target.Channel - 1, well.WellIndex);
                    if (values != null)
                    {
                        cycles = Math.Max(cycles, values.Length);
                        plotter.AddLineGraph(new RawDataSource(values.Select((v, i) => new Point(i + 1, scale(v)))), well.WellColor, 1);
                    }
                }
            }
            foreach (var threshold in analysis.Setting.CtSetting.AssaySettings.Where(s => s.Threshold > 0).Select(s => scale(s.Threshold)).Distinct())
            {
                plotter.AddLineGraph(new RawDataSource(new[] { new Point(1, threshold), new Point(Math.Max(cycles, 2), threshold) }), Colors.Red, 1);
            }
            plotter.FitToView();
        }
    }
}
