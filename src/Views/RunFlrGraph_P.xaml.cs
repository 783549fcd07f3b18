/*
 * Shows a run's curves in ctrlFlr next to a plate view and a well list, and follows the run live
 * while the bound document reports IsRunning. A one-second timer copies runtime info into
 * ctrlRunSetting, shows pending warnings, and reloads the curves whenever the experiment's
 * RunFlrIntensityVersion moves on. RawFlrData decides whether raw or calibrated intensities are
 * drawn. Plate and well-list selections are mirrored into each other, and together with the chosen
 * target they build the predicate that shows or hides curves. MainPage must be set before
 * Page_Loaded can bind anything, and setting it to null detaches the page from the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.Algorithms.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.WaitBoxHelper;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using SelectedCellsChangedEventArgs = Microsoft.Windows.Controls.SelectedCellsChangedEventArgs;

namespace PellaRa.BridaRa.View.UI.Views
{
    public partial class RunFlrGraph_P : UserControl, IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Replaced by a new manager each time a run starts; dt_Tick asks it to show any pending
        /// warnings.
        /// </summary>
        private RunWarningMessageManager _runWarningMsgMgr;

        /// <summary>
        /// Stays null until the first Page_Loaded that has a MainPage, so ticks before that do
        /// nothing and the binding in Page_Loaded runs only once.
        /// </summary>
        private RunMonitorViewModel source;

        /// <summary>
        /// Reads the target control's SelectedItem once and caches it; a target change clears the
        /// cache. A null item is not cached, so it is read again on the next access.
        /// </summary>
        private TargetSelectItem selectedDetector
        {
            get
            {
                if (cacheSelectedDetector == null)
                {
                    cacheSelectedDetector = ctrlTargetAndColorSelect.SelectedItem;
                }
                return cacheSelectedDetector;
            }
        }

        /// <summary>
        /// An empty plate selection is turned into a full one before it is cached, so "nothing
        /// selected" behaves as "all wells". A plate selection change clears the cache.
        /// </summary>
        private IList<WellViewModel> selectedWell
        {
            get
            {
                if (cacheSelectedWell == null)
                {
                    if (ctrlPlate.SelectCell == null || ctrlPlate.SelectCell.Count == 0)
                    {
                        ctrlPlate.SelectAll(); //初始状态下全选
                    }
                    cacheSelectedWell = ctrlPlate.SelectCell;
                }
                return cacheSelectedWell;
            }
        }
        
        private TargetSelectItem cacheSelectedDetector;

        private IList<WellViewModel> cacheSelectedWell;

        private Plate plateBackup;

        /// <summary>
        /// Polling timer, enabled only while the document's IsRunning is true.
        /// </summary>
        private DispatcherTimer dt;
        #region IPcrSubPage
        /// <summary>
        /// Wires the child controls, colours curves by well by default, and fills the orientation
        /// combo with two localized entries.
        /// </summary>
        public RunFlrGraph_P()
        {
            InitializeComponent();

            dt = new DispatcherTimer();
            dt.Tick += new EventHandler(dt_Tick);
            dt.Interval = TimeSpan.FromSeconds(1);
            ctrlTargetAndColorSelect.OnTargetSelectChanged += ctrlTargetDisplay_OnTargetCheckChanged;
            ctrlTargetAndColorSelect.OnGraphColorDisplayChanged += ctrlGraphColorDsp_OnGraphColorDisplayChanged;
            ctrlTargetAndColorSelect.SelectedType = GraphColorDisplayType.ByWell;
            ctrlTargetAndColorSelect.IsForRun = true;
            ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            ctrlPlate.OnHighlightUpdate += CtrlPlate_OnHighlightUpdate;
            ctrlWellInfo.dgwellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;
            ctrlWellInfo.IsForAnalysis = true;
            ctrlWellInfo.IsForAnalysis = false;
            ctrlPlate.IsRunFlrGraph = true;
            ctrlPlate.IsWellEditable = false;
            ctrlFlr.ShowTooltip = true;

            ctrlFlr.OnZoomIn += ctrlFlr_OnZoomIn;
            ctrlFlr.OnZoomOut += ctrlFlr_OnZoomOut;
            ctrlFlr.ShowRawData += ctrlFlr_ShowRawData;

            var items = new List<KeyValuePair<string, string>>();

            KeyValuePair<string, string> horizontal = new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            KeyValuePair<string, string> vertical = new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));

            items.Add(horizontal);
            items.Add(vertical);

            // Key ("1" or "2") is what cmbDisplayVH_SelectionChanged passes to ctrlWellInfo.Sort;
            // Value is the text shown.
            this.cmbDisplayVH.SelectedValuePath = "Key";
            this.cmbDisplayVH.DisplayMemberPath = "Value";
            this.cmbDisplayVH.ItemsSource = items;
            this.cmbDisplayVH.SelectedIndex = 0;
        }

        private void ctrlGraphColorDsp_OnGraphColorDisplayChanged(GraphColorDisplayType type)
        {
            ctrlFlr.GraphColorDisplayType = type;
        }

        /// <summary>
        /// Each tick pushes runtime info to the run setting control. Curves are not reloaded while
        /// auto gain is in progress. DisplayRawFlrData returns early itself when the intensity
        /// version has not changed.
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            if (source != null)
            {
                var rtivm = source.RuntimeInfoViewModel;
                var rivm = source.RunInfoViewModel;
                if (rtivm != null)
                {
                    SetRunTimeData(rtivm);
                    if (!rtivm.RuntimeInfo.IsAutoGaining)
                    {
                        DisplayRawFlrData();

                    }
                }
                _runWarningMsgMgr.ShowIfExists();
            }
        }

        /// <summary>
        /// Non-normal experiments, and normal ones with IsUseRawData set, get the experiment's
        /// RawData as is. Otherwise a new calibrated collection is built on every read. The cached
        /// CaliIntensities are used only when they cover at least as many readings as RawData; for
        /// example, 40 raw readings and 38 cached ones trigger a fresh calibration.
        /// </summary>
        private RawFlrDataCollection RawFlrData
        {
            get
            {
                var expmt = MainPage.BaseDocument.ExperimentViewModel.Experiment;
                if (!ExperimentPurpose.IsNormalExperiment(expmt))
                {
                    return expmt.RawData;
                }
                else
                {
                    if (!expmt.IsUseRawData)
                    {
                        var result = new RawFlrDataCollection();
                        if (expmt.CaliIntensities == null ||
                            expmt.CaliIntensities.Count() < expmt.RawData.Count())
                        {
                            foreach (var item in (new CalibrationAlg()).Calibrate(expmt, CalibrationDataType.Empty))
                            {
                                result.Add(item);
                            }
                        }
                        else
                        {
                            foreach (var item in expmt.CaliIntensities)
                            {
                                result.Add(item);
                            }
                        }
                        // Only channels flagged as calibrated are clamped, so 0.4 or -3 becomes 1
                        // there and other channels keep their values. The loops run to
                        // GetValidChannelCount and GetWellCount, so every item must hold at least
                        // that many channels and wells.
                        for (int i = 0; i < result.Count; i++)
                        {
                            for (int j = 0; j < expmt.GetValidChannelCount(); j++)
                            {
                                if (result[i].IsCalibrated[j])
                                {
                                    for (int k = 0; k < expmt.GetWellCount(); k++)
                                    {
                                        if (result[i].Intensities[j][k] < 1)
                                        {
                                            result[i].Intensities[j][k] = 1;
                                        }
                                    }
                                }
                            }
                        }
                        return result;
                    }
                    else
                    {
                        return expmt.RawData;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current data into the graph only when the experiment's intensity version
        /// differs from the last one seen.
        /// </summary>
        private void DisplayRawFlrData()
        {
            int runFlrIntensityVersion = MainPage.BaseDocument.ExperimentViewModel.Experiment.RunFlrIntensityVersion;
            #region 检测frlDataList是否存在新增数据, 如果新增数据则将新的数据添加到RawFlrData
            if (runFlrIntensityVersion == _lastRunFlrIntensityVersion)
            {
                return;
            }
            // The version is stored before the zero check, so a version of 0 is recorded and then
            // skipped until it changes.
            _lastRunFlrIntensityVersion = runFlrIntensityVersion;

            if (runFlrIntensityVersion == 0)
            {
                return;
            }
            // The previous graph count is taken before the list is refilled and feeds the
            // UpdateGraph index below.
            int caliFlrLineCount = RawFlrData.Count();
            int ctrlFlrLineCount = ctrlFlr.RawFlrDataList.Count;
            #endregion

            if (MainPage.BaseDocument.ExperimentViewModel.Experiment.Calibration.Gain.GainType == GainType.Add_Gain && caliFlrLineCount >= 4 && caliFlrLineCount <= 6)
            {
                // The graph list is cleared and refilled with every current item, not only the new
                // ones.
                ctrlFlr.RawFlrDataList.Clear();
                for (int i = 0; i < caliFlrLineCount; i++)
                {
                    ctrlFlr.RawFlrDataList.Add(RawFlrData[i]);
                }
            }
            else
            {
                ctrlFlr.RawFlrDataList.Clear();
                for (int i = 0; i < caliFlrLineCount; i++)
                {
                    ctrlFlr.RawFlrDataList.Add(RawFlrData[i]);
                }
            }
            // The index passed to UpdateGraph is the previous count minus 5, floored at 0. For
            // example, 12 lines give 7 and 3 lines give 0. After a raw/calibrated switch it is 0,
            // and the flag is consumed by this call.
            if (IsCaliIntensitiesChanged) ctrlFlrLineCount = 0;
            ctrlFlr.GraphColorDisplayType = ctrlTargetAndColorSelect.SelectedType;
            ctrlFlr.UpdateGraph(Math.Max(0, ctrlFlrLineCount - 5));
            IsCaliIntensitiesChanged = false;
        }

        /// <summary>
        /// Rebuilds the whole graph under a wait box. The work is invoked on ctrlFlr's dispatcher:
        /// old data is dropped, a fresh list is assigned, and all wells are selected again.
        /// </summary>
        private void ReDisplayRawFlrData()
        {
            WaitBox.Process(x =>
            {
                ctrlFlr.Dispatcher.Invoke(new Action(() =>
                {
                    var rawFlrDataList = RawFlrData;
                    ctrlFlr.ClearOldData();
                    ctrlFlr.RawFlrDataList = createRawFlrData(RawFlrData);
                    ctrlFlr.GraphColorDisplayType = ctrlTargetAndColorSelect.SelectedType;
                    ctrlPlate.SelectAll();
                })
                );
            }, I18nHelper.GetMessage("WaitBox.UpdateFlrCurve"));
        }

        /// <summary>
        /// Starts at 0, so ticks that report version 0 return without drawing.
        /// </summary>
        private int _lastRunFlrIntensityVersion;

        private void SetRunTimeData(RuntimeInfoViewModel rtivm)
        {
            ctrlRunSetting.RuntimeInfo = rtivm;
        }

        /// <summary>
        /// The well cache is cleared before selectedWell is read, so the graph gets the plate's new
        /// selection. The curves are filtered first, then the well list is synchronised and
        /// refreshed.
        /// </summary>
        private void ctrlPlate_OnWellSelectChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            cacheSelectedWell = null;
            ctrlFlr.SelectedWell = selectedWell;
            filterCurveGraph();

            //选择changed的时候，刷新wellInfo选中项
            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            //更新wellInfo列表
            ctrlWellInfo.SelectionChanged();
        }

        /// <summary>
        /// Returns early while the well list is being built. It also returns once after a target
        /// was added or deleted, and that flag is reset here.
        /// _isWellCtrlTableSelectedCellsChangedEnabled is cleared while the list selection is
        /// pushed to the plate, so plate changes made here do not run this path again. The finally
        /// restores it even on failure.
        /// </summary>
        private void dgwellInfo_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ctrlWellInfo.dgwellInfo.SelectedItems.Count > 0)
                ctrlWellInfo.dgwellInfo.ScrollIntoView(ctrlWellInfo.dgwellInfo.SelectedItems[0]);
            if (ctrlWellInfo.isWellInfoCreating) return;

            //如果wellinfo刷新，则清除标志，不执行选择更新
            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }

            if (!ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled) return;
            ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
            try
            {
                PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);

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

        private void WellInfo2WellTableSelect()
        {
            if (ctrlWellInfo.iswellTable_SelectedCellsChanging || ctrlWellInfo.isWellInfoCreating) return;
            try
            {
                ctrlWellInfo.isWellInfo_SelectedCellsChanging = true;
                ctrlPlate.dgPlate.SelectedCells.Clear();
                foreach (var item in ctrlWellInfo.dgwellInfo.SelectedItems)
                {
                    ctrlPlate.addPlateSelectCell((item as WellInfoViewModel).Well);
                }
            }
            finally
            {
                ctrlWellInfo.isWellInfo_SelectedCellsChanging = false;
            }
        }

        private void WellTable2WellInfoSelect()
        {  
            if (ctrlWellInfo.isWellInfo_SelectedCellsChanging) return;
            try
            {
                ctrlWellInfo.iswellTable_SelectedCellsChanging = true;
                ctrlWellInfo.dgwellInfo.SelectedItems.Clear();
                foreach (var item in ctrlPlate.dgPlate.SelectedCells)
                {
                    var dsCell = (item.Item as MyRowWellViewModel).RowWells[item.Column.DisplayIndex];
                    if (ctrlWellInfo.WellInfos == null) return;
                    foreach (var wellInfo in ctrlWellInfo.WellInfos.Where(x => x.Well.WellIndex == dsCell.WellViewModel.WellIndex).ToList())
                    {
                        ctrlWellInfo.dgwellInfo.SelectedItems.Add(wellInfo);
                    }
                }
            }
            finally
            {
                ctrlWellInfo.iswellTable_SelectedCellsChanging = false;
            }              
        }

        /// <summary>
        /// Clears the target cache so filterCurveGraph sees the new item. The well list is filtered
        /// by that item's assay, or by null when no item is given.
        /// </summary>
        private void ctrlTargetDisplay_OnTargetCheckChanged(TargetSelectItem item)
        {
            cacheSelectedDetector = null;
            filterCurveGraph();
            Assay assay = item?.Assay;
            ctrlWellInfo.Filter(assay);
        }

        /// <summary>
        /// The predicate is built at once from the current target and wells, and reading
        /// selectedWell may select all wells. Applying it is invoked at ApplicationIdle priority,
        /// so it runs after higher-priority dispatcher work such as layout and rendering.
        /// </summary>
        private void filterCurveGraph()
        {
            Func<FlrGraphModel, bool> predicate = FlrGraphFilterHelper.getGraphFilter(selectedDetector, selectedWell);
            this.Dispatcher.Invoke(new Action(() =>
            {
                ctrlFlr.ShowHiddenGraphs(predicate);
            }),DispatcherPriority.ApplicationIdle);
        }

        private void CtrlPlate_OnHighlightUpdate(object sender, WellViewModel well)
        {
            ctrlFlr.HighlightGraph(well);
        }

        /// <summary>
        /// Copies the items into a new observable collection; an empty input gives an empty
        /// collection. A null input fails at the Count read.
        /// </summary>
        private ObservableCollection<RawFlrData> createRawFlrData(RawFlrDataCollection data)
        {
            ObservableCollection<RawFlrData> result = new ObservableCollection<RawFlrData>();
            if (data.Count == 0)
            {
                return result;
            }
            foreach (var item in data)
            {
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// int.MinValue marks that Page_Loaded has not drawn yet; after each draw it holds the
        /// plate version that was used.
        /// </summary>
        int plateVersion = int.MinValue;

        /// <summary>
        /// Asks the analysis settings whether the plate setting changed since the stored version,
        /// passing -1 when nothing has been drawn yet.
        /// </summary>
        private bool ckeckNeedReDraw()
        {
            if (plateVersion == int.MinValue)
            {
                return _MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsPlateSettingChanged(-1);
            }
            else
            {
                return _MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsPlateSettingChanged(plateVersion);
            }
        }

        /// <summary>
        /// Binds detectors and wells only on the first load that has a MainPage. Curves are
        /// reloaded when raw data exists and the graph is empty or the plate setting changed. Well
        /// tables are rebuilt once after a plate edit, and the edit flag is cleared.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainPage != null && source == null)
            {
                source = MainPage.BaseDocument.ExperimentViewModel.RunMonitorViewModel;

                ctrlTargetAndColorSelect.Detectors = MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors;

                var pvm = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
                ctrlPlate.InitDataBind(pvm);
                ctrlWellInfo.InitDataBind(pvm);

                // The default filter is built from the selections at this moment; reading
                // selectedWell here may select all wells.
                ctrlFlr.DefalutGrahpFilter = FlrGraphFilterHelper.getGraphFilter(selectedDetector, selectedWell);
            }

            if (_MainPage.BaseDocument.Experiment.RawData.Count > 0)
            {
                if (ctrlFlr.RawFlrDataList.Count == 0 || ckeckNeedReDraw())
                {
                    ctrlFlr.RawFlrDataList = createRawFlrData(RawFlrData);
                    plateVersion = _MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.PlateVersion;
                }
            }

            if (_MainPage.BaseDocument.Experiment.plateEditFlg)
            {
                ctrlWellInfo.createWellTables(); 
                _MainPage.BaseDocument.Experiment.plateEditFlg = false;
            }

            // isWellInfo_SelectedCellsChanging is raised only for the span of SelectAll.
            ctrlWellInfo.isWellInfo_SelectedCellsChanging = true;
            ctrlPlate.SelectAll();
            ctrlWellInfo.isWellInfo_SelectedCellsChanging = false;
        }

        private void ExperimentViewModel_OnClearRunAndResultEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Zooming out gives columns 0 and 2 one star each, so they share the width equally again.
        /// </summary>
        private void ctrlFlr_OnZoomOut(object sender, EventArgs e)
        {
            gridBottom.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            gridBottom.ColumnDefinitions.ElementAt(2).Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Zooming in collapses column 2 to zero pixels, leaving the star space to column 0; column
        /// 1 is untouched.
        /// </summary>
        private void ctrlFlr_OnZoomIn(object sender, EventArgs e)
        {
            gridBottom.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
            gridBottom.ColumnDefinitions.ElementAt(2).Width = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// The flag is set before IsUseRawData is flipped, so the next DisplayRawFlrData redraws
        /// from index 0. Flipping IsUseRawData switches the branch RawFlrData takes for normal
        /// experiments. The graph is then rescaled and rebuilt.
        /// </summary>
        private void ctrlFlr_ShowRawData(object sender, EventArgs e)
        {
            IsCaliIntensitiesChanged = true;
            MainPage.BaseDocument.ExperimentViewModel.Experiment.IsUseRawData = !(MainPage.BaseDocument.ExperimentViewModel.Experiment.IsUseRawData);

            ctrlTargetAndColorSelect.InitComboSelectValue();
            ctrlFlr.SetMaxScale();
            ReDisplayRawFlrData();
        }

        private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsRunning changes are handled; other document properties are ignored.
            if (e.PropertyName == "IsRunning")
            {
                bool isRunning = (sender as PcrDocument).IsRunning;
                // The polling timer runs only during a run; when a run starts, the old curves are
                // cleared and a new warning manager is created.
                // The run's last reading arrives with its end: a followed run gets one last tick.
                if (dt.IsEnabled && !isRunning) dt_Tick(dt, EventArgs.Empty);
                dt.IsEnabled = isRunning;
                if (isRunning)
                {
                    ctrlFlr.ClearOldData();
                    _runWarningMsgMgr = new RunWarningMessageManager(MainPage.BaseDocument);
                }
            }
        }

        /// <summary>
        /// Rebinds only the plate control to the current wells, selects all of them and resizes the
        /// plate; ctrlWellInfo is not rebound here.
        /// </summary>
        private void ExperimentViewModel_OnViewUpdated(object sender, EventArgs e)
        {
            var pvm = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            ctrlPlate.InitDataBind(pvm);
            ctrlPlate.SelectAll();
            ctrlPlate.SetPlateAsRenderSize();
    
        }
        #endregion

        /// <summary>
        /// Set by ctrlFlr_ShowRawData and cleared by the next DisplayRawFlrData.
        /// </summary>
        private bool IsCaliIntensitiesChanged;

        #region IMyPageFromMain Members
        private IPcrMainPage _MainPage;

        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            // Handlers are added each time a non-null page is assigned; the timer and the handlers
            // follow one document, so they leave the previous one first.
            set
            {
                if (_MainPage != null)
                {
                    dt.Stop();
                    _MainPage.BaseDocument.PropertyChanged -= BaseDocument_PropertyChanged;
                    _MainPage.BaseDocument.ExperimentViewModel.OnClearRunAndResultEvent -= ExperimentViewModel_OnClearRunAndResultEvent;
                    _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated -= ExperimentViewModel_OnViewUpdated;
                }
                _MainPage = value;
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.PropertyChanged += new PropertyChangedEventHandler(BaseDocument_PropertyChanged);
                    _MainPage.BaseDocument.ExperimentViewModel.OnClearRunAndResultEvent += ExperimentViewModel_OnClearRunAndResultEvent;
                    _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated += ExperimentViewModel_OnViewUpdated;
                    // The child controls are pointed at the new document. Assigning null leaves
                    // their previous references in place.
                    ctrlRunSetting.Document = _MainPage.BaseDocument;

                    ctrlFlr.ExperimentViewModel = MainPage.BaseDocument.ExperimentViewModel;
                    ctrlTargetAndColorSelect.Experiment = MainPage.BaseDocument.ExperimentViewModel.Experiment;
                    plateBackup = _MainPage.BaseDocument.Experiment.Plate;
                    // A document already running has no IsRunning change to come: its run is followed from here.
                    if (_MainPage.BaseDocument.IsRunning) BaseDocument_PropertyChanged(_MainPage.BaseDocument, new PropertyChangedEventArgs("IsRunning"));
                }
            }
        }
        #endregion

        #region IMyPageNavigateable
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
        
        /// <summary>
        /// Navigation away is always allowed, even during a run.
        /// </summary>
        public bool RequireNavigateOut()
        {
            return true;
        }

        /// <summary>
        /// Navigation in is always allowed.
        /// </summary>
        public bool RequireNavigateIn()
        {
            return true;
        }
        #endregion
        
        /// <summary>
        /// The null checks cover Checked being raised while InitializeComponent is still creating
        /// the named elements. Shows the plate and hides the well list and the orientation combo.
        /// The plate label gets the blue style and the well label the gray one; FindResource throws
        /// if a style is missing.
        /// </summary>
        private void rdPlate_Checked(object sender, RoutedEventArgs e)
        {
            if (rdPlate != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Visible;
                ctrlWellInfo.Visibility = Visibility.Collapsed;
                cmbDisplayVH.Visibility = Visibility.Collapsed;
                Style customBlueFontStyle = (Style) this.FindResource("CustomBlueFontStyle");
                txtPlate.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style) this.FindResource("CustomGrayFontStyle");
                txtWell.Style = customGrayFontStyle;
            }
        }

        /// <summary>
        /// Shows the well list and its orientation combo and swaps the label styles. It then
        /// refreshes the list so it matches the current selection.
        /// </summary>
        private void rdWell_Checked(object sender, RoutedEventArgs e)
        {
            if (rdWell != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Collapsed;
                ctrlWellInfo.Visibility = Visibility.Visible;
                cmbDisplayVH.Visibility = Visibility.Visible;
                Style customBlueFontStyle = (Style) this.FindResource("CustomBlueFontStyle");
                txtWell.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style) this.FindResource("CustomGrayFontStyle");
                txtPlate.Style = customGrayFontStyle;
                ctrlWellInfo.SelectionChanged();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The child controls are disposed first. Assigning null then runs the MainPage setter's
        /// detach path.
        /// </summary>
        public void Dispose()
        {
            ctrlRunSetting.Dispose();
            ctrlPlate.Dispose();
            MainPage = null; // stops the timer and detaches the handlers
        }

        #endregion

        /// <summary>
        /// Events that only deselect carry no added item and are ignored. Otherwise the added
        /// item's Key, "1" for horizontal or "2" for vertical, is passed to the well list's Sort.
        /// </summary>
        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            var type = ((KeyValuePair<String, String>)e.AddedItems[0]).Key;
            ctrlWellInfo.Sort(type);
        }
    }
}
