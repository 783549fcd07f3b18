/*
 * Draws the SNP results of all targets together as scatter points grouped by genotype. The legend
 * gets a line naming the axes and one entry per genotype. UpdateView clears both the plot and the
 * legend first, so it can be called again after the results change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// The allelic discrimination plot: each well's allele 1 value (X) against its allele 2 value
    /// (Y), coloured by its call, with the calls named below.
    /// </summary>
    public partial class ReportSnpGraphControl : UserControl
    {
        public ReportSnpGraphControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView()
        {
            Helper.RemoveLineAndPointsFromGrahp(plotter);
            panelLegend.Children.Clear();
            panelLegend.Children.Add(new TextBlock { Margin = new Thickness(0, 0, 20, 0),
                Text = "X: " + I18nHelper.GetMessage("SetupView.Target.Allele1") + "   Y: " + I18nHelper.GetMessage("SetupView.Target.Allele2") });
            // Ordering by genotype keeps the series and their legend entries in the same order on
            // every call.
            foreach (var group in ExperimentViewModel.Experiment.Analysis.Result.SnpResult.WdResults.GroupBy(r => r.Genotype).OrderBy(g => g.Key))
            {
                var brush = new SolidColorBrush(UIColorTables.Genotype.Of(group.Key));
                // Each result needs at least two Data values: Data[0] becomes X and Data[1]
                // becomes Y.
                var points = group.Select(r => new Point(r.Data[0], r.Data[1])).ToList();
                // The transparent pen of width 0 hides the connecting line, which leaves only the
                // circle markers.
                plotter.AddLineGraph(new RawDataSource(points), new Pen(Brushes.Transparent, 0), new CirclePointMarker { Size = 8, Fill = brush, Pen = new Pen(brush, 1) }, null);
                panelLegend.Children.Add(new TextBlock { Text = "● " + group.Key.GetEnumText(), Foreground = brush, Margin = new Thickness(0, 0, 20, 0) });
            }
            plotter.FitToView();
        }
    }
}
