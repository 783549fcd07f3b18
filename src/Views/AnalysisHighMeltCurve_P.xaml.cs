/*
 * Ties a melt-curve chart, a plate grid and a well-info list to one experiment document so that
 * they show the same wells and analysis result. Setting MainPage is required first: it subscribes
 * to the document's analysis-success and view-updated events, binds both well controls to the
 * plate view model, and unsubscribes again when replaced or cleared by Dispose. Selecting wells on
 * the plate feeds the chart and is mirrored into the list, and selecting rows in the list is
 * copied back to the plate behind a re-entry flag. A successful analysis pushes the new result
 * into all three controls, selects every well and refits the chart. Page_Loaded runs the one-time
 * fit and select-all steps only once a result exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.Models.Analysis;
using PellaRa.BridaRa.Algorithms;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Looks up the display colour for a dye from the experiment's assay render settings.
    /// </summary>
    public class DyeColorHelper
    {
        public static System.Windows.Media.Color GetDyeColor(Experiment exp,Dye dye)
        {
            DyeHelper.UsedDyes.Select(d => d.Name).ToList().IndexOf(dye.Name);
            // Flattens the assays of every detector, takes the first whose DyeName equals the
            // dye's Name and converts its BackColor from a drawing colour to a WPF media colour;
            // First throws InvalidOperationException when no assay carries that dye name.
            return ColorHelper.DrawingColor2MediaColor(exp.Detector_Collection.SelectMany(d => d.Assays).ToList().First(a => a.DyeName == dye.Name).RenderSetting.BackColor);
        }
    }

    public partial class AnalysisHighMeltCurve_P : UserControl, IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Taken from the base-info view model each time MainPage is set.
        /// </summary>
        DetectorViewModels Detectors;
        /// <summary>
        /// Control events are wired here, before any document is attached, so the handlers must
        /// tolerate MainPage being unset until the setter runs.
        /// </summary>
        public AnalysisHighMeltCurve_P()
        {
            this.InitializeComponent();
            ctrlHighMeltCurveAnalysis.OnZoomIn += ctrlHighMeltCurveAnalysis_OnZoomIn;
            ctrlHighMeltCurveAnalysis.OnZoomOut += ctrlHighMeltCurveAnalysis_OnZoomOut;
            ctrlHighMeltCurveAnalysis.OnMeltThresholdChanged += ctrlHighMeltCurveAnalysis_OnMeltThresholdChanged;
            ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            ctrlWellInfo.dgwellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;
            // 列表模式下拉框
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
            // The keys "1" and "2" are what cmbDisplayVH_SelectionChanged passes to
            // ctrlWellInfo.Sort; the values are localized labels.
            KeyValuePair<string,string> horizontal= new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            KeyValuePair<string,string> vertical= new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));
            items.Add(horizontal);
            items.Add(vertical);
            this.cmbDisplayVH.SelectedValuePath = "Key"; 
            this.cmbDisplayVH.DisplayMemberPath = "Value"; 
            this.cmbDisplayVH.ItemsSource = items;
            // Index 0 makes the horizontal order the initial choice.
            this.cmbDisplayVH.SelectedIndex = 0;
        }
        /// <summary>
        /// The plate is the source here: its selected cells go to the chart, then the same
        /// selection is copied into the list, which is refreshed last.
        /// </summary>
        void ctrlPlate_OnWellSelectChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            
            ctrlHighMeltCurveAnalysis.SelectedWell = ctrlPlate.SelectCell;
            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.SelectionChanged();
        }
        /// <summary>
        /// Copies a list selection back to the plate; each early return below skips a selection
        /// change that must not be mirrored.
        /// </summary>
        void dgwellInfo_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            //在调wellInfoControl的InitDataBind一瞬间回调，此时wellInfo_dt已经改变了
            //但SelectedRows还没改，因此不能修改wellTable的选中状态
            if (ctrlWellInfo.isWellInfoCreating)
            {
                return;
            }
            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                // Clearing the flag means only the first selection change after a target add or
                // delete is ignored.
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }
            if (!ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                return;
            }
            // While the flag is false, any nested call of this handler triggered by the copy
            // returns early at the check above; finally restores it even if the copy throws.
            ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
            try
            {
                PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);
                ///这个判断主要是为了在WellInfo中框选多行时避免进行运算（下面的运算会操作数据库，很慢），等点击表格中的行后再触发运算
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
        /// <summary>
        /// Stays true until a load with a result selects all plate wells, so that select-all
        /// happens once per page instance.
        /// </summary>
        bool _isFirstLoad = true;
        /// <summary>
        /// Reset by a successful analysis so the next load refits the chart to the new curves.
        /// </summary>
        bool fittedToView;
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // _MainPage and MainPage return the same field, so both refer to the same document.
            Experiment _experiment = _MainPage.BaseDocument.Experiment;
            if (MainPage.BaseDocument.Experiment.Analysis.Result != null)
            {
                ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                //默认选中全部列
                ctrlWellInfo.SelectAllImportedCurveItems();
            }
            // Without a result the fit, selection copy and select-all steps are all deferred to a
            // later load.
            if (!_experiment.HasResult()) { return; };
            if (!fittedToView)
            {
                ctrlHighMeltCurveAnalysis.FitToView();
                fittedToView = true;
            }
            // The copy runs only when the flag was already true on entry; the next line sets it,
            // so every later load copies the plate selection into the list.
            if (AppHelper.IsFirstEnterAnalysis)
            {
                PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            }
            AppHelper.IsFirstEnterAnalysis = true;
            if (_isFirstLoad)
            {
                ctrlPlate.SelectAll();
                // Flips to false so SelectAll is not repeated on later loads.
                _isFirstLoad = !_isFirstLoad;
            }
        }
       

        IPcrMainPage _MainPage;
        public IPcrMainPage MainPage
        {
            get
            {
                return this._MainPage;
            }
            set
            {
                // The handlers leave the previous document before they are added to the new one.
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent -= ExperimentViewModel_OnAnalysisSuccessEvent;
                    _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated -= ExperimentViewModel_OnViewUpdated;
                }
                this._MainPage = value;
                if (_MainPage == null)
                {
                    return;
                }
                // The order matters: the chart gets its view model before loadPlate binds the
                // plate and list, and IsForMelt is set after binding.
                Detectors = _MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors;
                ctrlHighMeltCurveAnalysis.ExperimentViewModel = _MainPage.BaseDocument.ExperimentViewModel;
                _MainPage.BaseDocument.ExperimentViewModel.OnAnalysisSuccessEvent += ExperimentViewModel_OnAnalysisSuccessEvent;
                

                _MainPage.BaseDocument.ExperimentViewModel.OnViewUpdated += ExperimentViewModel_OnViewUpdated;
                // loadPlate reads MainPage, so it can only run after _MainPage holds the new
                // value.
                loadPlate();
                //调整孔板和wellInfoControl的IsForMelt属性，从app中加载就可以通过该属性来控制是否选择所有孔
                ctrlPlate.IsForMelt = true;
                ctrlWellInfo.IsForMelt = true;

                //MeltCurveAnalysis页面初始化后如果已有序列则需要页面加载数据的值
                if (_MainPage.BaseDocument.Experiment.HasMeltResult())
                {
                    ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the experiment has a melt result; otherwise the controls keep their
        /// previous data.
        /// </summary>
        void ExperimentViewModel_OnAnalysisSuccessEvent(object sender, EventArgs e)
        {
            if (_MainPage.BaseDocument.Experiment.HasMeltResult())
            {
                using (PerformanceHelper.Start(this, "ExperimentViewModel_OnAnalysisSuccessEvent"))
                {
                    AppHelper.IsAnalysisFinsh = true;
                    fittedToView = false;
                    ctrlHighMeltCurveAnalysis.ExperimentViewModel = _MainPage.BaseDocument.ExperimentViewModel;
                    ctrlPlate.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;
                    ctrlWellInfo.AnalysisResult = MainPage.BaseDocument.Experiment.Analysis.Result;

                    // SelectAll runs before SelectedWell is read, so the chart receives every well
                    // rather than the old selection.
                    ctrlPlate.SelectAll();
                    ctrlHighMeltCurveAnalysis.SelectedWell = ctrlPlate.SelectCell;
                    ctrlHighMeltCurveAnalysis.FitToView();
                }
                // Runs outside the timing scope, together with the copy of the new plate selection
                // into the list.
                ctrlHighMeltCurveAnalysis.DelayFitToViewIfPlotterVisible();
                PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            }


        }

        private void ctrlHighMeltCurveAnalysis_OnMeltThresholdChanged(object sender, EventArgs e)
        {
            // A new melt threshold changes the temperatures the list shows, so its temperature
            // columns are rebuilt.
            ctrlWellInfo.UpdateTempColumns();
        }
        private void ctrlHighMeltCurveAnalysis_OnZoomOut(object sender, EventArgs e)
        {
            // Restores row 2 to a star height so the plate again shares the remaining space with
            // the chart.
            mainGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
        }
        private void ctrlHighMeltCurveAnalysis_OnZoomIn(object sender, EventArgs e)
        {
            // The chart takes the plate's height too; zoom out gives it back.
            mainGrid.RowDefinitions[2].Height = new GridLength(0);
        }

        /// <summary>
        /// Plain pass-through to DataContext.
        /// </summary>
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

        #region IViewBase Members

        public void PageNavigated()
        {

        }

        /// <summary>
        /// Leaving this page is always allowed.
        /// </summary>
        public bool RequireNavigateOut()
        {
            return true;
        }

        public bool RequireNavigateIn()
        {
            // Entry is refused until the experiment has a melt result; MainPage must already be
            // set or this throws NullReferenceException.
            if (!MainPage.BaseDocument.Experiment.HasMeltResult()) { return false; }
            return true;
        }

        #endregion
    #region 2024-09-12
        /// <summary>
        /// ViewUpdated后更新孔板上的数据及绑定，然后设置孔板大小
        /// </summary>
        private void ExperimentViewModel_OnViewUpdated(object sender, EventArgs e)
        {
            // The plate is rebound first and only then resized, so the size is computed for the
            // new plate layout.
            loadPlate();
            ctrlPlate.SetPlateAsRenderSize();
        }
        /// <summary>
        /// 用dataBind将Plate里面的信息刷新，包括孔板名字，孔板大小，孔板样本，实验管理的条目的项目名称
        /// </summary>
        void loadPlate()
        {
            // The same plate view model feeds both controls, so the list and the plate index the
            // same wells.
            PlateViewModel plateViewModel =
                MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells; //get from setUp彩色孔板

            ctrlWellInfo.InitDataBind(plateViewModel);
            ctrlPlate.InitDataBind(plateViewModel);
        }
    #endregion

        /// <summary>
        /// Disposes the chart and plate before MainPage is cleared.
        /// </summary>
        public void Dispose()
        {
            ctrlHighMeltCurveAnalysis.Dispose();
            ctrlPlate.Dispose();
            MainPage = null; // detaches the document's handlers
        }

        private void BtnAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // Runs analysis on the whole document; the page picks up the new result only when
            // OnAnalysisSuccessEvent fires.
            UIAnalysisHelper.Analyze(MainPage.BaseDocument, null, false);
        }

        private void BtnAnalysisSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the analysis settings for the current document.
            UIAnalysisHelper.ShowAnalysisSettings(MainPage.BaseDocument);
        }

        // 列表模式
        private void list_checked(object sender, EventArgs e)
        {
            // The null checks skip the switch when this runs before the named controls exist.
            if (this.listRd != null && this.ctrlPlate != null)
            {
                this.ctrlPlate.Visibility = System.Windows.Visibility.Hidden;
                this.ctrlWellInfo.Visibility = System.Windows.Visibility.Visible;
                this.cmbDisplayVH.Visibility = System.Windows.Visibility.Visible;
                // The active mode's label turns blue and the other turns gray.
                Style customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                this.txtList.Style = customBlueFontStyle;
                Style customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                this.WellInfo.Style = customGrayFontStyle;
            }
        }
        // 孔板模式
        private void well_checked(object sender, EventArgs e)
        {
            // Mirrors list_checked: the plate is shown, the list and sort selector are hidden, and
            // the label styles swap.
            if (this.wellRd != null && this.ctrlPlate != null)
            {
                this.ctrlPlate.Visibility = System.Windows.Visibility.Visible;
                this.ctrlWellInfo.Visibility = System.Windows.Visibility.Hidden;
                this.cmbDisplayVH.Visibility = System.Windows.Visibility.Hidden;
                        Style customBlueFontStyle = (Style)this.FindResource("CustomBlueFontStyle");
                        this.WellInfo.Style = customBlueFontStyle;
                        Style customGrayFontStyle = (Style)this.FindResource("CustomGrayFontStyle");
                        this.txtList.Style = customGrayFontStyle;
            }
        }
        /// <summary>
        /// 横向 纵向排序
        /// </summary>
        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so there is no key to sort by.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            // The key decides the order: "1" sorts the list horizontally, "2" vertically.
            string selectedValue = ((KeyValuePair<string, string>)e.AddedItems[0]).Key; //1 横向  2 纵向
            ctrlWellInfo.Sort(selectedValue);
        }
    }
}
