/*
 * Each curve has its own observable point list, bound through a data source to a line on the
 * chart, so adding or removing points redraws that line. The graphs list and the points map are
 * filled together by CreateGraphs and cleared together by RemoveGraphs. UpdateGraph builds the
 * curves lazily from ExperimentViewModel's plate, trims each point list, then appends points from
 * the readings. ExperimentViewModel must be set first, or updates do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The live amplification curves of a run: one curve per well and assay of the plate, its
    /// points the assay's channel in RawFlrDataList's readings outside melt stages (X: 1, 2, ...).
    /// The page fills RawFlrDataList and calls UpdateGraph; setting RawFlrDataList redraws all.
    /// </summary>
    public partial class RunningFlrControl : UserControl
    {
        /// <summary>
        /// Kept in step with points: every curve here has its point list there.
        /// </summary>
        private readonly List<FlrGraphModel> graphs = new List<FlrGraphModel>();
        private readonly Dictionary<FlrGraphModel, ObservableCollection<Point>> points = new Dictionary<FlrGraphModel, ObservableCollection<Point>>();
        /// <summary>
        /// Never null, because the setter turns null into an empty collection.
        /// </summary>
        private ObservableCollection<RawFlrData> rawFlrDataList = new ObservableCollection<RawFlrData>();
        private GraphColorDisplayType graphColorDisplayType;
        /// <summary>
        /// The last predicate from ShowHiddenGraphs. It is not reset by RemoveGraphs, so curves
        /// rebuilt for a new reading list keep it.
        /// </summary>
        private Func<FlrGraphModel, bool> filter;

        public RunningFlrControl()
        {
            InitializeComponent();
            // X values are reading numbers (1, 2, ...), so the axis shows integers.
            chart.HorizontalAxis = new HorizontalIntegerAxis();
        }

        public event EventHandler OnZoomIn
        {
            add { chart.OnZoomIn += value; }
            remove { chart.OnZoomIn -= value; }
        }

        public event EventHandler OnZoomOut
        {
            add { chart.OnZoomOut += value; }
            remove { chart.OnZoomOut -= value; }
        }

        /// <summary>The chart menu's raw / calibrated switch.</summary>
        public event EventHandler ShowRawData
        {
            add { chart.ShowRawData += value; }
            remove { chart.ShowRawData -= value; }
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        public IList<WellViewModel> SelectedWell { get; set; }

        /// <summary>The curves shown until ShowHiddenGraphs gives others (null: all).</summary>
        public Func<FlrGraphModel, bool> DefalutGrahpFilter { get; set; }

        /// <summary>A curve under the mouse tells its well, sample and target.</summary>
        public bool ShowTooltip { get; set; }

        public ObservableCollection<RawFlrData> RawFlrDataList
        {
            get { return rawFlrDataList; }
            set
            {
                rawFlrDataList = value ?? new ObservableCollection<RawFlrData>();
                // Dropping the curves makes UpdateGraph(0) rebuild them from the plate and fill
                // them from every reading of the new list.
                RemoveGraphs();
                UpdateGraph(0);
            }
        }

        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return graphColorDisplayType; }
            set
            {
                graphColorDisplayType = value;
                // Existing curves switch now; curves made later copy the field in CreateGraphs.
                foreach (var graph in graphs)
                {
                    graph.GraphColorDisplayType = value;
                }
            }
        }

        /// <summary>
        /// Brings the curves up to RawFlrDataList: each curve keeps its points of the readings before
        /// start and takes the rest anew. Without curves they are made from the plate first.
        /// </summary>
        public void UpdateGraph(int start)
        {
            // Without an experiment there is no plate or program; the readings stay for a later
            // call.
            if (ExperimentViewModel == null)
            {
                return;
            }
            if (graphs.Count == 0)
            {
                CreateGraphs();
            }
            var experiment = ExperimentViewModel.Experiment;
            // Uses the run's own program when RunInfo has one, and otherwise Run_Program.
            var stages = (experiment.RunInfo.Program ?? experiment.Run_Program).Stages;
            // A reading counts unless its stage is a melt stage; a stage index past the last stage
            // also counts.
            Func<RawFlrData, bool> amplification = r => r.StageIndex >= stages.Count || stages[r.StageIndex].StageType != RunStageType.MeltStage;
            var readings = rawFlrDataList.Where(amplification).ToList();
            // Example: there are 5 readings, the third in a melt stage, and start is 4. Then
            // readings holds 4 entries and kept is 3, so each line keeps 3 points and gains X = 4
            // from readings[3].
            int kept = rawFlrDataList.Take(start).Count(amplification);
            foreach (var graph in graphs)
            {
                var line = points[graph];
                // Trims from the end down to kept. This also shortens a line that is longer than
                // the current readings.
                while (line.Count > kept)
                {
                    line.RemoveAt(line.Count - 1);
                }
                int channel = graph.Assay.ChannelIndex, well = graph.WellInfo.WellIndex;
                // Starting at line.Count appends only the missing points.
                for (int i = line.Count; i < readings.Count; i++)
                {
                    var values = readings[i].Intensities;
                    // Intensities is indexed by channel, then well. A channel or well out of range
                    // gives NaN instead of throwing.
                    line.Add(new Point(i + 1, channel < values.Length && well < values[channel].Length ? values[channel][well] : double.NaN));
                }
            }
            chart.FitToView();
        }

        /// <summary>Drops the curves and the readings (a new run).</summary>
        public void ClearOldData()
        {
            RemoveGraphs();
            rawFlrDataList.Clear();
        }

        public void SetMaxScale()
        {
            chart.FitToView();
        }

        /// <summary>Shows the curves the predicate accepts and hides the others.</summary>
        public void ShowHiddenGraphs(Func<FlrGraphModel, bool> predicate)
        {
            // Stored so that curves created later follow the same predicate.
            filter = predicate;
            foreach (var graph in graphs)
            {
                graph.LineGraph.Visibility = predicate == null || predicate(graph) ? Visibility.Visible : Visibility.Collapsed;
            }
            chart.FitToView();
        }

        /// <summary>Draws the well's curves thick (none for null).</summary>
        public void HighlightGraph(WellViewModel well)
        {
            foreach (var graph in graphs)
            {
                // Matching on WellIndex thickens every assay curve of that well.
                graph.LineGraph.StrokeThickness = well != null && graph.WellInfo.WellIndex == well.WellIndex ? 3 : 1;
            }
        }

        private void CreateGraphs()
        {
            var wells = ExperimentViewModel.PlateSettingViewModel.Wells;
            foreach (var well in ExperimentViewModel.Experiment.Plate.Wells)
            {
                // The plate-setting well with the same index supplies the color, name and sample
                // of the curve.
                var wellInfo = wells.GetWellByIndex(well.WellIndex);
                // Distinct gives one curve per assay in each well, even when several tasks share
                // an assay.
                foreach (var assay in well.FindAssayTasks(t => t.Assay != null).Select(t => t.Assay).Distinct())
                {
                    var line = new ObservableCollection<Point>();
                    var data = new EnumerableDataSource<Point>(line);
                    data.SetXMapping(p => p.X);
                    data.SetYMapping(p => p.Y);
                    var graph = new FlrGraphModel { LineGraph = chart.AddLineGraph(data, wellInfo.WellColor, 1), WellInfo = wellInfo, Assay = assay };
                    graph.GraphColorDisplayType = graphColorDisplayType;
                    // The predicate from ShowHiddenGraphs takes precedence over
                    // DefalutGrahpFilter; when both are null, the curve is shown.
                    var show = filter ?? DefalutGrahpFilter;
                    graph.LineGraph.Visibility = show == null || show(graph) ? Visibility.Visible : Visibility.Collapsed;
                    if (ShowTooltip)
                    {
                        // The tooltip is set only at creation, so changing ShowTooltip affects
                        // only curves built afterwards.
                        graph.LineGraph.ToolTip = wellInfo.WellName + "  " + wellInfo.SampleName + "  " + graph.GetWellTargetInfoString();
                    }
                    graphs.Add(graph);
                    points[graph] = line;
                }
            }
        }

        private void RemoveGraphs()
        {
            foreach (var graph in graphs)
            {
                // Removing each line from the chart's children takes the curve off the plot before
                // the lists are cleared.
                chart.Children.Remove(graph.LineGraph);
            }
            graphs.Clear();
            points.Clear();
        }
    }
}
