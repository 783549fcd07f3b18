/*
 * Runs a melt-curve analysis page that keeps a chart, a plate grid and a well-information list in
 * step. Selecting wells on the plate pushes the selection to the chart and the list, and selecting
 * rows in the list pushes it back to the plate, with a flag on the plate control keeping the two
 * handlers from feeding each other. Assigning MainPage binds the plate and list to the document's
 * wells and subscribes to analysis-success and view-updated events. Those events reload results,
 * select every well, refit the chart or rebind the wells. A list/plate toggle and a
 * horizontal/vertical combo switch how wells are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;


namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// AnalysisMeltCurve_P.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisMeltCurve_P : UserControl, IPcrSubPage, IDisposable
    {
        private DetectorViewModels Detectors;

        private bool fittedToView = false;

        public AnalysisMeltCurve_P()
        {
            this.InitializeComponent();
            this.ctrlMeltCurveAnalysis.OnZoomIn += ctrlMeltCurveAnalysis_OnZoomIn;
            this.ctrlMeltCurveAnalysis.OnZoomOut += ctrlMeltCurveAnalysis_OnZoomOut;
            this.ctrlMeltCurveAnalysis.OnMeltThresholdChanged += ctrlMeltCurveAnalysis_OnMeltThresholdChanged;

            this.ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            this.ctrlWellInfo.dgwellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;
            // Keys "1" and "2" are what cmbDisplayVH_SelectionChanged later passes to
            // ctrlWellInfo.Sort; only the labels are localized.
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
            var horizontal = new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            var vertical = new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));
            items.Add(horizontal);
            items.Add(vertical);
            this.cmbDisplayVH.SelectedValuePath = "Key";
            this.cmbDisplayVH.DisplayMemberPath = "Value";
            this.cmbDisplayVH.ItemsSource = items;
            this.cmbDisplayVH.SelectedIndex = 0;
        }

        /// <summary>
        /// Plate selection drives the rest: the chart gets the selected cells, the list mirrors the
        /// plate selection and refreshes, then the chart refits to the curves now shown.
        /// </summary>
        private void ctrlPlate_OnWellSelectChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            this.ctrlMeltCurveAnalysis.SelectedWell = this.ctrlPlate.SelectCell;
            PlateSelectWellsHelper.WellTable2WellInfoSelect(this.ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.SelectionChanged();
            this.ctrlMeltCurveAnalysis.FitToView();

        }

        /// <summary>
        /// Copies list selection back to the plate. Changes raised while the list is being built
        /// are skipped. A target add or delete skips one event, because the flag is cleared here.
        /// Changes made while a copy is already running are also skipped.
        /// </summary>
        private void dgwellInfo_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            if (this.ctrlWellInfo.isWellInfoCreating)
            {
                return;
            }

            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }

            if (!ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                return;
            }

            // Clearing the plate flag before copying makes a nested call of this handler return
            // early instead of copying again; the finally block restores the flag even if the copy
            // throws.
            ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;

            try
            {
                PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);

                // The plate's selection handler is run by hand unless the list reports that its
                // table selection is still changing.
                if (!ctrlWellInfo.iswellTable_SelectedCellsChanging)
                {
                    ctrlPlate.ExecuteWellCtrlTableSelectedCellsChanged();
                }
            }
            finally
            { ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true; }
        }

        /// <summary>
        /// Runs on each load of the page. Results go to the plate and list whenever they exist.
        /// Fitting, selection copying and the first-load select-all only happen once HasResult is
        /// true.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var exp = this._MainPage.BaseDocument.Experiment;

            if (this.MainPage.BaseDocument.Experiment.Analysis.Result != null)
            {
                ctrlPlate.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;
                ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                this.ctrlWellInfo.SelectAllImportedCurveItems();
            }
            if (!exp.HasResult())
            {
                return;
            }
            // fittedToView limits the automatic fit to the first load after each analysis; the
            // analysis-success handler sets it back to false.
            if (!this.fittedToView)
            {
                this.ctrlMeltCurveAnalysis.FitToView();
                this.fittedToView = true;
            }

            // The plate selection is copied into the list only when AppHelper.IsFirstEnterAnalysis
            // is already set. The flag is set to true after every load that reaches here, so the
            // next load copies unless other code clears it.
            if (AppHelper.IsFirstEnterAnalysis)
            {
                PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            }
            AppHelper.IsFirstEnterAnalysis = true;
            // _isFirstLoad starts true and is flipped once, so SelectAll runs only on the first
            // load that has results.
            if (_isFirstLoad)
            {
                this.ctrlPlate.SelectAll();
                _isFirstLoad = !_isFirstLoad;
            }
        }

        private bool _isFirstLoad = true;

        /// <summary>
        /// Ignores analyses without melt results. Otherwise it resets fittedToView so the next load
        /// refits, rebinds the chart, plate and list to the new result, selects every well and fits
        /// at once. It then asks DelayFitToViewIfPlotterVisible for a further fit outside the
        /// timing block.
        /// </summary>
        private void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, EventArgs e)
        {
            if (!_MainPage.BaseDocument.Experiment.HasMeltResult())
                return;
            using (PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
            {
                AppHelper.IsAnalysisFinsh = true;
                this.fittedToView = false;
                this.ctrlMeltCurveAnalysis.ExperimentViewModel = this._MainPage.BaseDocument.ExperimentViewModel;
                this.ctrlPlate.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;
                ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;

                this.ctrlPlate.SelectAll();
                // Set after SelectAll so the chart receives the selection SelectAll just made.
                this.ctrlMeltCurveAnalysis.SelectedWell = this.ctrlPlate.SelectCell;
                this.ctrlMeltCurveAnalysis.FitToView();

            }
            this.ctrlMeltCurveAnalysis.DelayFitToViewIfPlotterVisible(this.MainPage.BaseDocument);

        }

        /// <summary>
        /// A moved melt threshold changes the temperatures reported per well, so the list's
        /// temperature columns are refreshed.
        /// </summary>
        private void ctrlMeltCurveAnalysis_OnMeltThresholdChanged(object sender, EventArgs e)
        {
            ctrlWellInfo.UpdateTempColumns();
        }

        private void ctrlMeltCurveAnalysis_OnZoomOut(object sender, EventArgs e)
        {
            // Column 1 is the one ZoomIn collapses to zero width.
            mainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
        }

        private void ctrlMeltCurveAnalysis_OnZoomIn(object sender, EventArgs e)
        {
            // The chart takes the page's whole width; zoom out gives the plate its half back.
            mainGrid.ColumnDefinitions[1].Width = new GridLength(0);
        }

        /// <summary>
        /// When the view model reports a rebuilt view, list and plate are rebound to the current
        /// wells and the plate is resized to its rendered area.
        /// </summary>
        private void ExperimentViewModel_OnViewUpdated(object sender, EventArgs e)
        {
            this.loadPlate();
            this.ctrlPlate.SetPlateAsRenderSize();
        }

        private IPcrMainPage _MainPage = null;

        /// <summary>
        /// Binds the list and the plate to the same PlateViewModel, so both show the same wells. It
        /// is called from the MainPage setter and from the view-updated handler.
        /// </summary>
        private void loadPlate()
        {
            

            PlateViewModel plateViewModel = this._MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
                    
            ctrlWellInfo.InitDataBind(plateViewModel);
            ctrlPlate.InitDataBind(plateViewModel);
            


        }
        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            // Setting the page subscribes to the experiment view model's events; they leave the
            // previous document before they are added to the new one.
            set
            {
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent -= ExperimentViewModel_OnAnalysisSuccessEvent;
                    _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated -= ExperimentViewModel_OnViewUpdated;
                }
                _MainPage = value;
                if (_MainPage == null)
                    return;
                this.Detectors = _MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors;
                this.ctrlMeltCurveAnalysis.ExperimentViewModel = _MainPage.BaseDocument.ExperimentViewModel;
                this._MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent += ExperimentViewModel_OnAnalysisSuccessEvent;
                this._MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated += ExperimentViewModel_OnViewUpdated;

                this.loadPlate();
                // Both controls are put in melt mode after binding. The list gets results here
                // only if melt results already exist; the plate gets them on load or after
                // analysis.
                ctrlPlate.IsForMelt = true;
                ctrlWellInfo.IsForMelt = true;
                if (_MainPage.BaseDocument.Experiment.HasMeltResult())
                {
                    ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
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
        /// The page can be entered only when the experiment holds melt results; leaving is never
        /// blocked.
        /// </summary>
        public bool RequireNavigateIn()
        {
            if (!MainPage.BaseDocument.Experiment.HasMeltResult())
                return false;
            return true;
        }

        public void Dispose()
        {
            this.ctrlMeltCurveAnalysis.Dispose();
            this.ctrlPlate.Dispose();
            this.MainPage = null; // detaches the document's handlers
        }

        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.Analyze(this.MainPage.BaseDocument);
        }

        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.ShowAnalysisSettings(this.MainPage.BaseDocument);
        }

        /// <summary>
        /// Shows the well list and its sort combo, hides the plate and highlights the list label.
        /// The null checks keep the handler from touching named controls before they exist.
        /// </summary>
        private void list_checked(object sender, EventArgs e)
		{
			if (this.listRd != null && this.ctrlPlate != null)
			{
                this.ctrlPlate.Visibility = Visibility.Collapsed;
                this.ctrlWellInfo.Visibility = Visibility.Visible;
                this.cmbDisplayVH.Visibility = Visibility.Visible;
                Style customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                this.txtList.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                this.WellInfo.Style = customGrayFontStyle;
            }
         }

        /// <summary>
        /// Reverse of list_checked: the plate is shown, the list and combo are collapsed, and the
        /// label styles are swapped.
        /// </summary>
        private void well_checked(object sender, EventArgs e)
        {
            if (this.wellRd != null && this.ctrlPlate != null)
            {
                this.ctrlPlate.Visibility = Visibility.Visible;
                this.ctrlWellInfo.Visibility = Visibility.Collapsed;
                this.cmbDisplayVH.Visibility = Visibility.Collapsed;
                Style customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                this.WellInfo.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                this.txtList.Style = customGrayFontStyle;
            }
        }

        /// <summary>
        /// The chosen item's key ("1" horizontal, "2" vertical, set in the constructor) goes to the
        /// list's Sort. A change that adds no item is ignored.
        /// </summary>
        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            string key = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;
            ctrlWellInfo.Sort(key);

        }



        private FrameworkElement createTooltip(string str, Color c)
        {
            return new TextBlock() { Text = str, Foreground = new SolidColorBrush(c) };
        }

        private List<AssayTaskType> getUsedTaskType()
        {
            return MainPage.BaseDocument.Experiment.Plate.Wells
              .SelectMany(w => w.Tasks.SelectMany(t => t.AssayTasks.Select(a => a.TaskType))).Distinct().ToList();
        }
    }
}
