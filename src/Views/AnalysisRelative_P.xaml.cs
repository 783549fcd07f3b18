/*
 * Runs a relative-quantification analysis page, pairing a bar-chart control with a result table
 * that share one RqResultViewModel. Assigning MainPage subscribes to the document's
 * analysis-success event. It also builds the shared result at once when the experiment is of
 * relative type and already has results. The handler rebuilds that result after each analysis that
 * yields quantification results. Row selection in the table tells the chart which bars to show or
 * hide, and the chart's zoom events resize the grid columns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// AnalysisRelative_P.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisRelative_P : UserControl, IPcrSubPage, IDisposable
    {
        public AnalysisRelative_P()
        {
            this.InitializeComponent();
            this.ctrlRqAnalysisResultTableControl.ReslutSelectChanged += ctrlRqAnalysisResultTableControl_ReslutSelectChanged;
            this.ctrlAnalysisRelativeControl.OnZoomIn += ctrlAnalysisRelativeControl_OnZoomIn;
            this.ctrlAnalysisRelativeControl.OnZoomOut += ctrlAnalysisRelativeControl_OnZoomOut;
        }

        /// <summary>
        /// Passes the selected rows to the chart so its bars follow the table selection.
        /// </summary>
        private void ctrlRqAnalysisResultTableControl_ReslutSelectChanged(object sender, SelectedEventArgs<RqAnalysisResultTableViewModel> e)
        {
            this.ctrlAnalysisRelativeControl.ShowHiddenBarChart(e.SelectedItems);
        }

        /// <summary>
        /// Skipped unless the experiment is relative and has quantification results. One
        /// RqResultViewModel is created and given to both controls, so chart and table read the
        /// same data.
        /// </summary>
        private void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, System.EventArgs e)
        {
            if (!IsRelative || !MainPage.BaseDocument.Experiment.HasQuanResult())
                return;
            using (PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
            {
                AppHelper.IsAnalysisFinsh = true;
                this.ctrlAnalysisRelativeControl.RqResult = new RqResultViewModel(MainPage.BaseDocument.Experiment);
                this.ctrlRqAnalysisResultTableControl.RqResult = ctrlAnalysisRelativeControl.RqResult;
            }
        }
        
        /// <summary>
        /// Gives columns 0 and 2 equal star widths again.
        /// </summary>
        private void ctrlAnalysisRelativeControl_OnZoomOut(object sender, System.EventArgs e)
        {
            mainGrid.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            mainGrid.ColumnDefinitions.ElementAt(2).Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Keeps column 0 at star width and collapses column 2 to zero, leaving its space to column
        /// 0.
        /// </summary>
        private void ctrlAnalysisRelativeControl_OnZoomIn(object sender, System.EventArgs e)
        {
            mainGrid.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            mainGrid.ColumnDefinitions.ElementAt(2).Width = new GridLength(0);
        }

        private IPcrMainPage _MainPage = null;
        /// <summary>
        /// Returns false when no main page is set rather than dereferencing it.
        /// </summary>
        private bool IsRelative
        {
            get
            {
                if (MainPage == null)
                    return false;
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.Relative;
            }
        }

        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            set
            {
                // The handler leaves the previous document before it is added to the new one.
                if (_MainPage != null)
                    this._MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent -= ExperimentViewModel_OnAnalysisSuccessEvent;
                _MainPage = value;
                if (_MainPage == null)
                    return;
                PlateViewModel plateViewModel = this._MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
                this._MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent += ExperimentViewModel_OnAnalysisSuccessEvent;
                // Existing results are loaded only for relative experiments. This check uses
                // HasResult, while the success handler checks HasQuanResult.
                if (IsRelative && MainPage.BaseDocument.Experiment.HasResult())
                {
                    ctrlAnalysisRelativeControl.RqResult = new RqResultViewModel(MainPage.BaseDocument.Experiment);
                    ctrlRqAnalysisResultTableControl.RqResult = ctrlAnalysisRelativeControl.RqResult;
                }
            }
        }
        public Object Data_Context
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public void PageNavigated()
        {
        }

        public bool RequireNavigateOut()
        {
            return true;
        }

        /// <summary>
        /// Entry is always allowed here, while the melt page requires melt results.
        /// </summary>
        public bool RequireNavigateIn()
        {
            return true;
        }

        /// <summary>
        /// Only the chart control is disposed before the handler is detached.
        /// </summary>
        public void Dispose()
        {
            this.ctrlAnalysisRelativeControl.Dispose();
            MainPage = null; // detaches the document's handler
        }

        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.Analyze(this.MainPage.BaseDocument);
        }

        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.ShowAnalysisSettings(this.MainPage.BaseDocument);
        }
    }
}
