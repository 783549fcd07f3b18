/*
 * Shows the amplification (Ct) curves of an experiment's analysis result next to a plate map and a
 * well list, and keeps the selections in all three in step. Setting MainPage subscribes to the
 * document's analysis-success and view-updated events and binds the plate. When a quantitative
 * result exists, it also builds the curve data and draws it. Selection events from the plate, the
 * well list and the target/colour selector all lead to filterCurveGraph, which queues a redraw of
 * the curve control using the current target item and the selected wells. Threshold edits pass
 * both ways between the curve control and the selector, and edits made on the graph are also
 * written into the experiment's Ct assay settings. When the plate settings have changed since the
 * last analysis, Page_Loaded queues a reanalysis and then redraws from the new result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Events.Delegates;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// AnalysisCtCurve_P.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisCtCurve_P : UserControl, IPcrSubPage, IDisposable
    {
        private static PcrDocumentCollection PcrDocuments = AppCommon.PcrDocuments;

        private DetectorViewModels Detectors;
        /// <summary>
        /// Cache of ctrlPlate.SelectCell. Handlers set it to null so that the next read of
        /// selectedWell fetches the plate's current selection again.
        /// </summary>
        private IList<WellViewModel> chaceSelectedWell;
        /// <summary>
        /// Curve points indexed [channel, well], as built by getSingleFlrLineArray. An entry stays
        /// null where a well is omitted or has no intensities for that channel.
        /// </summary>
        private ObservableCollection<SingleFlrLine>[,] singleFlrLineArray;
        /// <summary>
        /// Set in Page_Loaded when the plate settings changed after the last analysis. While it is
        /// true, analysis-setting changes from the selector are not forwarded. It is cleared when
        /// an analysis succeeds.
        /// </summary>
        private bool loadedPlateChanged;
        /// <summary>
        /// The sample and task handlers set this flag before they select plate cells from code. The
        /// resulting ctrlPlate_OnWellSelectChanged then skips setComboxSelect and resets the flag.
        /// </summary>
        private bool isSelected;
        private PellaRa.BridaRa.View.Models.Models.IPcrMainPage _MainPage;

        private TargetSelectItem SelectedItem
        {
            get { return ctrlTargetAndColorSelect.SelectedItem; }
        }

        /// <summary>
        /// Hands back the same list reference until chaceSelectedWell is cleared. filterCurveGraph
        /// relies on this when it compares the list against the curve control's SelectedWell.
        /// </summary>
        private IList<WellViewModel> selectedWell
        {
            get
            {
                if (chaceSelectedWell == null)
                {
                    chaceSelectedWell = ctrlPlate.SelectCell;
                }
                return chaceSelectedWell;
            }
        }

        private bool plateChenged { get; set; }

        /// <summary>
        /// Read through MainPage on every access, so it can only be used after MainPage has been
        /// set.
        /// </summary>
        private AnalysisSettingInfoModel analysisSettingInfoModel
        {
            get { return MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel; }
        }

        private bool _isFirstLoad = true;

        private IAnalysisService analysisService = ServiceHelper.GetAnalysisService();

        /// <summary>
        /// Subscribes to the child controls' events before initComoboxDataSource runs. The
        /// SelectedIndex assignments made there can therefore already reach the handlers attached
        /// here.
        /// </summary>
        public AnalysisCtCurve_P()
        {
            InitializeComponent();
            ctrlCtCurveAnalysis.OnZoomIn += ctrlCtCurveAnalysis_OnZoomIn;
            ctrlCtCurveAnalysis.OnZoomOut += ctrlCtCurveAnalysis_OnZoomOut;
            ctrlCtCurveAnalysis.OnThresholdChanged += ctrlCtCurveAnalysis_OnThresholdChanged;
            ctrlTargetAndColorSelect.OnTargetSelectChanged += ctrlTargetDisplay_OnTargetCheckChanged;
            ctrlTargetAndColorSelect.OnAnalysisSettingChanged += ctrlTargetAndColorSelect_OnAnalysisSettingChanged;
            ctrlTargetAndColorSelect.OnThresholdChanged += ctrlTargetAndColorSelect_OnThresholdChanged;
            ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            ctrlPlate.OnHighlightUpdate += CtrlPlate_OnHighlightUpdate;
            ctrlWellInfo.OnStdItemsSelcted += ctrlWellInfo_OnStdItemsSelcted;
            ctrlWellInfo.dgwellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;
            ctrlTargetAndColorSelect.OnWellSelectChanged += ctrlTargetDisplay_OnWellCheckChanged;
            ctrlTargetAndColorSelect.OnSampleSelectChanged += ctrlTargetDisplay_OnSampleCheckChanged;
            ctrlTargetAndColorSelect.OnTaskSelectChanged += ctrlTargetDisplay_OnTaskCheckChanged;
            initComoboxDataSource();
        }

        #region IPcrSubPage 成员

        public PellaRa.BridaRa.View.Models.Models.IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set
            {
                // The handlers leave the previous document before they are added to the new one.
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
                ctrlTargetAndColorSelect.ExperimentViewModel = _MainPage.BaseDocument.ExperimentViewModel;
                Detectors = _MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors;
                // Dispatcher.Invoke waits for loadPlate to finish, so the plate and the well list
                // are bound before the result is applied below.
                Dispatcher.Invoke(() =>
                {
                    loadPlate();
                }, System.Windows.Threading.DispatcherPriority.Background);

                // Without a quantitative result, only the plate is bound and no curves are built.
                // Otherwise the result goes to the plate and well-info controls, the curves are
                // drawn, and the analysis setting is bound to both the curve control and the
                // selector.
                if (_MainPage.BaseDocument.Experiment.HasQuanResult())
                {
                    resetPageSettings();
                    initCurveCtrl(_MainPage.BaseDocument.Experiment.Analysis.Result);
                    ctrlCtCurveAnalysis.AnalysisSetting = _MainPage.BaseDocument.Experiment.Analysis.Setting;
                    ctrlTargetAndColorSelect.BindAnalysisSetting(_MainPage.BaseDocument.Experiment.Analysis.Setting);
                    ctrlWellInfo.SelectAllImportedCurveItems();
                }
            }
        }

        public object Data_Context
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }


        public void PageNavigated()
        {
        }

        public bool RequireNavigateOut()
        {
            return true;
        }

        /// <summary>
        /// Entry to this page is refused until the experiment holds a quantitative result. Leaving
        /// the page is always allowed.
        /// </summary>
        public bool RequireNavigateIn()
        {
            if (!MainPage.BaseDocument.Experiment.HasQuanResult())
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Events


        #region ctrlPlate OnWellSelectChanged - 方法

        private void ctrlPlate_OnWellSelectChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Clearing the cache makes filterCurveGraph read the new plate selection. The same
            // selection is then copied into the well list.
            chaceSelectedWell = null;
            filterCurveGraph(true);
            PellaRa.BridaRa.View.UI.Common.PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.SelectionChanged();
            // When a sample or task handler caused this selection, the selector's combo state is
            // left as that handler set it.
            if (!isSelected)
            {
                ctrlTargetAndColorSelect.setComboxSelect();
            }
            isSelected = false;
        }

        #endregion


        #region ctrlDisplayTarget OnSampleCheckChanged - 方法

        private void ctrlTargetDisplay_OnSampleCheckChanged(TargetSelectItem item)
        {
            // A null item means there is nothing to select.
            if (item == null)
            {
                return;
            }
            isSelected = true;
            // Wells are matched on SampleId equal to the item's value as a string. If Value is not
            // a string, the as cast yields null and wells whose SampleId is null match instead.
            List<WellViewModel> selectWells = ctrlPlate.WellViewModelList.Where(x => x.SampleId == item.Value as string).ToList();
            ctrlPlate.SetSelectedCells(selectWells);
            ctrlTargetAndColorSelect.setSampleSelect();
        }

        #endregion


        #region ctrlDisplayTarget OnTaskCheckChanged - 方法

        private void ctrlTargetDisplay_OnTaskCheckChanged(TargetSelectItem item)
        {
            if (item == null)
            {
                return;
            }
            isSelected = true;
            // Builds a sorted list of (display text, task type) pairs from every distinct task
            // type on the plate. The selector item carries only the text, so this list maps it
            // back to the enum value.
            var sampleWellList = ctrlPlate.WellViewModelList.SelectMany(well => well.Targets.Select(x => x.TaskType)).Distinct()
                .Select(x => new KeyValuePair<string, AssayTaskType>(x.GetEnumText(), x)).OrderBy(x => x.Key).ToList();

            // When no text matches, FirstOrDefault returns a default pair, and taskType becomes
            // the enum's zero value.
            AssayTaskType taskType = sampleWellList.Where(x => x.Key == item.Value as string).FirstOrDefault().Value;
            // A well is selected if any of its targets has that task type.
            List<WellViewModel> selectWells = ctrlPlate.WellViewModelList.Where(x => x.Targets.Any(y => y.TaskType == taskType)).ToList();
            ctrlPlate.SetSelectedCells(selectWells);
            ctrlTargetAndColorSelect.setTaskSelect();
        }

        #endregion


        #region ctrlDisplayTarget OnWellCheckChanged - 方法

        private void ctrlTargetDisplay_OnWellCheckChanged(TargetSelectItem item)
        {
            if (item == null)
            {
                return;
            }
            // The item is recognised by comparing its text with localized labels. Colouring by
            // sample or by task hides the threshold line, while colouring by target shows the
            // content for the current target.
            if (item.Text.Equals(I18nHelper.GetMessage("Analysis.Plot.Sample")))
            {
                ctrlCtCurveAnalysis.setThresholdVisible(Visibility.Collapsed);
            }
            else if (item.Text.Equals(I18nHelper.GetMessage("Analysis.Plot.Task")))
            {
                ctrlCtCurveAnalysis.setThresholdVisible(Visibility.Collapsed);
            }
            else if (item.Text.Equals(I18nHelper.GetMessage("Analysis.Plot.Target")))
            {
                if (SelectedItem != null)
                {
                    ctrlCtCurveAnalysis.showHiddenContainerContent(SelectedItem);
                }
            }
            // The cache is cleared in every branch, so the redraw uses a fresh well selection.
            chaceSelectedWell = null;
            filterCurveGraph(true);
        }

        #endregion


        #region ctrlWellInfo SelectedCellsChanged - 方法

        private void dgwellInfo_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Ignored while the well list is still being built.
            if (ctrlWellInfo.isWellInfoCreating) { return; }

            // A target add or delete leaves this flag set. That one selection event is consumed
            // here and the flag is reset.
            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }

            // This flag guards against re-entry. Pushing the well-list selection into the plate
            // table would otherwise raise the table's selection events and come back here. The
            // finally block restores the flag even if copying the selection throws.
            if (!ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                return;
            }
            ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
            try
            {
                PellaRa.BridaRa.View.UI.Common.PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);

                // The plate's own selection handling runs only when the well list is not already
                // part-way through a change started from the table.
                if (!ctrlWellInfo.iswellTable_SelectedCellsChanging)
                {
                    ctrlPlate.ExecuteWellCtrlTableSelectedCellsChanged();
                }
            }
            finally
            {
                ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
        }

        #endregion

        #region ctrlTargetAndColorSelect SelectedItemChanged - 方法

        private void ctrlTargetDisplay_OnTargetCheckChanged(PellaRa.BridaRa.View.Models.Models.TargetSelectItem item)
        {
            // The threshold shown is taken from the selector's current holder, when there is one,
            // so the line matches the newly chosen target.
            ctrlCtCurveAnalysis.showHiddenContainerContent(item);
            if (ctrlTargetAndColorSelect.CurrentThresholdHolder != null)
            {
                ctrlCtCurveAnalysis.ThresholdValue = ctrlTargetAndColorSelect.CurrentThresholdHolder.Threshold;
            }
            filterCurveGraph(true);
            // Restricts the well list to the target's assay. A null item passes null.
            ctrlWellInfo.Filter(item?.Assay);
        }

        #endregion

        #region Page_Loaded - 方法

        public void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The well list receives the result even when HasResult is false below. Only the rest
            // of the setup depends on a result.
            PellaRa.BridaRa.Models.Experiment exp = _MainPage.BaseDocument.Experiment;
            if (MainPage.BaseDocument.Experiment.Analysis.Result != null)
            {
                ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                ctrlWellInfo.SelectAllImportedCurveItems();
            }
            if (!exp.HasResult())
            {
                return;
            }
            // The outcome decides whether a reanalysis is queued at the end of this method. It
            // also blocks setting-change forwarding until an analysis succeeds.
            loadedPlateChanged = analysisSettingInfoModel.IsPlateSettingChanged(-1);
            // After this check the flag is always true.
            if (!PellaRa.BridaRa.Services.AppHelper.IsFirstEnterAnalysis)
            {
                AppHelper.IsFirstEnterAnalysis = true;
            }

            // Several task types could share one display text, so the Contains check keeps each
            // text only once in the selector's task list.
            var sampleWellList = ctrlPlate.WellViewModelList.SelectMany(well => well.Targets.Select(x => x.TaskType)).Distinct()
                .Select(x => new KeyValuePair<string, AssayTaskType>(x.GetEnumText(), x)).OrderBy(x => x.Key).ToList();
            ctrlTargetAndColorSelect.tasks = new List<string>();
            foreach (var item in sampleWellList)
            {
                if (!ctrlTargetAndColorSelect.tasks.Contains(item.Key))
                {
                    ctrlTargetAndColorSelect.tasks.Add(item.Key);
                }
            }

            // Only non-empty sample IDs are offered, in sorted order.
            var sampleIdList = ctrlPlate.WellViewModelList.Select(x => x.SampleId).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).ToList();
            ctrlTargetAndColorSelect.sampleIds = new List<string>();
            foreach (var item in sampleIdList)
            {
                if (!ctrlTargetAndColorSelect.sampleIds.Contains(item))
                {
                    ctrlTargetAndColorSelect.sampleIds.Add(item);
                }
            }

            // The cast relies on initComoboxDataSource having selected index 0, so SelectedItem is
            // a pair and not null.
            ctrlCtCurveAnalysis.GraphColorDisplayType = ((KeyValuePair<GraphColorDisplayType, string>)cmbCurveColorSelect.SelectedItem).Key;

            if (loadedPlateChanged)
            {
                // Runs at Normal priority after loading completes. It prepares settings and
                // analyzes this page's document, raises the success event on the UI dispatcher,
                // and then draws curves from the new result.
                Action reanalyze = () =>
                {
                    AnalysisHelper.PrepareAnalysisSetting(MainPage.BaseDocument.Experiment);
                    UIServiceDataProvider.Analyze(MainPage.BaseDocument.Experiment);
                    NoArgDelegate fireAnalysisSuccess = () =>
                    {
                        MainPage.BaseDocument.ExperimentViewModel.FireAnalysisSuccessEvent();
                    };
                    // Invoke waits for fireAnalysisSuccess to finish before initCurveCtrl redraws
                    // from exp.Analysis.Result.
                    Application.Current.Dispatcher.Invoke(fireAnalysisSuccess, System.Windows.Threading.DispatcherPriority.Background);

                    initCurveCtrl(exp.Analysis.Result);
                };
                // Queued at Normal priority, so the reanalysis runs after this Loaded handler
                // returns and not inside it.
                Dispatcher.BeginInvoke(reanalyze, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
        #endregion

        private void list_checked(object sender, EventArgs e)
        {
            // Nothing changes while listRd or ctrlPlate is still null.
            if (listRd != null && ctrlPlate!=null)
            {
                ctrlPlate.Visibility = Visibility.Hidden;
                ctrlWellInfo.Visibility = Visibility.Visible;
                cmbDisplayVH.Visibility = Visibility.Visible;
                var customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                txtList.Style = customBlueFontStyle;
                var customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                WellInfo.Style = customGrayFontStyle;

                // Refreshes the well list's selection state now that the list is visible.
                ctrlWellInfo.SelectionChanged();
            }
        }

        private void well_checked(object sender, EventArgs e)
        {
            // This is the reverse of list_checked: the plate is visible, the list and its sort
            // combo are hidden, and the label styles are swapped. No selection refresh follows
            // here.
            if (wellRd != null && ctrlPlate!=null)
            {
                ctrlPlate.Visibility = Visibility.Visible;
                ctrlWellInfo.Visibility = Visibility.Hidden;
                cmbDisplayVH.Visibility = Visibility.Hidden;
                var customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                WellInfo.Style = customBlueFontStyle;
                var customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                txtList.Style = customGrayFontStyle;
            }
        }
        #region ctrlGraphColorDsp OnGraphColorDisplayChanged - 方法

        private void ctrlGraphColorDsp_OnGraphColorDisplayChanged(GraphColorDisplayType type)
        {
            // Passes the chosen colour mode straight to the curve control.
            ctrlCtCurveAnalysis.GraphColorDisplayType = type;
        }

        #endregion

        #region ExperimentViewModel OnAnalysisSuccessEvent - 方法

        private void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, EventArgs e)
        {
            // An analysis that produced no quantitative result leaves the page as it was.
            if (!MainPage.BaseDocument.Experiment.HasQuanResult())
            {
                return;
            }
            using (PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
            {
                PellaRa.BridaRa.Models.Experiment exp = MainPage.BaseDocument.Experiment;
                // Clearing the flag lets later setting changes from the selector reach
                // analysisSettingInfoModel again.
                loadedPlateChanged = false;
                AppHelper.IsAnalysisFinsh = true;
                resetPageSettings();
                // All wells are selected before initCurveCtrl, so the curve control starts with
                // the whole plate, and the well list is then synced from the plate.
                ctrlPlate.SelectAll();
                ctrlWellInfo.SelectAllImportedCurveItems();
                initCurveCtrl(exp.Analysis.Result);
                ctrlCtCurveAnalysis.AnalysisSetting = _MainPage.BaseDocument.Experiment.Analysis.Setting;
                ctrlTargetAndColorSelect.BindAnalysisSetting(_MainPage.BaseDocument.Experiment.Analysis.Setting);
                PellaRa.BridaRa.View.UI.Common.PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);


                // Rebuilds the selector's task and sample lists the same way Page_Loaded does,
                // then calls addSampleAndWell. The colour mode is reapplied from the combo box
                // last.
                var sampleWellList = ctrlPlate.WellViewModelList.SelectMany(well => well.Targets.Select(x => x.TaskType)).Distinct()
                    .Select(x => new KeyValuePair<string, AssayTaskType>(x.GetEnumText(), x)).OrderBy(x => x.Key).ToList();
                ctrlTargetAndColorSelect.tasks = new List<string>();
                foreach (var item in sampleWellList)
                {
                    if (!ctrlTargetAndColorSelect.tasks.Contains(item.Key))
                    {
                        ctrlTargetAndColorSelect.tasks.Add(item.Key);
                    }
                }

                var sampleIdList = ctrlPlate.WellViewModelList.Select(x => x.SampleId).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x);
                ctrlTargetAndColorSelect.sampleIds = new List<string>();
                foreach (var item in sampleIdList)
                {
                    if (!ctrlTargetAndColorSelect.sampleIds.Contains(item))
                    {
                        ctrlTargetAndColorSelect.sampleIds.Add(item);
                    }
                }


                ctrlTargetAndColorSelect.addSampleAndWell();

                
                ctrlCtCurveAnalysis.GraphColorDisplayType = ((KeyValuePair<GraphColorDisplayType, string>)cmbCurveColorSelect.SelectedItem).Key;
            }
        }

        #endregion

        #region ctrlWellInfo OnStdItemsSelcted - 方法

        private void ctrlWellInfo_OnStdItemsSelcted(List<StdWellInfoViewModel> selectedStdWells)
        {
            // Only the well indexes of the chosen standard wells go to the curve control, which is
            // then fitted to view.
            List<int> wellIndexes = selectedStdWells.Select(w => w.WellIndex).ToList();
            ctrlCtCurveAnalysis.SelectedImportedCurveWellIndexList = wellIndexes;
            ctrlCtCurveAnalysis.fitToView();
        }

        #endregion

        #region ctrlCtCurveAnalysis OnThresholdChanged - 方法

        private void ctrlCtCurveAnalysis_OnThresholdChanged(object sender, ChangedEventArgs<double> e)
        {
            // A threshold dragged on the graph turns off the automatic threshold for the current
            // target and stores the value in the view model.
            DetectorCtAnalysisSettingViewModel threshold = ctrlTargetAndColorSelect.CurrentThresholdHolder;
            if (threshold != null)
            {
                threshold.AutomaticThreshold = false;
                threshold.Threshold = e.NewValue;
                // The same value is also written into the experiment's Ct assay setting whose
                // detector name and channel index match the current holder.
                PellaRa.BridaRa.Models.CtAssayAnalysisSetting analysisSetting = MainPage.BaseDocument.Experiment.Analysis.Setting.CtSetting.AssaySettings.Where(x => x.DetectorName == ctrlTargetAndColorSelect.CurrentThresholdHolder.DetectorName && x.ChannelIndex == ctrlTargetAndColorSelect.CurrentThresholdHolder.ChannelIndex).FirstOrDefault();
                analysisSetting.Threshold = e.NewValue;
            }
        }

        #endregion

        #region ctrlTargetAndColorSelect OnAnalysisSettingChanged - 方法

        private void ctrlTargetAndColorSelect_OnAnalysisSettingChanged(object sender, ChangedEventArgs<CtAnalysisSetting> e)
        {
            // While a reanalysis is pending after a plate change, setting changes are not
            // reported.
            if (loadedPlateChanged)
            {
                return;
            }
            analysisSettingInfoModel.FireSettingChanged();
        }

        #endregion

        #region util method

        private bool checkSettinChanged()
        {
            return MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged();
        }

        #endregion



        #region ctrlTargetAndColorSelect OnThresholdChanged - 方法

        private void ctrlTargetAndColorSelect_OnThresholdChanged(object sender, ChangedEventArgs<double> e)
        {
            // Shows a threshold typed in the selector on the graph. The setting itself is stored
            // by the selector.
            ctrlCtCurveAnalysis.ThresholdValue = e.NewValue;
        }

        #endregion


        #region ctrlCtCurveAnalysis OnZoomOut, OnZoomIn - 方法

        private void ctrlCtCurveAnalysis_OnZoomOut(object sender, EventArgs e)
        {
            // Gives column 2 back an equal star share with column 0. Column 1 is left as it is.
            FirstRowGrid.ColumnDefinitions.ElementAt(0).Width =
                new GridLength(1, GridUnitType.Star);
            FirstRowGrid.ColumnDefinitions.ElementAt(2).Width =
                new GridLength(1, GridUnitType.Star);
        }

        private void ctrlCtCurveAnalysis_OnZoomIn(object sender, EventArgs e)
        {
            // Collapses column 2 to zero pixels so that column 0 takes the freed width.
            // ElementAt(2) needs at least three column definitions.
            FirstRowGrid.ColumnDefinitions.ElementAt(0).Width =
                new GridLength(1, GridUnitType.Star);
            FirstRowGrid.ColumnDefinitions.ElementAt(2).Width =
                new GridLength(0, GridUnitType.Pixel);
        }

        #endregion

        #region 方法

        private FrameworkElement createTooltip(string str, Color c)
        {
            TextBlock tb = new TextBlock();
            tb.Text = str;
            tb.Foreground = new SolidColorBrush(c);
            return tb;
        }


        List<AssayTaskType> getUsedTaskType()
        {
            return MainPage.BaseDocument.Experiment.Plate.Wells.SelectMany(w => w.Tasks.SelectMany(t => t.AssayTasks.Select(a => a.TaskType))).Distinct().ToList();
        }

        #endregion

        /// <summary>
        /// 重置页面设定
        /// </summary>
        private void resetPageSettings()
        {
            // Both controls receive the current result. The threshold is only updated when the
            // selector has a current holder.
            ctrlPlate.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
            ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
            if (ctrlTargetAndColorSelect.CurrentThresholdHolder != null)
            {
                ctrlCtCurveAnalysis.ThresholdValue = ctrlTargetAndColorSelect.CurrentThresholdHolder.Threshold;
            }
        }

        /// <summary>
        /// 过滤显示的曲线
        /// </summary>
        private void filterCurveGraph(bool fitToView = false)
        {
            // No redraw is queued when the curve control already shows this target item and the
            // same well list. The list is compared by reference, which is why the handlers clear
            // chaceSelectedWell.
            if (ctrlCtCurveAnalysis.SelectedItem == SelectedItem && ctrlCtCurveAnalysis.SelectedWell == selectedWell)
            {
                return;
            }
            // Runs at ApplicationIdle priority, after pending input and rendering. SelectedItem
            // and selectedWell are read when the delegate runs, so several quick changes each
            // redraw with the latest selection.
            this.Dispatcher.BeginInvoke(new Action(
                delegate
                {
                    ctrlCtCurveAnalysis.ShowHiddenGraph(SelectedItem, selectedWell, fitToView);
                })
            , System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void CtrlPlate_OnHighlightUpdate(object sender, WellViewModel well)
        {
            ctrlCtCurveAnalysis.HighlightGraph(well);
        }

        private void initCurveCtrl(AnalysisResult ar)
        {
            // The well list is bound even when no curve data exists.
            PlateViewModel plateViewModel = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            ctrlCtCurveAnalysis.WellList = plateViewModel;

            singleFlrLineArray = getSingleFlrLineArray(MainPage.BaseDocument.Experiment);
            // With no intensity data the method returns before ShowGraph, so the curve control
            // keeps whatever it showed before.
            if (singleFlrLineArray == null)
            {
                return;
            }
            // The target and wells are set before ShowGraph so that the first draw is already
            // filtered.
            ctrlCtCurveAnalysis.SelectedItem = SelectedItem;
            ctrlCtCurveAnalysis.SelectedWell = selectedWell;
            ctrlCtCurveAnalysis.ShowGraph(singleFlrLineArray, ar);
        }

        private ObservableCollection<SingleFlrLine>[,] getSingleFlrLineArray(PellaRa.BridaRa.Models.Experiment exp)
        {
            // Returns null when there are no intensities at all. initCurveCtrl takes that as
            // nothing to draw.
            if (exp.Analysis.CtData.Intensities.Count == 0)
            {
                return null;
            }

            // Eight channel rows are always allocated. For a 96-well plate that gives 8 × 96 = 768
            // slots, and each one is filled or left null.
            int channelCount = 8;
            int wellCount = exp.Plate.PlateType.WellCount;
            ObservableCollection<SingleFlrLine>[,] result = new ObservableCollection<SingleFlrLine>[channelCount, wellCount];
            for (int c = 0; c < channelCount; c++)
            {
                for (int w = 0; w < wellCount; w++)
                {
                    double[] FDatas = exp.Analysis.CtData.GetIntensities(c, w);
                    // Plate.Wells is indexed by the same w as the intensities, so it must hold at
                    // least wellCount entries. A well is skipped when it is omitted or has no data
                    // for that channel.
                    if (FDatas == null || exp.Plate.Wells[w].Omit)
                    {
                        continue;
                    }
                    // Each curve is passed through NumericsMethods.QuanBeautify before points are
                    // created.
                    var data = NumericsMethods.QuanBeautify(FDatas, true);
                    result[c, w] = createSingleFlrLine(c, w, data);
                }
            }

            return result;
        }

        private void cmbCurveColorSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that only remove a selection carry no added item and are ignored.
            if (e.AddedItems.Count > 0)
            {
                KeyValuePair<GraphColorDisplayType, string> item = (KeyValuePair<GraphColorDisplayType, string>)e.AddedItems[0];
                ctrlCtCurveAnalysis.GraphColorDisplayType = item.Key;
            }
        }

        private void initComoboxDataSource()
        {
            #region Color

            // Per-target is listed first, so SelectedIndex 0 makes colouring by target the
            // default.
            List<KeyValuePair<GraphColorDisplayType, string>> graphColorDisplays = new List<KeyValuePair<GraphColorDisplayType, string>>();
            KeyValuePair<GraphColorDisplayType, string> perWell = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.PerWell, I18nHelper.GetMessage("Analysis.Plot.Well"));
            KeyValuePair<GraphColorDisplayType, string> perSample = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.PerSample, I18nHelper.GetMessage("Analysis.Plot.Sample"));
            KeyValuePair<GraphColorDisplayType, string> perTarget = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.PerTarget, I18nHelper.GetMessage("Analysis.Plot.Target"));
            graphColorDisplays.Add(perTarget);
            graphColorDisplays.Add(perWell);
            graphColorDisplays.Add(perSample);
            cmbCurveColorSelect.SelectedValuePath = "Key";
            cmbCurveColorSelect.DisplayMemberPath = "Value";
            cmbCurveColorSelect.ItemsSource = graphColorDisplays;
            // The handler is attached before SelectedIndex is set, so the initial choice already
            // reaches the curve control.
            cmbCurveColorSelect.SelectionChanged += cmbCurveColorSelect_SelectionChanged;
            cmbCurveColorSelect.SelectedIndex = 0;

            #endregion

            #region Type
            // The graph-type combo is wired directly to the curve control's own handler.
            cmbGraphType.SelectionChanged += ctrlCtCurveAnalysis.ComboBox_SelectionChanged;
            cmbGraphType.SelectedIndex = 0;
            #endregion


            #region SingleList
            // The keys "1" and "2" are what cmbDisplayVH_SelectionChanged passes to
            // ctrlWellInfo.Sort.
            List<KeyValuePair<string, string>> displayVhs = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> h = new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            KeyValuePair<string, string> v = new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));
            displayVhs.Add(h);
            displayVhs.Add(v);
            cmbDisplayVH.SelectedValuePath = "Key";
            cmbDisplayVH.DisplayMemberPath = "Value";
            cmbDisplayVH.ItemsSource = displayVhs;
            cmbDisplayVH.SelectedIndex = 0;
            #endregion
        }
        private ObservableCollection<SingleFlrLine> createSingleFlrLine(int c, int w, double[] data)
        {
            var result = new ObservableCollection<SingleFlrLine>();

            // Each value becomes one point on the channel c line. The x position is the index
            // times 0.1, so 401 values span CycleIndex 0.0 to 40.0.
            for (int i = 0; i < data.Length; i++)
            {
                double intensity = data[i];
                SingleFlrLine sflrl = new SingleFlrLine();
                sflrl.ChannelIndex = c;
                sflrl.Intensity = intensity;
                sflrl.CycleIndex = i * 0.1;
                result.Add(sflrl);
            }
            return result;
        }

        private void ExperimentViewModel_OnViewUpdated(object sender, EventArgs e)
        {
            // Rebinds the plate and the well list to the updated wells, then resizes the plate to
            // its render size.
            loadPlate();
            ctrlPlate.SetPlateAsRenderSize();
        }
        private void loadPlate()
        {
            // The well list selects all imported curve items before it is bound to the wells.
            // ctrlPlate.hiddenSelectWells is called last.
            PlateViewModel plateViewModel = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            ctrlPlate.InitDataBind(plateViewModel);
            ctrlWellInfo.SelectAllImportedCurveItems();
            ctrlWellInfo.InitDataBind(plateViewModel);
            ctrlPlate.hiddenSelectWells();
        }

        #region IPcrSubPage 成员

        public void Dispose()
        {
            // The child controls are disposed first. Clearing MainPage then removes this page's
            // handlers from the experiment view model.
            ctrlCtCurveAnalysis.Dispose();
            ctrlPlate.Dispose();
            MainPage = null; // detaches the document's handlers
        }

        #endregion


        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // This page redraws only through its OnAnalysisSuccessEvent and OnViewUpdated
            // handlers, not in response to the click itself.
            UIAnalysisHelper.Analyze(MainPage.BaseDocument, null, false);
        }

        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            UIAnalysisHelper.ShowAnalysisSettings(MainPage.BaseDocument);
        }
        #endregion

        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events with no added item leave the current sort unchanged.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            string value = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;
            ctrlWellInfo.Sort(value);
        }
    }
}
