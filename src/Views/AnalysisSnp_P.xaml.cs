/*
 * Runs the SNP analysis page and keeps three child views in step: a curve chart of SNP results, a
 * plate map of wells and a well-information grid. Selection flows between them. Points picked on
 * the chart select the matching wells in both the plate and the grid, plate selection drives the
 * chart and the grid, and grid selection is pushed back to the plate. Assigning MainPage binds the
 * wells and subscribes to the experiment view model's analysis-success and view-updated events,
 * and for an SNP experiment that already has a result it loads results at once. The chart, plate
 * and analysis-success handlers do nothing unless the experiment type is SNP.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using SelectedCellsChangedEventArgs = Microsoft.Windows.Controls.SelectedCellsChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PellaRa.BridaRa.View.UI.Views
{
    public partial class AnalysisSnp_P : UserControl, IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Set only through MainPage, whose setter moves the document event subscriptions. It may
        /// be null, and then IsSNP is false.
        /// </summary>
        private IPcrMainPage _MainPage;

        /// <summary>
        /// False when no main page is attached, so the SNP-only handlers return without touching
        /// child controls before MainPage is assigned or after Dispose clears it.
        /// </summary>
        private bool IsSNP => _MainPage != null && _MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP;

        public AnalysisSnp_P()
        {
            // Child controls exist only after InitializeComponent, so the event wiring must follow
            // it.
            InitializeComponent();
            ctrlSnpCurveAnalysis.OnZoomIn += ctrlSnpCurveAnalysis_OnZoomIn;
            ctrlSnpCurveAnalysis.OnZoomOut += ctrlSnpCurveAnalysis_OnZoomOut;
            ctrlSnpCurveAnalysis.OnCycleChangedReAnalysised += ctrlSnpCurveAnalysis_OnCycleChangedReAnalysised;
            ctrlSnpCurveAnalysis.OnPointSelectionChanged += ctrlSnpCurveAnalysis_OnPointSelectionChanged;
            ctrlSnpCurveAnalysis.OnIsManualChanged += ctrlSnpCurveAnalysis_OnIsManualChanged;
            ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            ctrlWellInfo.dgSnpWellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;

            #region 添加横纵向控件关系

            // The orientation combo offers key "1" for horizontal and "2" for vertical, with
            // localized labels. SelectedValuePath makes the key the selected value, and horizontal
            // is preselected.
            var items = new List<KeyValuePair<string, string>>();
            var horizontal = new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            var vertical = new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));
            items.Add(horizontal);
            items.Add(vertical);
            cmbDisplayVH.SelectedValuePath = "Key";
            cmbDisplayVH.DisplayMemberPath = "Value";
            cmbDisplayVH.ItemsSource = items;
            cmbDisplayVH.SelectedIndex = 0;
            #endregion
        }

        /// <summary>
        /// After the chart's manual mode changes, the grid's SNP results are refreshed from the
        /// experiment's analysis.
        /// </summary>
        private void ctrlSnpCurveAnalysis_OnIsManualChanged(object sender, EventArgs e)
        {
            if (!IsSNP)
            {
                return;
            }

            ctrlWellInfo.UpdateSnpAnalysisResult(MainPage.BaseDocument.Experiment.Analysis);
        }

        private void ctrlSnpCurveAnalysis_OnPointSelectionChanged(object sender, AddedEventArgs<SnpWdResult> e)
        {
            if (!IsSNP)
            {
                return;
            }

            // Each chart point carries a well index, which is mapped to the plate's WellViewModel
            // so the plate and the grid receive the same objects. First throws if an index has no
            // plate well, so every point must come from a well in ctrlPlate.WellViewModelList.
            var selectedCells = new List<WellViewModel>();
            var plateWells = ctrlPlate.WellViewModelList;
            foreach (var item in e.AddedItems)
            {
                var wellViewModel = plateWells.First(w => w.WellIndex == item.WellIndex);
                selectedCells.Add(wellViewModel);
            }

            ctrlPlate.SetSelectedCells(selectedCells);
            ctrlWellInfo.SetSelectedCells(selectedCells);
        }

        /// <summary>
        /// Changing the cycle on the chart triggers reanalysis, so the grid's SNP results are
        /// refreshed afterwards.
        /// </summary>
        private void ctrlSnpCurveAnalysis_OnCycleChangedReAnalysised(object sender, EventArgs e)
        {
            if (!IsSNP)
            {
                return;
            }

            ctrlWellInfo.UpdateSnpAnalysisResult(MainPage.BaseDocument.Experiment.Analysis);
        }

        private void ctrlPlate_OnWellSelectChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (!IsSNP)
            {
                return;
            }

            // An empty plate selection is replaced by all wells, so the chart is never handed an
            // empty set. For example, deselecting the last selected well shows every well again.
            if (ctrlPlate.SelectCell.Count == 0)
            {
                ctrlPlate.SelectAll();
            }
            // The chart gets the plate selection first. The grid's selection is then copied from
            // the plate, and the grid is told its selection changed.
            ctrlSnpCurveAnalysis.SelectedWell = ctrlPlate.SelectCell;
            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.SelectionChanged();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A result already stored on the analysis is given to the grid on every load, and all
            // imported curve items are selected.
            if (MainPage.BaseDocument.Experiment.Analysis.Result != null)
            {
                ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                ctrlWellInfo.SelectAllImportedCurveItems();
            }

            // The shared flag is read before it is set to true below, so this plate-to-grid sync
            // runs only on a load where the flag was already true.
            if (AppHelper.IsFirstEnterAnalysis)
            {
                PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            }

            AppHelper.IsFirstEnterAnalysis = true;

            // Only the first load selects every plate well. The flag is then flipped to false, so
            // later loads keep the user's selection.
            if (_isFirstLoad)
            {
                ctrlPlate.SelectAll();
                _isFirstLoad = !_isFirstLoad;
            }
        }

        private void dgwellInfo_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ctrlWellInfo.isWellInfoCreating)//WellInfo 画面正在被构造时不激发选取事件
                return;
            // A selection change flagged as coming from adding or deleting a target is ignored
            // once, and the flag is reset.
            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }

            // The plate's flag also acts as a reentrancy guard. It is cleared while the grid's
            // selection is pushed to the plate, so the plate's own selection handling does not
            // echo back, and the finally block restores it even if the sync throws. While the flag
            // is false, this event is ignored.
            if (ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
                try
                {
                    PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);
                    // The plate's table-selection handler is run by hand only when the grid is not
                    // already in a change that started from the plate table.
                    if (!ctrlWellInfo.iswellTable_SelectedCellsChanging)
                        ctrlPlate.ExecuteWellCtrlTableSelectedCellsChanged();
                }
                finally
                {
                    ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true;
                }
            }
        }

        private void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, EventArgs e)
        {
            if (!IsSNP)
            {
                return;
            }

            // Returns unless the experiment is SNP and HasQuanResult is true.
            if (!MainPage.BaseDocument.Experiment.HasQuanResult())
            {
                return;
            }

            // Inside the timed block, the analysis is marked finished, the chart gets the view
            // model, the grid gets the SNP results and every plate well is selected. Only then is
            // the grid selection synced from the plate.
            using (PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
            {
                AppHelper.IsAnalysisFinsh = true;

                ctrlSnpCurveAnalysis.ExperimentVM = MainPage.BaseDocument.ExperimentViewModel;
                ctrlWellInfo.SetSnpAnalysisResult(MainPage.BaseDocument.Experiment.Analysis);
                ctrlPlate.SelectAll();
            }

            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
        }

        bool _isFirstLoad = true;

        private void ctrlSnpCurveAnalysis_OnZoomIn(object sender, EventArgs e)
        {
            // The plot takes the plate's height too; zoom out gives it back.
            mainGrid.RowDefinitions[2].Height = new GridLength(0);
        }

        private void ctrlSnpCurveAnalysis_OnZoomOut(object sender, EventArgs e)
        {
            mainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
        }

        private void loadPlate()
        {
            // The grid and the plate bind to the same Wells collection from the plate settings. It
            // needs a non-null _MainPage and is called only from the MainPage setter and the
            // view-updated handler.
            var wells = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            ctrlWellInfo.InitDataBind(wells);
            ctrlPlate.InitDataBind(wells);
        }

        private void ExperimentViewModel_OnViewUpdated(object sender, EventArgs e)
        {
            loadPlate();
            // After a view update the wells are rebound and the plate is sized to its current
            // render size.
            ctrlPlate.SetPlateAsRenderSize();
        }

        /// <summary>
        /// 获取或设置关联在此页面之上的主页面
        /// </summary>
        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            // A null main page is accepted and leaves the page unbound; the document's event
            // subscriptions leave the previous document and are added on each non-null assignment.
            set
            {
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent -= ExperimentViewModel_OnAnalysisSuccessEvent;
                    _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated -= ExperimentViewModel_OnViewUpdated;
                }
                _MainPage = value;
                if (_MainPage == null)
                {
                    return;
                }

                _MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent += ExperimentViewModel_OnAnalysisSuccessEvent;
                _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated += ExperimentViewModel_OnViewUpdated;
                this.loadPlate();

                // Results are shown here when HasResult is true, while the analysis-success
                // handler requires HasQuanResult instead.
                if (IsSNP && MainPage.BaseDocument.Experiment.HasResult())
                {
                    ctrlSnpCurveAnalysis.ExperimentVM = MainPage.BaseDocument.ExperimentViewModel;
                    ctrlWellInfo.SetSnpAnalysisResult(MainPage.BaseDocument.Experiment.Analysis);
                }
            }
        }

        /// <summary>
        /// 与普通页面的数据上下文属性进行了绑定，从而避免了命名空间转换问题
        /// </summary>
        public object Data_Context
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// 当页面加载完成后，此函数马上被调用，让页面新创的控制更新至合适的布局
        /// </summary>
        public void PageNavigated()
        {

        }

        #region IPCRSubPage的实现
        /// <summary>
        /// Both navigation checks return true, so this page never blocks leaving or entering.
        /// </summary>
        public bool RequireNavigateOut()
        {
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }
        #endregion
        #region IDispose的实现

        public void Dispose()
        {
            // The plate is disposed first. Then the five chart handlers wired in the constructor
            // are removed before the chart itself is disposed.
            ctrlPlate?.Dispose();
            ctrlSnpCurveAnalysis.OnZoomIn -= ctrlSnpCurveAnalysis_OnZoomIn;
            ctrlSnpCurveAnalysis.OnZoomOut -= ctrlSnpCurveAnalysis_OnZoomOut;
            ctrlSnpCurveAnalysis.OnCycleChangedReAnalysised -= ctrlSnpCurveAnalysis_OnCycleChangedReAnalysised;

            ctrlSnpCurveAnalysis.OnPointSelectionChanged -= ctrlSnpCurveAnalysis_OnPointSelectionChanged;
            ctrlSnpCurveAnalysis.OnIsManualChanged -= ctrlSnpCurveAnalysis_OnIsManualChanged;

            ctrlSnpCurveAnalysis?.Dispose();
            borderSnpCtrl.Child = null; //释放高图的引用.
            MainPage = null; // detaches the document's handlers
        }


        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // Analysis is delegated with the whole document and this method updates no view
            // itself. New results reach the page through
            // ExperimentViewModel_OnAnalysisSuccessEvent.
            UIAnalysisHelper.Analyze(MainPage.BaseDocument);
        }

        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.ShowAnalysisSettings(MainPage.BaseDocument);
        }

        private void list_checked(object sender, EventArgs e)
        {
            // The null checks skip the switch if it fires before listRd or ctrlPlate is set. List
            // mode shows the grid and the orientation combo and hides the plate; the active label
            // turns blue and the other gray.
            if (listRd != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Collapsed;
                ctrlWellInfo.Visibility = Visibility.Visible;
                cmbDisplayVH.Visibility = Visibility.Visible;

                var customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                txtList.Style = customBlueFontStyle;
                var customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                WellInfo.Style = customGrayFontStyle;
            }
        }

        private void well_checked(object sender, EventArgs e)
        {
            // Mirrors list_checked: the plate is shown, the grid and the combo are hidden, and the
            // label styles are swapped.
            if (wellRd != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Visible;
                ctrlWellInfo.Visibility = Visibility.Collapsed;
                cmbDisplayVH.Visibility = Visibility.Collapsed;

                var customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                WellInfo.Style = customBlueFontStyle;
                var customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                txtList.Style = customGrayFontStyle;
            }
        }

        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An event with no added item is ignored, so Sort only ever receives a real key.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Items are the key/value pairs built in the constructor, so "1" for horizontal or "2"
            // for vertical is passed unchanged to ctrlWellInfo.Sort.
            var type = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;

            ctrlWellInfo.Sort(type);
        }
        #endregion

    }
}
