/*
 * Runs the standard-curve analysis page, which links a plate grid, a well-info list, a target
 * selector and a standard-curve plot. Assigning MainPage binds the plate and list to the
 * document's wells and subscribes to the experiment view model's analysis-success and view-updated
 * events; Dispose detaches them by setting MainPage to null. PlateSelectWellsHelper copies
 * selections between the plate and the list in both directions, and guard flags stop each copy
 * from echoing back. The plate's selected cell decides which well the plot shows. Loading the page
 * or finishing an analysis pushes the analysis result into the plate and list and selects all
 * wells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.View.UI.Common;
using GongSolutions.Wpf.DragDrop;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Converters;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.WaitBoxHelper;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// AnalysisStandardCurve_P.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisStandardCurve_P : UserControl, IPcrSubPage, IDisposable
    {
        #region fields

        #endregion
        /// <summary>
        /// Refreshed from the base info view model each time a non-null main page is assigned.
        /// </summary>
        DetectorViewModels Detectors;

        private PellaRa.BridaRa.View.Models.Models.IPcrMainPage _MainPage;
        /// <summary>
        /// Read through MainPage on every access, so it follows whichever document is assigned at
        /// the time.
        /// </summary>
        RawFlrDataCollection RawFlrData => MainPage.BaseDocument.ExperimentViewModel.Experiment.RawData;
        #region ctor
        public AnalysisStandardCurve_P()
        {
            InitializeComponent();
            // Zoom events from the plot resize the first-row grid columns; Dispose detaches only
            // these two handlers.
            this.ctrlStandard.OnZoomIn += this.ctrlStandard_OnZoomIn;
            this.ctrlStandard.OnZoomOut += this.ctrlStandard_OnZoomOut;
            
            this.ctrlWellInfo.OnStdItemsSelcted += this.ctrlWellInfo_OnStdItemsSelcted;
            this.ctrlWellInfo.dgwellInfo.SelectedCellsChanged += this.dgwellInfo_SelectedCellsChanged;
            this.ctrlPlate.OnWellSelectChanged += this.ctrlPlate_OnWellSelectChanged;
            this.ctrlStandardCurveTarget.OnTargetSelectChanged += this.ctrlStandardCurveTarget_OnTargetSelectChanged;
            // The keys "1" and "2" are what cmbDisplayVH_SelectionChanged passes to
            // ctrlWellInfo.Sort.
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal")));
            list.Add(new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical")));
            this.cmbDisplayVH.SelectedValuePath = "Key";
            this.cmbDisplayVH.DisplayMemberPath = "Value";
            this.cmbDisplayVH.ItemsSource = list;
            // Starts on the horizontal entry, key "1".
            this.cmbDisplayVH.SelectedIndex = 0;
        }
        #endregion
        #region method
        /// <summary>
        /// Sends the chosen target to the plot and filters the well list by its assay; a null item
        /// passes a null assay to Filter.
        /// </summary>
        private void ctrlStandardCurveTarget_OnTargetSelectChanged(TargetSelectItem item)
        {
            this.ctrlStandard.ctrlTarget_OnTargetSelectChanged(item);
            
            this.ctrlWellInfo.Filter(item?.Assay);
        }

        private void ctrlWellInfo_OnStdItemsSelcted(List<StdWellInfoViewModel> selectedStdWells)
        {
            // Only the well indexes reach the plot, which uses them as the imported-curve wells to
            // draw.
            List<int> list =selectedStdWells.Select((StdWellInfoViewModel w)=>w.WellIndex).ToList<int>();
            this.ctrlStandard.SelectedImportedCurveWellIndexList = list;
        }

        /// <summary>
        /// Copies a list selection to the plate, unless one of three guards says the change should
        /// not spread.
        /// </summary>
        private void dgwellInfo_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Selection changes raised while the list is still being built are ignored.
            if (this.ctrlWellInfo.isWellInfoCreating)
            {
                return;
            }
            // One-shot flag: the first change after a target is added or deleted is used up here
            // and skipped.
            if ((this.ctrlWellInfo.IsTargetAddedOrDeleted))
            {
                this.ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }
            // This flag is shared with the plate; while it is false, a selection coming back from
            // the plate is not sent on again.
            if (!this.ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                return;
            }
            // Cleared before the copy, so the plate's own change handling cannot start this copy
            // again; the finally block sets it back even if the copy throws.
            this.ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
            try
            {
                PlateSelectWellsHelper.WellInfo2WellTableSelect(this.ctrlWellInfo, this.ctrlPlate);
                // The plate only processes the change when the list is not already in the middle
                // of changing its own selection.
                if (!this.ctrlWellInfo.iswellTable_SelectedCellsChanging)
                {
                    this.ctrlPlate.ExecuteWellCtrlTableSelectedCellsChanged();
                }
            }
            finally
            {
                this.ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
        }
        /// <summary>
        /// Updates the plot first, then copies the plate's selection to the list and tells the list
        /// it changed.
        /// </summary>
        private void ctrlPlate_OnWellSelectChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            this.filterCurveGraph();
            
            PlateSelectWellsHelper.WellTable2WellInfoSelect(this.ctrlWellInfo, this.ctrlPlate);
            this.ctrlWellInfo.SelectionChanged();
        }

        /// <summary>
        /// Runs after each successful analysis; it returns at once if the experiment has no
        /// quantitative result.
        /// </summary>
        private void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, EventArgs e)
        {
            if(!MainPage.BaseDocument.Experiment.HasQuanResult())
            {
                return;
            }
            var standardCurveSetting = MainPage.BaseDocument.Experiment.Analysis.Setting.StdCurveSetting;
            // The title changes only when an imported setting is in use and has at least one
            // sampling cycle; nothing here sets it back otherwise.
            if (standardCurveSetting != null && standardCurveSetting.IsUsedImportedSetting && standardCurveSetting.ImportedSetting.GetSamplingCycleCount() > 0)
            {
                blkName.Text = PellaRa.BridaRa.I18nHelper.GetMessage("Analysis.Plot.StandardCurveImport");
            }
            // The block is timed under this handler's name.
            using (PellaRa.BridaRa.PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
            {
                AppHelper.IsAnalysisFinsh = true;
                this.ctrlStandard.Experiment = this.MainPage.BaseDocument.Experiment;

                // With a null result, the plate and list keep their earlier result but still get
                // the select-all calls below.
                if (this.MainPage.BaseDocument.Experiment.Analysis.Result != null)
                {
                    this.ctrlPlate.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;

                    this.ctrlWellInfo.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;
                }
                // All wells and all imported-curve items are selected before the plot is told
                // which well to show.
                this.ctrlPlate.SelectAll();
                this.ctrlWellInfo.SelectAllImportedCurveItems();
                this.filterCurveGraph();
            }
            // Fitting the plot to view happens after the timed block, once the new experiment and
            // selection are in place.
            this.ctrlStandard.DelayFitToViewIfPlotterVisible(this.MainPage.BaseDocument);

            PlateSelectWellsHelper.WellTable2WellInfoSelect(this.ctrlWellInfo, this.ctrlPlate);
        }

        private bool _isFirstLoad = true;
        /// <summary>
        /// The result is pushed into the plate and list on every load, even before analysis; the
        /// plot is only updated for an analyzed run.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Experiment experiment = this._MainPage.BaseDocument.Experiment;
            if (this.MainPage.BaseDocument.Experiment.Analysis.Result != null)
            {
                this.ctrlPlate.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;

                this.ctrlWellInfo.AnalysisResult = this.MainPage.BaseDocument.Experiment.Analysis.Result;
                this.ctrlWellInfo.SelectAllImportedCurveItems();
            }

            if (experiment.RunState != RunStatus.Analyzed)
            {

                return;
            }
            this.ctrlStandard.Experiment = this.MainPage.BaseDocument.Experiment;


            this.filterCurveGraph();

            // The plate-to-list copy runs only when this flag is true on entry.
            if (AppHelper.IsFirstEnterAnalysis)
            {
                PlateSelectWellsHelper.WellTable2WellInfoSelect(this.ctrlWellInfo, this.ctrlPlate);
            }
                
            // The flag is set to true after it is read, so later loads copy the selection unless
            // other code clears it.
            AppHelper.IsFirstEnterAnalysis = true;
            // Only the first analyzed load sets the import title and selects every well; the flag
            // is then cleared.
            if (_isFirstLoad)
            {
                var standardCurveSetting = experiment.Analysis.Setting.StdCurveSetting;
                if (standardCurveSetting != null && standardCurveSetting.IsUsedImportedSetting && standardCurveSetting.ImportedSetting.GetSamplingCycleCount() > 0)
                {
                    blkName.Text = PellaRa.BridaRa.I18nHelper.GetMessage("Analysis.Plot.StandardCurveImport");
                }
                this.ctrlPlate.SelectAll();
                _isFirstLoad = !_isFirstLoad;
            }


        }

        /// <summary>
        /// Gives columns 0 and 2 equal star widths again, which undoes a zoom in.
        /// </summary>
        private void ctrlStandard_OnZoomOut(object sender, EventArgs e)
        {
            this.FirstRowGrid.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            this.FirstRowGrid.ColumnDefinitions.ElementAt(2).Width = new GridLength(1, GridUnitType.Star);
        }

        private void ctrlStandard_OnZoomIn(object sender, EventArgs e)
        {
            this.FirstRowGrid.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            // Column 2 gets zero width, so column 0 takes all the star space in that row.
            this.FirstRowGrid.ColumnDefinitions.ElementAt(2).Width = new GridLength(0);
        }

        private void filterCurveGraph()
        {
            // The plot follows the plate's SelectCell, so a list selection reaches the plot only
            // after it is copied to the plate.
            this.ctrlStandard.SelectedWell = this.ctrlPlate.SelectCell;
        }

        #endregion
        #region EventHandler
        /// <summary>
        /// Rebinds the plate and list to the current wells, then fits the plate to its rendered
        /// size.
        /// </summary>
        private void ExperimentViewModel_OnViewUpdated(object sender, System.EventArgs e)
        {
            loadPlate();
            this.ctrlPlate.SetPlateAsRenderSize();
        }

        #endregion
        #region binding
        /// <summary>
        /// The plate and the list are bound to the same PlateViewModel instance; imported-curve
        /// items are selected before the list is rebound.
        /// </summary>
        private void loadPlate()
        {
            PlateViewModel plateViewModel = this._MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            this.ctrlPlate.InitDataBind(plateViewModel);
            this.ctrlWellInfo.SelectAllImportedCurveItems();
            this.ctrlWellInfo.InitDataBind(plateViewModel);
        }

        #endregion

        #region IPcrSubPage Members

        public PellaRa.BridaRa.View.Models.Models.IPcrMainPage MainPage
        {
            get
            {
                return this._MainPage;
            }
            set
            {
                // The handlers leave the previous document before they are added to the new one.
                if (this._MainPage != null)
                {
                    this._MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent -= this.ExperimentViewModel_OnAnalysisSuccessEvent;
                    this._MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated -= this.ExperimentViewModel_OnViewUpdated;
                }
                this._MainPage = value;
                // A null value leaves the page with no handlers attached; Dispose relies on this.
                if (this._MainPage == null)
                {
                    return;
                }

                // Handlers go onto the new document before loadPlate, and the target selector and
                // plot get the experiment after the plate is bound.
                this.Detectors = this._MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors;
                this._MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent += this.ExperimentViewModel_OnAnalysisSuccessEvent;
                this._MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated += this.ExperimentViewModel_OnViewUpdated;
                loadPlate();
                
                this.ctrlStandardCurveTarget.Experiment = this.MainPage.BaseDocument.ExperimentViewModel.Experiment;
                this.ctrlStandard.ExperimentViewModel = this.MainPage.BaseDocument.ExperimentViewModel;
                this.ctrlWellInfo.SelectAllImportedCurveItems();
            }
        }
        /// <summary>
        /// Passes straight through to the control's DataContext.
        /// </summary>
        public object Data_Context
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

        public bool RequireNavigateIn()
        {
            return true;
        }
        #endregion



        #region IDisposable Members

        /// <summary>
        /// The zoom handlers and the view model's handlers are detached; the other control events
        /// keep their handlers.
        /// </summary>
        public void Dispose()
        {
            this.ctrlStandard.OnZoomIn -= this.ctrlStandard_OnZoomIn;
            this.ctrlStandard.OnZoomOut -= this.ctrlStandard_OnZoomOut;
            
            // The plot and plate controls are disposed before the view model's handlers are
            // removed.
            this.ctrlStandard.Dispose();
            this.ctrlPlate.Dispose();
            this.MainPage = null; // detaches the view model's handlers
        }

        #endregion
        #region private method
        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.Analyze(MainPage.BaseDocument);
        }
        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.ShowAnalysisSettings(this.MainPage.BaseDocument);
        }

        #endregion
        #region
        /// <summary>
        /// The null check covers Checked firing while InitializeComponent runs, before ctrlStandard
        /// is connected.
        /// </summary>
        private void chkShowUnStdPoints_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ctrlStandard != null)
            {
                this.ctrlStandard.ChkShowUnStdPointsIsChecked = true;
                // The flag is set before filterPoint is called, so the filter uses the new state.
                this.ctrlStandard.filterPoint();
            }
        }

        private void chkShowUnStdPoints_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.ctrlStandard != null)
            {
                this.ctrlStandard.ChkShowUnStdPointsIsChecked = false;
                this.ctrlStandard.filterPoint();
            }
        }

        /// <summary>
        /// Shows the list and the sort combo and hides the plate; the list label gets the blue
        /// style and the well label gets the gray one.
        /// </summary>
        private void list_checked(object sender, System.EventArgs e)
        {
            if (this.listRd != null && this.ctrlPlate != null)
            {
                this.ctrlPlate.Visibility = Visibility.Collapsed;
                
                this.ctrlWellInfo.Visibility = Visibility.Visible;
                this.cmbDisplayVH.Visibility = Visibility.Visible;
                // FindResource throws if the style cannot be found in this control's resource
                // scope.
                Style customBlueFontStyle = (Style)FindResource("CustomBlueFontStyle");
                this.txtList.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style)FindResource("CustomGrayFontStyle");
                this.WellInfo.Style = customGrayFontStyle;
            }
        }

        /// <summary>
        /// The reverse of list_checked: the plate is shown, the list and combo are hidden, and the
        /// label styles are swapped.
        /// </summary>
        private void well_checked(object sender, System.EventArgs e)
        {
            if (this.wellRd != null && this.ctrlPlate != null)
            {
                this.ctrlPlate.Visibility = Visibility.Visible;
                
                this.ctrlWellInfo.Visibility = Visibility.Collapsed;
                this.cmbDisplayVH.Visibility = Visibility.Collapsed;
                Style customBlueFontStyle = (Style)FindResource("CustomBlueFontStyle");
                this.WellInfo.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style)FindResource("CustomGrayFontStyle");
                this.txtList.Style = customGrayFontStyle;
            }
        }
        /// <summary>
        /// AddedItems is empty when the selection is cleared, so there is no key to sort by.
        /// </summary>
        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            // The key is "1" or "2", from the list built in the constructor.
            string type = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;
            this.ctrlWellInfo.Sort(type);
        }
        #endregion
    }
}
