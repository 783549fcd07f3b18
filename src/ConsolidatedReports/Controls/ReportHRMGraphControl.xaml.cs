/*
 * Plots the HRM result of each well and channel as one line graph on one of two plotters.
 * plotterFlr shows aligned data against temperature, and plotterDer shows difference data against
 * temperature. UpdateView shows one plotter and hides the other, then records the choice in IsFlr.
 * createMeltGraph then clears earlier lines and models, adds one line per HRMWcResult across every
 * assay result, and fits the view. Each line takes its well's WellColor and is paired with its
 * well, result and assay in an FlrGraphModel. ExperimentViewModel must be set before UpdateView,
 * because createMeltGraph reads it directly.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportHRMGraphControl.xaml
    /// </summary>
    public partial class ReportHRMGraphControl : UserControl
    {
        /// <summary>
        /// Set by UpdateView and read by createMeltGraph to decide which plotter gets lines.
        /// </summary>
        private bool IsFlr;
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set { _experimentViewModel = value; }
        }
        /// <summary>
        /// Rows of plate wells from the current experiment, or null when no experiment view model
        /// is set.
        /// </summary>
        private ObservableCollection<RowWellViewModel> WellList
        {
            get
            {
                if (ExperimentViewModel != null)
                {
                    return ExperimentViewModel.PlateSettingViewModel.Wells;
                }
                return null;
            }
        }
        public ReportHRMGraphControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotterDer);
            Helper.RemoveSysControlsFromGraph(plotterFlr);
        }

        /// <summary>
        /// Models for lines on plotterDer (tag 1), and on the next line for plotterFlr (tag 0);
        /// both are emptied at the start of every redraw.
        /// </summary>
        private List<FlrGraphModel> meltGraphDfDtViewModelList = new List<FlrGraphModel>();
        private List<FlrGraphModel> meltGraphFlrViewModelList = new List<FlrGraphModel>();
        private void clearAllChildGraphs()
        {
            Helper.RemoveLineAndPointsFromGrahp(plotterDer);
            Helper.RemoveLineAndPointsFromGrahp(plotterFlr);
        }

        /// <summary>
        /// The plotter made visible here is the same one createMeltGraph fills, so the hidden
        /// plotter keeps no fresh lines.
        /// </summary>
        public void UpdateView(bool isFlr)
        {
            IsFlr = isFlr;
            if (isFlr)
            {
                plotterFlr.Visibility = Visibility.Visible;
                plotterDer.Visibility = Visibility.Hidden;
            }
            else
            {

                plotterFlr.Visibility = Visibility.Hidden;
                plotterDer.Visibility = Visibility.Visible;

            }
            createMeltGraph();
        }

        private void clearOldData()
        {
            meltGraphFlrViewModelList.Clear();
            meltGraphDfDtViewModelList.Clear();

            clearAllChildGraphs();
        }

        private void createMeltGraph()
        {

            Experiment experiment = ExperimentViewModel.Experiment;
            HRMResult hrmResult = experiment.Analysis.Result.HRMResult;
            // With no HRM result this returns before clearOldData, so lines from an earlier draw
            // stay on screen.
            if (hrmResult==null)
            {
                return;
            }

            clearOldData();
            // Shared drawing routine; the plotter passed in decides whether aligned or difference
            // data is used and which model list receives the entry.
            Action<ChartPlotter> createGraph = (ChartPlotter plotter) => {
                foreach (var wd in hrmResult.AssayResults.SelectMany(x => x.HRMWcResults))
                {
                    System.Windows.Media.Color lineRGBColor = this.getLineColor(wd.WellIndex, wd.ChannelIndex);
                    if (plotter == plotterFlr)
                    {
                        // Pairs the value at each index with TempData at that index, so TempData
                        // must be at least as long as AlignedData; AlignedData {0.9, 0.5} with
                        // TempData {80, 81} gives points (80, 0.9) and (81, 0.5).
                        RawDataSource lineSource = new RawDataSource(wd.AlignedData.Select((ali, index) => new Point(wd.TempData[index], ali)).ToArray());
                        LineGraph chart = plotter.AddLineGraph(lineSource, lineRGBColor, 1);
                        chart.ZIndex = 1;
                        this.meltGraphFlrViewModelList.Add(this.createFlrGraphModel(chart, wd, 0));
                    }
                    else
                    {
                        // Results without difference data get no line and no model on the
                        // derivative plotter.
                        if (wd.DifferenceData!=null)
                        {
                            RawDataSource lineSource = new RawDataSource(wd.DifferenceData.Select((dif, index) => new Point(wd.TempData[index], dif)).ToArray());
                            LineGraph chart = plotter.AddLineGraph(lineSource, lineRGBColor, 1);
                            chart.ZIndex = 1;
                            this.meltGraphDfDtViewModelList.Add(this.createFlrGraphModel(chart, wd, 1));
                        }
                        
                    }
                }
            };

            if (IsFlr)
            {
                createGraph(plotterFlr);
                plotterFlr.LegendVisible = false;
                plotterFlr.FitToView();
            }
            else
            {
                createGraph(plotterDer);
                plotterDer.LegendVisible = false;
                plotterDer.FitToView();
                
            }
        }

        /// <summary>
        /// Marks both the chart and its model with the type, 0 for fluorescence or 1 for
        /// derivative. The assay is looked up with ChannelIndex + 1, so channel index 0 asks for
        /// target channel 1, and the assay is null when no target matches.
        /// </summary>
        private FlrGraphModel createFlrGraphModel(LineGraph chart, HRMWcResult wd, int type)
        {
            WellViewModel viewModel = this.getWellsFromWellViewModel(this.WellList, wd.WellIndex);
            chart.Tag = type;
            return new FlrGraphModel()
            {
                LineGraph = chart,
                WellInfo = viewModel,
                WdHRMResult = wd,
                Assay = viewModel.GetTargetWithChannel(wd.ChannelIndex + 1)?.DetectorViewModel.Assay,
                Tag = type
            };
        }
        /// <summary>
        /// Turns a flat well index into row and column using the width of the first row, so every
        /// row is taken to have that width; with 12 wells per row, index 27 gives row 2, column 3.
        /// </summary>
        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            int perRowSize = wells[0].RowWells.Count;
            int row = idx / perRowSize;
            int col = idx % perRowSize;

            return wells[row].RowWells[col];
        }
        /// <summary>
        /// The colour depends only on the well, so every channel of one well draws in the same
        /// colour.
        /// </summary>
        private System.Windows.Media.Color getLineColor(short wellIndex, byte channelIndex)
        {
            WellViewModel well = this.getWellsFromWellViewModel(this.WellList, wellIndex);
            return well.WellColor;
        }

    }
}
