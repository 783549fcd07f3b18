/*
 * Redraws the RQ bars whenever RqResult is set. Each row's bar and range line are kept in a
 * dictionary, so rows can be shown or hidden one by one. Bars are vertical lines whose stroke
 * thickness is recomputed in pixels whenever the viewport changes, so they keep their share of the
 * group while zooming. The plotter's zoom events are passed on as this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The RQ bar chart: a group of bars per sample (named below it), one bar per target in the
    /// target's colour (the legend), each with its RQ min-max range; rows without an RQ have no bar.
    /// </summary>
    public partial class AnalysisRelativeControl : UserControl, IDisposable
    {
        /// <summary>
        /// Part of one X unit that all the bars of a sample take together, centred on the sample's
        /// position.
        /// </summary>
        private const double GroupWidth = 0.8;
        /// <summary>
        /// Half the width of the caps at RQ min and RQ max, in X units.
        /// </summary>
        private const double CapWidth = 0.08;
        /// <summary>
        /// For each row, index 0 holds the bar and index 1 its range line; only index 0 has its
        /// thickness updated.
        /// </summary>
        private readonly Dictionary<RqAnalysisResultTableViewModel, LineGraph[]> bars = new Dictionary<RqAnalysisResultTableViewModel, LineGraph[]>();
        private RqResultViewModel rqResult;
        /// <summary>
        /// X units per bar: GroupWidth divided by the number of targets, set in Draw.
        /// </summary>
        private double barWidth;

        public AnalysisRelativeControl()
        {
            InitializeComponent();
            plotter.ShowNegative = true;
            plotter.OnZoomIn += (s, e) => OnZoomIn?.Invoke(this, e);
            plotter.OnZoomOut += (s, e) => OnZoomOut?.Invoke(this, e);
            plotter.Viewport.PropertyChanged += (s, e) => UpdateBarThickness();
        }

        public event EventHandler OnZoomIn;
        public event EventHandler OnZoomOut;

        public RqResultViewModel RqResult
        {
            get { return rqResult; }
            set
            {
                rqResult = value;
                Draw();
            }
        }

        /// <summary>Shows the bars of the given rows only; none given shows all.</summary>
        public void ShowHiddenBarChart(IList<RqAnalysisResultTableViewModel> items)
        {
            foreach (var bar in bars)
            {
                // Hidden rows are collapsed, not removed, so bringing them back needs no redraw.
                var visibility = items == null || items.Count == 0 || items.Contains(bar.Key) ? Visibility.Visible : Visibility.Collapsed;
                foreach (var line in bar.Value)
                {
                    line.Visibility = visibility;
                }
            }
        }

        public void Dispose()
        {
            bars.Clear();
            plotter.Children.Clear();
            rqResult = null;
        }

        private void Draw()
        {
            bars.Clear();
            // Only line graphs and the sample-name containers are removed; the plotter's other
            // children stay.
            foreach (var child in plotter.Children.Where(c => c is LineGraph || c is ViewportUIContainer).ToList())
            {
                plotter.Children.Remove(child);
            }
            if (rqResult == null || rqResult.Items.Count == 0)
            {
                return;
            }
            var samples = rqResult.SampleIds;
            var targets = rqResult.DetectorNames;
            barWidth = GroupWidth / targets.Count;
            // The frame's height comes from the highest finite RQ or RQ max, or from 1 when none
            // is finite.
            double top = rqResult.Items.Select(i => Math.Max(i.Rq, i.RqMax)).Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).DefaultIfEmpty(1).Max();
            // A transparent frame keeps room below the bars for the sample names when the chart fits.
            plotter.AddLineGraph(new RawDataSource(new[] { new Point(0.4, -top * 0.12), new Point(samples.Count + 0.6, top * 1.05) }), Colors.Transparent);
            for (int s = 0; s < samples.Count; s++)
            {
                plotter.Children.Add(new ViewportUIContainer
                {
                    Position = new Point(s + 1, 0),
                    Content = new TextBlock { Text = samples[s], Margin = new Thickness(0, 24, 0, 0) },
                });
            }
            var named = new HashSet<string>();
            foreach (var item in rqResult.Items.Where(i => !double.IsNaN(i.Rq) && !double.IsInfinity(i.Rq)))
            {
                int t = targets.IndexOf(item.DetectorName);
                // Bars sit side by side within their group; e.g. with 2 targets barWidth is 0.4,
                // so for sample 3 the first target is at 3 − 0.4 + 0.2 = 2.8 and the second at
                // 3.2.
                double x = samples.IndexOf(item.SampleId) + 1 - GroupWidth / 2 + barWidth * (t + 0.5);
                Color color = ColorTables.DetectorColors[t % ColorTables.DetectorColors.Length].DrawingColor2MediaColor();
                // HashSet.Add is true only the first time, so each target name goes to the legend
                // once.
                var bar = plotter.AddLineGraph(new RawDataSource(new[] { new Point(x, 0), new Point(x, item.Rq) }), color, 1, named.Add(item.DetectorName) ? item.DetectorName : null);
                bar.ToolTip = I18nHelper.GetMessage("Rq.BarToolTipA", item.DetectorName, item.SampleId, item.Rq.ToString("0.000"), item.RqMin.ToString("0.000"), item.RqMax.ToString("0.000"));
                var range = new[]
                {
                    new Point(x - CapWidth, item.RqMin), new Point(x + CapWidth, item.RqMin), new Point(double.NaN, 0),
                    new Point(x, item.RqMin), new Point(x, item.RqMax), new Point(double.NaN, 0),
                    new Point(x - CapWidth, item.RqMax), new Point(x + CapWidth, item.RqMax),
                };
                bars[item] = new[] { bar, plotter.AddLineGraph(new RawDataSource(range), Colors.Black, 1) };
            }
            plotter.FitToView();
            // The thickness is set after FitToView so that it uses the fitted visible width.
            UpdateBarThickness();
        }

        /// <summary>A bar is a line as thick as its share of the group, in pixels at the current scale.</summary>
        private void UpdateBarThickness()
        {
            // Converts X units to pixels; e.g. barWidth 0.4 on a 500-pixel viewport showing 4
            // units gives 0.4 × 0.9 × 125 = 45. The 0.9 leaves a gap between bars, and the
            // thickness never drops below 1.
            double thickness = barWidth * 0.9 * plotter.Viewport.ActualWidth / plotter.Viewport.Visible.Width;
            foreach (var bar in bars.Values)
            {
                bar[0].StrokeThickness = Math.Max(1, thickness);
            }
        }
    }
}
