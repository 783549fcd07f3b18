/*
 * Shows one target's SNP points at a time and holds the selection as a set of well indexes that
 * survives a change of target. Setting ExperimentVM fills the target and cycle boxes and draws.
 * After that, every change of target, selection, call or cycle clears the plot and redraws it from
 * the experiment's current results. On bdPlot, the press records a screen point, the move redraws
 * the rectangle from an observable point list, and the release picks points and raises
 * OnPointSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The allelic discrimination plot of an SNP experiment: per target, each well's allele 1
    /// value (X) against its allele 2 value (Y), coloured by its call. A click picks the nearest
    /// point, a drag the points in its rectangle (Ctrl adds to the selection); the context menu
    /// calls the selected wells by hand or gives them back to the automatic call; the cycle box
    /// analyses again at another cycle.
    /// </summary>
    public partial class AnalysisSNPControl : UserControl, IDisposable
    {
        /// <summary>
        /// Largest distance in pixels from a click to a point that still picks it.
        /// </summary>
        private const double PickDistance = 8;
        /// <summary>
        /// A release closer than this many pixels to the press counts as a click; a farther one
        /// counts as a drag.
        /// </summary>
        private const double DragDistance = 4;
        /// <summary>
        /// Sets the legend order; the first four are also the call menu's choices.
        /// </summary>
        private static readonly SnpGenotype[] Genotypes = { SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型2, SnpGenotype.杂合突变型, SnpGenotype.无效结果, SnpGenotype.NTC };

        private readonly HashSet<int> selected = new HashSet<int>();
        /// <summary>
        /// Corners of the drag rectangle in data coordinates; it stays empty when no drag is in
        /// progress.
        /// </summary>
        private readonly ObservableCollection<Point> dragFrame = new ObservableCollection<Point>();
        /// <summary>
        /// Draw clears every plot child, so Draw adds this source back at its end.
        /// </summary>
        private readonly EnumerableDataSource<Point> dragFrameSource;
        private readonly MenuItem callMenu;
        private ExperimentViewModel experimentVM;
        private IList<WellViewModel> selectedWell;
        /// <summary>
        /// The screen point of the press; while it is null, the move and release handlers do
        /// nothing.
        /// </summary>
        private Point? dragStart;

        public AnalysisSNPControl()
        {
            InitializeComponent();
            txtTarget.Text = I18nHelper.GetMessage("Graph.TargetLabel");
            txtCycle.Text = I18nHelper.GetMessage("Analysis.Snp.Cycle");
            btnReAnalyze.Content = I18nHelper.GetMessage("Analysis.Snp.ReAnalyze");
            plotter.LegendVisible = false;
            dragFrameSource = new EnumerableDataSource<Point>(dragFrame);
            dragFrameSource.SetXMapping(p => p.X);
            dragFrameSource.SetYMapping(p => p.Y);
            plotter.OnZoomIn += (s, e) => OnZoomIn?.Invoke(this, e);
            plotter.OnZoomOut += (s, e) => OnZoomOut?.Invoke(this, e);
            foreach (var genotype in Genotypes)
            {
                pnlLegend.Children.Add(new Ellipse { Width = 9, Height = 9, Fill = new SolidColorBrush(UIColorTables.Genotype.Of(genotype)), Margin = new Thickness(6, 0, 3, 0) });
                pnlLegend.Children.Add(new TextBlock { Text = genotype.GetEnumText() });
            }

            callMenu = new MenuItem { Header = I18nHelper.GetMessage("Analysis.Snp.CallAs") };
            foreach (var genotype in Genotypes.Take(4))
            {
                var item = new MenuItem { Header = genotype.GetEnumText() };
                item.Click += (s, e) => SetCall(genotype);
                callMenu.Items.Add(item);
            }
            var auto = new MenuItem { Header = I18nHelper.GetMessage("Analysis.Snp.AutoCall") };
            auto.Click += (s, e) => SetCall(null);
            callMenu.Items.Add(auto);
            // Both items are inserted at index 0, so the call menu ends up first and the separator
            // below it.
            plotter.CoustomContextMenu.Items.Insert(0, new Separator());
            plotter.CoustomContextMenu.Items.Insert(0, callMenu);
            // The call menu is enabled only if the target shown when the menu opens has selected
            // points.
            plotter.CoustomContextMenu.Opened += (s, e) => callMenu.IsEnabled = SelectedResults().Count > 0;
        }

        public event EventHandler<EventArgs> OnZoomIn;

        public event EventHandler<EventArgs> OnZoomOut;

        /// <summary>Raised after the results were analysed again at another cycle.</summary>
        public event EventHandler<EventArgs> OnCycleChangedReAnalysised;

        /// <summary>Raised when the user picks points: the results of the picked points (none for a click beside them).</summary>
        public event EventHandler<AddedEventArgs<SnpWdResult>> OnPointSelectionChanged;

        /// <summary>Raised after wells were called by hand or given back to the automatic call.</summary>
        public event EventHandler<EventArgs> OnIsManualChanged;

        /// <summary>Setting it lists the targets with results and draws the chosen one.</summary>
        public ExperimentViewModel ExperimentVM
        {
            get { return experimentVM; }
            set
            {
                experimentVM = value;
                // The previously chosen target is kept if the new experiment has results for it;
                // otherwise the first target is chosen, or none when there are no results.
                var previous = cmbDetector.SelectedItem as string;
                var names = Results.Select(r => r.DetectorName).Distinct().ToList();
                cmbDetector.ItemsSource = names;
                cmbDetector.SelectedItem = names.Contains(previous) ? previous : names.FirstOrDefault();
                udCycle.Value = Experiment.Analysis.Setting.SnpSetting.Cycle;
                Draw();
            }
        }

        /// <summary>The wells whose points stand out (the others are faded); all or none stand out alike.</summary>
        public IList<WellViewModel> SelectedWell
        {
            get { return selectedWell; }
            set
            {
                selectedWell = value;
                selected.Clear();
                // A null list leaves the selection empty.
                if (value != null)
                {
                    selected.UnionWith(value.Select(w => w.WellIndex));
                }
                Draw();
            }
        }

        private Experiment Experiment
        {
            get { return experimentVM?.Experiment; }
        }

        private IEnumerable<SnpWdResult> Results
        {
            get { return Experiment == null ? Enumerable.Empty<SnpWdResult>() : Experiment.Analysis.Result.SnpResult.WdResults; }
        }

        /// <summary>The chosen target's results.</summary>
        private List<SnpWdResult> Shown
        {
            get
            {
                var name = cmbDetector.SelectedItem as string;
                return Results.Where(r => r.DetectorName == name).ToList();
            }
        }

        private List<SnpWdResult> SelectedResults()
        {
            return Shown.Where(r => selected.Contains(r.WellIndex)).ToList();
        }

        private void Draw()
        {
            plotter.Children.Clear();
            var shown = Shown;
            var detector = Experiment?.Detector_Collection.FirstOrDefault(d => d.Name == cmbDetector.SelectedItem as string);
            txtAxes.Text = detector == null || detector.Assays.Count < 2 ? ""
                : I18nHelper.GetMessage("Analysis.Snp.Axes", detector.Assays[0].DyeName, detector.Assays[1].DyeName);
            // The origin is always in view, so the calls are seen against zero.
            plotter.AddLineGraph(new RawDataSource(new[] { new Point(0, 0) }), Colors.Transparent);
            // partial is true only when the shown points are split between selected and
            // unselected; it controls both the faded fill and the thicker outline.
            bool partial = shown.Any(r => selected.Contains(r.WellIndex)) && shown.Any(r => !selected.Contains(r.WellIndex));
            // There is one series per genotype and faded state; e.g. selected and unselected wells
            // with the same call form two series of the same colour.
            foreach (var group in shown.GroupBy(r => new { r.Genotype, Faded = partial && !selected.Contains(r.WellIndex) }))
            {
                Color color = UIColorTables.Genotype.Of(group.Key.Genotype);
                // Faded points keep their colour at alpha 70 of 255 and get a light grey outline;
                // the selected points in a partial selection get a 2-pixel black outline.
                var marker = new CirclePointMarker
                {
                    Size = 9,
                    Fill = new SolidColorBrush(group.Key.Faded ? Color.FromArgb(70, color.R, color.G, color.B) : color),
                    Pen = new Pen(group.Key.Faded ? Brushes.LightGray : Brushes.Black, partial && !group.Key.Faded ? 2 : 1),
                };
                var points = group.Select(r => new Point(r.Data[0], r.Data[1])).ToArray();
                plotter.AddLineGraph(new RawDataSource(points), new Pen(Brushes.Transparent, 0), marker, null);
            }
            // The fit runs before the drag frame is added, so the frame's points take no part in
            // it.
            plotter.FitToView();
            plotter.AddLineGraph(dragFrameSource, Colors.DimGray, 1);
        }

        private void SetCall(SnpGenotype? genotype)
        {
            // Only the selected points of the target now shown are changed.
            var results = SelectedResults();
            if (results.Count == 0)
            {
                return;
            }
            SnpAnalyzer.SetCall(Experiment, results, genotype);
            Draw();
            OnIsManualChanged?.Invoke(this, EventArgs.Empty);
        }

        private void btnReAnalyze_Click(object sender, RoutedEventArgs e)
        {
            if (Experiment == null)
            {
                return;
            }
            // An empty cycle box analyses at cycle 0.
            SnpAnalyzer.Analyze(Experiment, udCycle.Value ?? 0);
            Draw();
            OnCycleChangedReAnalysised?.Invoke(this, EventArgs.Empty);
        }

        private void cmbDetector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Draw();
        }

        private void bdPlot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point at = e.GetPosition(plotter.Viewport);
            // A press outside the viewport area, e.g. on an axis, starts no drag and is left
            // unhandled.
            if (Experiment == null || at.X < 0 || at.Y < 0 || at.X > plotter.Viewport.ActualWidth || at.Y > plotter.Viewport.ActualHeight)
            {
                return;
            }
            dragStart = at;
            // Capturing the mouse keeps the move and release events coming even after the pointer
            // leaves the border.
            bdPlot.CaptureMouse();
            e.Handled = true;
        }

        private void bdPlot_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null)
            {
                return;
            }
            var transform = plotter.Viewport.Transform;
            // Both corners are converted to data coordinates, so the frame is drawn where the
            // pointer was on the plot.
            Point a = dragStart.Value.ScreenToData(transform), b = e.GetPosition(plotter.Viewport).ScreenToData(transform);
            dragFrame.Clear();
            // The fifth point repeats the first and closes the rectangle.
            foreach (var p in new[] { a, new Point(b.X, a.Y), b, new Point(a.X, b.Y), a })
            {
                dragFrame.Add(p);
            }
        }

        private void bdPlot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragStart == null)
            {
                return;
            }
            Point start = dragStart.Value, end = e.GetPosition(plotter.Viewport);
            dragStart = null;
            dragFrame.Clear();
            bdPlot.ReleaseMouseCapture();
            var transform = plotter.Viewport.Transform;
            var shown = Shown;
            List<SnpWdResult> picked;
            if ((end - start).Length < DragDistance)
            {
                // A click picks at most one result, the nearest in screen pixels; e.g. points 3
                // and 6 pixels away pick the one at 3, and none within 8 picks nothing.
                picked = shown.Select(r => new { r, d = (new Point(r.Data[0], r.Data[1]).DataToScreen(transform) - end).Length })
                    .Where(x => x.d <= PickDistance).OrderBy(x => x.d).Take(1).Select(x => x.r).ToList();
            }
            else
            {
                // Rect takes its corners in any order, so dragging in any direction gives the same
                // rectangle; points are tested in screen space.
                var frame = new Rect(start, end);
                picked = shown.Where(r => frame.Contains(new Point(r.Data[0], r.Data[1]).DataToScreen(transform))).ToList();
            }
            // Without Ctrl the pick replaces the whole selection, including wells selected under
            // other targets.
            bool add = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (!add)
            {
                selected.Clear();
            }
            selected.UnionWith(picked.Select(r => r.WellIndex));
            Draw();
            // The event carries every selected result of the shown target, not only the ones just
            // picked.
            OnPointSelectionChanged?.Invoke(this, new AddedEventArgs<SnpWdResult>(SelectedResults()));
            e.Handled = true;
        }

        public void Dispose()
        {
            plotter.Children.Clear();
        }
    }
}
