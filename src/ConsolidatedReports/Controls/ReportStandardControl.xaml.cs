/*
 * Goes through each standard result with more than one valid standard, finds its assay, collects
 * its standard points, plots them against log10 quantity and draws the fitted line across them.
 * Colours are taken from the detector colour table in the order curves are actually drawn. Each
 * curve's text line below uses the same brush. A curve whose assay is not found, or which leaves
 * no positive points, is skipped without using up a colour.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Each standard curve with more than one valid standard: its standards (Ct against log10 of
    /// the known quantity; the imported standards when the assay has them, else the plate's) and
    /// the fitted line, one colour per curve, with slope, intercept, R² and efficiency below.
    /// </summary>
    public partial class ReportStandardControl : UserControl
    {
        public ReportStandardControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public void UpdateView()
        {
            var exp = ExperimentViewModel.Experiment;
            var result = exp.Analysis.Result;
            var imported = exp.Analysis.Setting.StdCurveSetting.ImportedSetting;
            int wellCount = exp.GetWellCount();
            Helper.RemoveLineAndPointsFromGrahp(plotter);
            panelResults.Children.Clear();
            int curveIndex = 0;
            foreach (var std in result.StandardResults.Where(s => s.NumberOfValidStandard > 1))
            {
                // The assay must match the result's target name, channel index and assay name
                // together.
                var assay = exp.Detector_Collection.Where(d => d.Name == std.DetectorName).SelectMany(d => d.Assays)
                    .FirstOrDefault(a => a.ChannelIndex == std.ChannelIndex && a.Name == std.AssayName);
                if (assay == null)
                {
                    continue;
                }
                // Results whose well index lies past the plate's wells are the imported standards.
                // Subtracting the well count gives the imported curve's position; e.g. with 96
                // wells, index 98 reads imported entry 2.
                var standards = result.ExWcResults.Where(r => exp.GetAssay(r.WellIndex, r.ChannelIndex) == assay)
                    .Select(r => new Point(imported.GetImportedStdCurve(r.WellIndex - wellCount).Concentration, r.Ct)).ToList();
                if (standards.Count == 0)
                {
                    // Without imported points, the plate's non-omitted wells whose task for this
                    // assay is Standard give points from their known concentration and their Ct.
                    standards = (from well in exp.Plate.Wells
                                 where !well.Omit
                                 let task = well.FindAssayTask(assay)
                                 where task != null && task.TaskType == AssayTaskType.Standard
                                 let r = result.GetWcResult(well.WellIndex, assay.ChannelIndex)
                                 where r != null
                                 select new Point(task.KnownConcentration, r.Ct)).ToList();
                }
                // Log10 needs a positive quantity, and a Ct of 0 or less is dropped as well; e.g.
                // 1000 copies at Ct 24 becomes (3, 24).
                var points = standards.Where(p => p.X > 0 && p.Y > 0).Select(p => new Point(System.Math.Log10(p.X), p.Y)).ToList();
                if (points.Count == 0)
                {
                    continue;
                }
                var color = ColorTables.DetectorColors[curveIndex++ % ColorTables.DetectorColors.Length].DrawingColor2MediaColor();
                var brush = new SolidColorBrush(color);
                plotter.AddLineGraph(new RawDataSource(points), new Pen(Brushes.Transparent, 0), new CirclePointMarker { Size = 7, Fill = brush, Pen = new Pen(brush, 1) }, null);
                double x0 = points.Min(p => p.X), x1 = points.Max(p => p.X);
                // The line spans only the smallest to the largest log quantity, with Ct = Slop × x
                // + Intercept at each end.
                plotter.AddLineGraph(new RawDataSource(new[] { new Point(x0, std.Slop * x0 + std.Intercept), new Point(x1, std.Slop * x1 + std.Intercept) }), color, 1);
                panelResults.Children.Add(new TextBlock
                {
                    Foreground = brush,
                    Text = I18nHelper.GetMessage("ConsolidatedReport.StandardCurveE", std.DetectorName + " (" + assay.DyeName + ")", std.Slop, std.Intercept, std.R2, std.Efficiency)
                });
            }
            plotter.FitToView();
        }
    }
}
