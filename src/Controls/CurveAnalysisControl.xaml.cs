/*
 * Plots amplification curves with DynamicDataDisplay. ShowGraph builds one line graph and data
 * source for each channel and well that has a target on that channel, and keeps them in the
 * parallel lists graphs and sources. It then filters the curves, places the threshold and fits the
 * view. The filter properties only toggle the visibility of existing lines through ApplyFilter, so
 * they can be set before or after ShowGraph. The log choice swaps the Y mapping of each stored
 * source instead of rebuilding the curves. The threshold is a Thumb inside a viewport container;
 * UpdateThreshold recomputes its visibility, colour and position whenever the threshold, the
 * assay, the axis or the viewport changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The amplification plot: a curve per well and assay against the cycle, on a linear or log
    /// fluorescence axis (GraphTypes, chosen through ComboBox_SelectionChanged), filtered by the
    /// chosen target and wells. In target mode (showHiddenContainerContent) a target that comes down
    /// to one assay shows its threshold as a line; dragging it raises OnThresholdChanged.
    /// </summary>
    public partial class CurveAnalysisControl : UserControl, IDisposable
    {
        /// <summary>
        /// graphs and sources are filled together in ShowGraph and cleared together; sources are
        /// kept so the log switch can remap Y on each of them.
        /// </summary>
        private readonly List<FlrGraphModel> graphs = new List<FlrGraphModel>();
        private readonly List<EnumerableDataSource<SingleFlrLine>> sources = new List<EnumerableDataSource<SingleFlrLine>>();
        /// <summary>
        /// thumb is the draggable handle; thresholdLine positions it in data coordinates and starts
        /// hidden until UpdateThreshold shows it.
        /// </summary>
        private readonly Thumb thumb;
        private readonly ViewportUIContainer thresholdLine;
        private TargetSelectItem selectedItem;
        private IList<WellViewModel> selectedWell;
        private List<int> selectedImportedCurveWellIndexList;
        private GraphColorDisplayType graphColorDisplayType;
        private AnalysisSetting analysisSetting;
        private Assay thresholdAssay;
        private double threshold;
        /// <summary>
        /// This is only the caller's visibility switch; the line also needs an assay, at least one
        /// curve and a finite y.
        /// </summary>
        private bool thresholdShown = true;
        private bool isLog;
        /// <summary>
        /// Holds the threshold at DragStarted so DragCompleted can report both the old and the new
        /// value.
        /// </summary>
        private double dragStart;

        public CurveAnalysisControl()
        {
            InitializeComponent();
            // Zoom events from the plotter are raised again with this control as sender.
            plotter.OnZoomIn += (s, e) => OnZoomIn?.Invoke(this, e);
            plotter.OnZoomOut += (s, e) => OnZoomOut?.Invoke(this, e);
            thumb = new Thumb { Style = (Style)FindResource("ThresholdThumbStyle"), Background = Brushes.Red };
            thumb.DragDelta += thumb_DragDelta;
            // Fires once per drag, when it completes, not on each DragDelta; a drag that ends
            // where it began reports equal values.
            thumb.DragCompleted += (s, e) => OnThresholdChanged?.Invoke(this, new ChangedEventArgs<double>(dragStart, threshold));
            thumb.DragStarted += (s, e) => dragStart = threshold;
            thresholdLine = new ViewportUIContainer { Content = thumb, Visibility = Visibility.Hidden };
            plotter.Children.Add(thresholdLine);
            // Any viewport change (pan, zoom, fit) recentres the thumb horizontally, since its X
            // is the middle of the visible range.
            plotter.Viewport.PropertyChanged += (s, e) => UpdateThreshold();
        }

        public event EventHandler OnZoomIn;
        public event EventHandler OnZoomOut;
        public event EventHandler<ChangedEventArgs<double>> OnThresholdChanged;

        /// <summary>The fluorescence axis choices, linear (index 0) and log (index 1).</summary>
        public static IList<string> GraphTypes
        {
            // A new array is built on each read, so the messages are looked up again every time.
            get { return new[] { I18nHelper.GetMessage("Analysis.GraphType.Linear"), I18nHelper.GetMessage("Analysis.GraphType.Log") }; }
        }

        /// <summary>The wells the curves belong to.</summary>
        public PlateViewModel WellList { get; set; }

        public AnalysisSetting AnalysisSetting
        {
            get { return analysisSetting; }
            set
            {
                analysisSetting = value;
                // ReadThreshold needs thresholdAssay, so a new setting moves the line only after
                // showHiddenContainerContent has chosen an assay.
                ReadThreshold();
            }
        }

        public TargetSelectItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                ApplyFilter();
            }
        }

        public IList<WellViewModel> SelectedWell
        {
            get { return selectedWell; }
            set
            {
                selectedWell = value;
                ApplyFilter();
            }
        }

        /// <summary>The imported standards shown (null: all).</summary>
        public List<int> SelectedImportedCurveWellIndexList
        {
            get { return selectedImportedCurveWellIndexList; }
            set
            {
                selectedImportedCurveWellIndexList = value;
                ApplyFilter();
            }
        }

        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return graphColorDisplayType; }
            set
            {
                graphColorDisplayType = value;
                // The value is also stored so that curves added later by ShowGraph receive it.
                graphs.ForEach(g => g.GraphColorDisplayType = value);
            }
        }

        public double ThresholdValue
        {
            get { return threshold; }
            set
            {
                // There is no check here: a non-positive value on the log axis gives NaN and hides
                // the line.
                threshold = value;
                UpdateThreshold();
            }
        }

        /// <summary>
        /// Draws lines[channel, well] (null: none) of the wells holding an assay on that channel;
        /// SingleFlrLine.CycleIndex is the 0-based index of the cycle.
        /// </summary>
        public void ShowGraph(ObservableCollection<SingleFlrLine>[,] lines, AnalysisResult result)
        {
            ClearGraphs();
            for (int c = 0; c < lines.GetLength(0); c++)
            {
                for (int w = 0; w < lines.GetLength(1); w++)
                {
                    // A null entry means no curve. The well is found by the column index w, and a
                    // well with no target on channel c + 1 is skipped.
                    var well = lines[c, w] == null ? null : WellList?.GetWellByIndex(w);
                    var target = well?.GetTargetWithChannel(c + 1);
                    if (target == null)
                    {
                        continue;
                    }
                    var source = new EnumerableDataSource<SingleFlrLine>(lines[c, w]);
                    // Cycles are plotted from 1: a CycleIndex of 0 maps to x = 1.
                    source.SetXMapping(p => p.CycleIndex + 1);
                    // Y is a method that reads isLog each time it maps a point, so one source
                    // serves both axes.
                    source.SetYMapping(Y);
                    // Each curve starts gray with thickness 1; HighlightGraph later thickens it,
                    // and the display type is set right after construction.
                    var model = new FlrGraphModel
                    {
                        LineGraph = plotter.AddLineGraph(source, Colors.Gray, 1),
                        WellInfo = well,
                        Assay = target.DetectorViewModel.Assay,
                        WdAnalysisResult = result?.GetWcResult(w, c),
                    };
                    model.GraphColorDisplayType = graphColorDisplayType;
                    model.LineGraph.ToolTip = ToolTipText(model);
                    sources.Add(source);
                    graphs.Add(model);
                }
            }
            // The order matters: filter the new curves, then place the threshold (which needs
            // graphs.Count > 0), then fit.
            ApplyFilter();
            UpdateThreshold();
            plotter.FitToView();
        }

        /// <summary>Shows the curves of the item's target in the wells (all for null); fits the view when asked.</summary>
        public void ShowHiddenGraph(TargetSelectItem item, IList<WellViewModel> wells, bool fitToView)
        {
            // The fields are set directly instead of through the properties, so the filter runs
            // once rather than twice.
            selectedItem = item;
            selectedWell = wells;
            ApplyFilter();
            if (fitToView)
            {
                plotter.FitToView();
            }
        }

        /// <summary>Target mode: shows the threshold of the item's assay when it comes down to one.</summary>
        public void showHiddenContainerContent(TargetSelectItem item)
        {
            thresholdShown = true;
            // The assay is fixed here; a later AnalysisSetting re-reads the threshold for this
            // assay.
            thresholdAssay = ThresholdAssay(item);
            ReadThreshold();
        }

        public void setThresholdVisible(Visibility visibility)
        {
            thresholdShown = visibility == Visibility.Visible;
            UpdateThreshold();
        }

        /// <summary>Draws the well's curves thicker (none for null).</summary>
        public void HighlightGraph(WellViewModel well)
        {
            foreach (var model in graphs)
            {
                // Curves are matched by WellIndex; a null well sets every curve back to thickness
                // 1.
                model.LineGraph.StrokeThickness = well != null && model.WellInfo.WellIndex == well.WellIndex ? 3 : 1;
            }
        }

        public void fitToView()
        {
            plotter.FitToView();
        }

        /// <summary>The graph type combo's handler: index 1 is the log axis.</summary>
        public void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            isLog = ((ComboBox)sender).SelectedIndex == 1;
            // On the log axis intensities below 1 become negative y, for example 0.1 maps to -1,
            // so negatives must be shown.
            plotter.ShowNegative = isLog;
            // Each source is remapped in place; on the log axis non-positive intensities become
            // NaN.
            sources.ForEach(s => s.SetYMapping(Y));
            UpdateThreshold();
            plotter.FitToView();
        }

        public void Dispose()
        {
            // ClearGraphs removes the curves; Children.Clear then also removes the threshold
            // container added in the constructor.
            ClearGraphs();
            plotter.Children.Clear();
            WellList = null;
            selectedWell = null;
        }

        /// <summary>The one assay a target choice comes down to (an assay, a target or all targets with one assay); else null.</summary>
        internal static Assay ThresholdAssay(TargetSelectItem item)
        {
            // "All targets" counts the assays of every detector: two detectors with one assay each
            // give 2, so the result is null. A detector with exactly one assay gives that assay.
            var assays = item == null ? new List<Assay>() : item.IsAssay ? new List<Assay> { item.Assay }
                : item.IsDetector ? item.Detector.Assays : item.IsAll ? item.Detectors.SelectMany(d => d.Assays).ToList() : new List<Assay>();
            return assays.Count == 1 ? assays[0] : null;
        }

        private double Y(SingleFlrLine point)
        {
            // For example, intensity 1000 gives 3 on the log axis, while 0 or a negative value
            // gives NaN, which leaves a gap.
            return !isLog ? point.Intensity : point.Intensity > 0 ? Math.Log10(point.Intensity) : double.NaN;
        }

        private void ReadThreshold()
        {
            // The setting is matched by detector name and channel index. With no match or no assay
            // the previous threshold is kept, but the line is still refreshed.
            var setting = thresholdAssay == null ? null : analysisSetting?.CtSetting.AssaySettings
                .FirstOrDefault(s => s.DetectorName == thresholdAssay.Detector?.Name && s.ChannelIndex == thresholdAssay.ChannelIndex);
            if (setting != null)
            {
                threshold = setting.Threshold;
            }
            UpdateThreshold();
        }

        private void UpdateThreshold()
        {
            // For example, a threshold of 100 sits at y = 2 on the log axis.
            double y = isLog ? (threshold > 0 ? Math.Log10(threshold) : double.NaN) : threshold;
            bool shown = thresholdShown && thresholdAssay != null && graphs.Count > 0 && !double.IsNaN(y);
            thresholdLine.Visibility = shown ? Visibility.Visible : Visibility.Hidden;
            if (shown)
            {
                var visible = plotter.Viewport.Visible;
                var color = thresholdAssay.RenderSetting.BackColor;
                // A fully transparent assay colour (alpha 0) falls back to red.
                thumb.Background = color.A == 0 ? Brushes.Red : new SolidColorBrush(color.DrawingColor2MediaColor());
                // X is the middle of the visible range; Y is the threshold in plot units.
                thresholdLine.Position = new Point(visible.X + visible.Width / 2, y);
            }
        }

        private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var transform = plotter.Viewport.Transform;
            Point screen = thresholdLine.Position.DataToScreen(transform);
            // The position goes to screen coordinates, the pixel delta is added, and the result is
            // converted back; only Y is used.
            double y = new Point(screen.X, screen.Y + e.VerticalChange).ScreenToData(transform).Y;
            // On the log axis y is turned back into intensity: y = 2.5 gives about 316.
            double value = isLog ? Math.Pow(10, y) : y;
            // Non-positive values are rejected, so a linear drag below zero stays at the last
            // positive value.
            if (value > 0)
            {
                threshold = value;
                UpdateThreshold();
            }
        }

        private void ApplyFilter()
        {
            // The helper returns a predicate per graph model. Curves that fail it are collapsed,
            // not removed, so they come back when the choice changes.
            var filter = FlrGraphFilterHelper.getGraphFilterForStdCurve(selectedItem, selectedWell, selectedImportedCurveWellIndexList);
            foreach (var model in graphs)
            {
                model.LineGraph.Visibility = filter(model) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void ClearGraphs()
        {
            // Only the curves leave the plotter; the threshold container stays.
            graphs.ForEach(g => plotter.Children.Remove(g.LineGraph));
            graphs.Clear();
            sources.Clear();
        }

        private static string ToolTipText(FlrGraphModel model)
        {
            var ct = model.WdAnalysisResult;
            // Blank parts are left out. Ct is shown with two decimals only when it is positive,
            // for example 23.456 becomes "Ct: 23.46", and otherwise "Ct: -".
            return string.Join("\n", new[]
            {
                model.WellInfo.WellName, model.WellInfo.SampleName, model.WellInfo.SampleId, model.GetWellTargetInfoString(),
                "Ct: " + (ct != null && ct.Ct > 0 ? ct.Ct.ToString("0.00") : "-"),
            }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }
}
