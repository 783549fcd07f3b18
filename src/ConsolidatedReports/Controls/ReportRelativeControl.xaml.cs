using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// The RQ bar chart: groups 1, 2, ... on the X axis (samples, or targets by PlotType), one
    /// coloured bar per target (or sample) in a group, RQ or log10 RQ high, with a black line
    /// from RQ min to RQ max, over a zero line that spans the groups; below it the group numbers'
    /// names and the bar colours.
    /// </summary>
    public partial class ReportRelativeControl : UserControl
    {
        /// <summary>Width all bars together take, in screen units: about 0.8 of the plot width.</summary>
        private const double BarsWidth = 460;

        public ReportRelativeControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView(RqCurveSettingViewModel setting)
        {
            bool log = setting.GraphType == ReportGraphScale.Log;
            Func<double, double> scale = v => !log ? v : v > 0 ? Math.Log10(v) : double.NaN;
            bool bySample = setting.PlotType == RqPlotType.BySample;
            var rq = new RqResultViewModel(ExperimentViewModel.Experiment);
            var groups = bySample ? rq.SampleIds : rq.DetectorNames;
            var series = bySample ? rq.DetectorNames : rq.SampleIds;
            Helper.RemoveLineAndPointsFromGrahp(plotter);
            plotter.ShowNegative = log;
            panelLegend.Children.Clear();
            double thickness = BarsWidth / Math.Max(1, groups.Count * series.Count);
            plotter.AddLineGraph(new RawDataSource(new[] { new Point(0.5, 0), new Point(groups.Count + 0.5, 0) }), Colors.Black, 1);
            for (int g = 0; g < groups.Count; g++)
            {
                panelLegend.Children.Add(new TextBlock { Text = (g + 1) + ": " + groups[g], Margin = new Thickness(0, 0, 15, 0) });
            }
            for (int s = 0; s < series.Count; s++)
            {
                var color = ColorTables.DetectorColors[s % ColorTables.DetectorColors.Length].DrawingColor2MediaColor();
                panelLegend.Children.Add(new TextBlock { Text = "■ " + series[s], Foreground = new SolidColorBrush(color), Margin = new Thickness(0, 0, 15, 0) });
                foreach (var item in rq.Items.Where(i => (bySample ? i.DetectorName : i.SampleId) == series[s]))
                {
                    double x = groups.IndexOf(bySample ? item.SampleId : item.DetectorName) + 1 - 0.4 + (s + 0.5) * 0.8 / series.Count;
                    double y = scale(item.Rq);
                    if (double.IsNaN(y))
                    {
                        continue;
                    }
                    plotter.AddLineGraph(new RawDataSource(new[] { new Point(x, 0), new Point(x, y) }), color, thickness);
                    plotter.AddLineGraph(new RawDataSource(new[] { new Point(x, scale(item.RqMin)), new Point(x, scale(item.RqMax)) }), Colors.Black, 1);
                }
            }
            plotter.FitToView();
        }
    }
}
