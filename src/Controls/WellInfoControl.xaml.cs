/*
 * Drives a well information panel with three grids: dgwellInfo with one row per well and target,
 * dgStdInfo listing imported standard-curve items, and dgSnpWellInfo for SNP experiments.
 * InitDataBind wraps the plate model, creates WellInfos and binds a filtered, sorted view over it;
 * the analysis, melt, omit and standard-curve members read the plate wrapper, experiment and
 * WellInfos that it sets up. Setting AnalysisResult rebuilds the rows from the plate's wells and
 * fills in Ct, quantity, replicate statistics and, for melt curves, peak temperature and
 * derivative columns. IsForAnalysis, IsForMelt and the experiment type decide which fixed-position
 * columns are visible. Column header clicks go through a nested helper that moves each column
 * through ascending, descending and back to the default well order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PellaRa.BridaRa.Services.Extension;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Windows.Controls;
using Color = System.Windows.Media.Color;
using System.Windows.Media;
using PellaRa.BridaRa.Services;
using SampleInfo = PellaRa.BridaRa.Models.SampleInfo;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;
using DataGridSortingEventArgs = Microsoft.Windows.Controls.DataGridSortingEventArgs;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = Microsoft.Windows.Controls.DataGridLengthUnitType;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// 说明:各孔信息
    /// </summary>
    public partial class WellInfoControl
    {
        #region Properties

        #region Experiment

        /// <summary>
        /// Reads through ExperimentViewModel, which is null until InitDataBind sets it; This_Loaded
        /// checks for it before touching anything that reads the experiment.
        /// </summary>
        private Experiment Experiment
        {
            get
            {
                return this.ExperimentViewModel.Experiment;
            }
        }

        /// <summary>
        /// Taken from the plate wrapper in InitDataBind.
        /// </summary>
        private ExperimentViewModel ExperimentViewModel { get; set; }
        #endregion

        #region IsForAnalysis

        /// <summary>
        /// Changing this goes through IsForAnalysisChangedCallback, which switches the analysis
        /// columns and copies the value to every well model. The AnalysisResult setter turns it on.
        /// </summary>
        public bool IsForAnalysis
        {
            get { return (bool)GetValue(IsForAnalysisDependency); }
            set { SetValue(IsForAnalysisDependency, value); }
        }

        /// <summary>
        /// Defaults to false. WPF runs the callback only when the effective value changes, so
        /// repeated sets to true from the AnalysisResult setter switch columns only once.
        /// </summary>
        public static readonly DependencyProperty IsForAnalysisDependency =
            DependencyProperty.Register("IsForAnalysis", typeof(bool), typeof(WellInfoControl),
                                        new UIPropertyMetadata(false, IsForAnalysisChangedCallback));

        /// <summary>
        /// Positions in dgwellInfo.Columns as laid out in XAML. Columns built at runtime are
        /// appended with Columns.Add, so they never shift these positions.
        /// </summary>
        const int ColIdxCt = 8;
        const int ColIdxCtMean = 9;
        const int ColIdxCtSD = 10;
        const int ColIdxStdCon = 11;
        const int ColIdxCalCon = 12;
        const int ColIdxCalConMean = 13;
        const int ColIdxCalConSD = 14;
        const int ColIdxPeakCount = 15;
        const int ColIdxTargetName = 4;
        const int ColIdxTubeName = 5;

        /// <summary>
        /// The Ct, Ct mean/SD and calculated concentration columns appear only when analysis is on
        /// and melt is off. The standard concentration column follows !isAnalysis whatever the melt
        /// flag is. For example, isAnalysis false with isForMelt true hides the Ct columns and
        /// shows the standard concentration column.
        /// </summary>
        static void IsForAnalysisChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var wc = (WellInfoControl)property;

            // NewValue is the boxed bool, so parsing its string form returns the same value.
            bool isAnalysis = Boolean.Parse(args.NewValue.ToString());

            if (isAnalysis && !wc.isForMelt)
            {
                wc.setWellInfoShowHidden(ColIdxCt, true);
                wc.setWellInfoShowHidden(ColIdxCtMean, true);
                wc.setWellInfoShowHidden(ColIdxCtSD, true);
                wc.setWellInfoShowHidden(ColIdxCalCon, true);
                wc.setWellInfoShowHidden(ColIdxCalConMean, true);
                wc.setWellInfoShowHidden(ColIdxCalConSD, true);

            }
            else
            {
                wc.setWellInfoShowHidden(ColIdxCt, false);
                wc.setWellInfoShowHidden(ColIdxCalCon, false);
                wc.setWellInfoShowHidden(ColIdxCtMean, false);
                wc.setWellInfoShowHidden(ColIdxCalConMean, false);
                wc.setWellInfoShowHidden(ColIdxCtSD, false);
                wc.setWellInfoShowHidden(ColIdxCalConSD, false);
            }
            // Placed after the branch so that it applies in both cases.
            wc.setWellInfoShowHidden(ColIdxStdCon, !isAnalysis);
            wc.setIsForAnalysis(Boolean.Parse(args.NewValue.ToString()));
        }

        /// <summary>
        /// Does nothing until a plate is wrapped. WellViewModelList is null exactly when
        /// plateViewModel is null, so the check also covers the list that the loop iterates.
        /// </summary>
        private void setIsForAnalysis(bool isFor)
        {
            if (WellViewModelList == null)
            {
                return;
            }
            foreach (var wellViewModel in AnalysisWellViewModelList)
            {
                wellViewModel.IsForAnalysis = isFor;
            }
        }

        #endregion

        #region IsWellDragable

        bool _isWellDragAble = false;

        /// <summary>
        /// cmwellInfo is visible only while editing is off. Setting true collapses it.
        /// </summary>
        public bool IsWellEditable
        {
            get
            {
                return _isWellDragAble;
            }
            set
            {
                _isWellDragAble = value;
                if (value == false)
                {
                    this.cmwellInfo.Visibility = Visibility.Visible;
                    return;
                }
                this.cmwellInfo.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Collapsed removes the column from layout instead of leaving an empty gap. idx must be a
        /// valid position in dgwellInfo.Columns, otherwise the indexer throws.
        /// </summary>
        private void setWellInfoShowHidden(int idx, bool show)
        {
            if (show)
            {
                this.dgwellInfo.Columns[idx].Visibility = Visibility.Visible;
            }
            else
            {
                this.dgwellInfo.Columns[idx].Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region IsForMelt

        /// <summary>
        /// Backing field, also read by the IsForAnalysis callback, so turning melt on blocks the
        /// analysis columns from being shown there.
        /// </summary>
        bool isForMelt;
        /// <summary>
        /// A plain property, so every set reapplies column visibility. True hides every Ct and
        /// concentration column, including standard concentration, and shows peak count. False
        /// hides only peak count and leaves the others as they are; the IsForAnalysis callback or
        /// setColumnsVisbiltiy must show them again.
        /// </summary>
        public bool IsForMelt
        {
            get
            {
                return this.isForMelt;
            }
            set
            {
                this.isForMelt = value;
                if (this.IsForMelt)
                {
                    this.setWellInfoShowHidden(ColIdxCt, false);
                    this.setWellInfoShowHidden(ColIdxCtMean, false);
                    this.setWellInfoShowHidden(ColIdxCtSD, false);
                    this.setWellInfoShowHidden(ColIdxStdCon, false);
                    this.setWellInfoShowHidden(ColIdxCalCon, false);
                    this.setWellInfoShowHidden(ColIdxCalConMean, false);
                    this.setWellInfoShowHidden(ColIdxCalConSD, false);

                    this.setWellInfoShowHidden(ColIdxPeakCount, true);

                }
                else
                {
                    this.setWellInfoShowHidden(ColIdxPeakCount, false);
                }
                this.setIsForMelt();
            }
        }

        /// <summary>
        /// Copies the melt flag to each well model. InitDataBind calls it so that a flag set before
        /// any plate was bound still reaches the wells.
        /// </summary>
        private void setIsForMelt()
        {
            if (WellViewModelList == null)
            {
                return;
            }
            foreach (var wellViewModel in AnalysisWellViewModelList)
            {
                wellViewModel.IsForMelt = this.IsForMelt;
            }
        }

        #endregion

        #region AnalysisResult

        AnalysisResult analysisResult;

        /// <summary>
        /// The order matters. IsForAnalysis is set first so createWellTables fills each well's row
        /// list and analysis values. Melt columns come after the rows exist, because
        /// resetMeltTableColumns takes a maximum over WellInfos. The standard-curve tab is
        /// refreshed last.
        /// </summary>
        public AnalysisResult AnalysisResult
        {
            get
            {
                return analysisResult;
            }
            set
            {
                analysisResult = value;
                this.IsForAnalysis = true;
                createWellTables();
                if (this.IsForMelt)
                {
                    this.initMeltTableColumns();
                    this.resetMeltTableColumns();
                }

                setStdItemVisibility();
                setStdDataSource();
            }
        }

        #endregion

        #region Properties

        private List<WellViewModel> cachedWellViewModelList;

        /// <summary>
        /// Flattens the plate's rows into wells, row by row, on first read after InitDataBind
        /// clears the cache. Returns null while no plate is wrapped.
        /// </summary>
        public List<WellViewModel> WellViewModelList
        {
            get
            {
                // Built once per plate model and then cached; InitDataBind drops it.
                if (plateViewModel != null && cachedWellViewModelList == null)
                {
                    cachedWellViewModelList = new List<WellViewModel>();
                    foreach (var rowWellViewModel in plateViewModel)
                    {
                        foreach (var analysisResultWellViewModel in rowWellViewModel.RowWells)
                        {
                            cachedWellViewModelList.Add(analysisResultWellViewModel.WellViewModel);
                        }
                    }
                }
                return cachedWellViewModelList;
            }
        }

        private List<AnalysisResultWellViewModel> cachedAnalysisWellViewModelList;

        /// <summary>
        /// Unlike WellViewModelList, builds a new list on every read. Callers that loop take one
        /// copy with ToArray. Returns null before any plate is wrapped.
        /// </summary>
        private List<AnalysisResultWellViewModel> AnalysisWellViewModelList
        {
            get
            {
                if (plateViewModel != null)
                {
                    cachedAnalysisWellViewModelList = new List<AnalysisResultWellViewModel>();
                    foreach (var rowWellViewModel in plateViewModel)
                    {
                        foreach (var analysisResultWellViewModel in rowWellViewModel.RowWells)
                        {
                            cachedAnalysisWellViewModelList.Add(analysisResultWellViewModel);
                        }
                    }
                }
                return cachedAnalysisWellViewModelList;
            }
        }

        /// <summary>
        /// Row source for dgwellInfo, created in InitDataBind. Its OnTargetAddedOrDelete event
        /// feeds IsTargetAddedOrDeleted.
        /// </summary>
        public WellInfos WellInfos;

        /// <summary>
        /// Default collection view over WellInfos. It carries the assay filter, and its sort
        /// descriptions decide the order of rows in the grid.
        /// </summary>
        public ICollectionView WellInfosView { get; private set; }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Enumerates plate rows, each exposing RowWells; both flattened well lists are built from
        /// it.
        /// </summary>
        private MyPlateViewModel plateViewModel;

        /// <summary>
        /// Each call makes a new wrapper, so row and well wrappers from an earlier plate are
        /// dropped.
        /// </summary>
        private void initMyPlateViewModel(PlateViewModel wells)
        {
            this.plateViewModel = new MyPlateViewModel(wells);
        }

        #endregion

        #region Init

        /// <summary>
        /// Must run before the analysis, melt, omit and standard-curve members, which all read the
        /// plate wrapper, the experiment or WellInfos. Rows are not created here; createWellTables
        /// (through the AnalysisResult setter) fills WellInfos later.
        /// </summary>
        public void InitDataBind(PlateViewModel wells)
        {
            initMyPlateViewModel(wells);
            // Cleared after the new wrapper is set so that the next read rebuilds the list from
            // the new plate.
            cachedWellViewModelList = null;
            ExperimentViewModel = plateViewModel.ExperimentViewModel;

            setIsForMelt();

            // Appends extra sample columns, so it must come after the XAML columns exist.
            buildWellInfoTableCol();
            setStdItemVisibility();

            WellInfos = new WellInfos(wells, false);
            WellInfos.OnTargetAddedOrDelete += WellInfos_OnTargetAddedOrDelete;
            WellInfosView = CollectionViewSource.GetDefaultView(WellInfos);
            WellInfosView.Filter = FilterItems;
            // Setting null first detaches the grid from any previous view before the new one is
            // bound.
            dgwellInfo.ItemsSource = null;
            dgwellInfo.ItemsSource = WellInfosView;
            // Kept as the target of header-click sorting in dgwellInfo_Sorting.
            view = CollectionViewSource.GetDefaultView(dgwellInfo.ItemsSource);
            dgwellInfo.SelectedItems.Clear();
            // The default order is by well number, then by channel, the same pair that sortHelper
            // appends to every sort.
            view.SortDescriptions.Add(new SortDescription(SortMemberWellNum, ListSortDirection.Ascending));
            // Default order is well number, then channel. sortHelper appends the same pair to
            // every sort.
            view.SortDescriptions.Add(new SortDescription(SortMemberChannel, ListSortDirection.Ascending));
        }

        /// <summary>
        /// 所有选中项目
        /// </summary>
        /// <returns>选中列表项目</returns>
        private List<WellInfoViewModel> SelectedWellInfo
        {
            // A snapshot of the selected rows. The cast holds because dgwellInfo is bound to
            // WellInfos, whose items are WellInfoViewModel.
            get { return dgwellInfo.SelectedItems.Cast<WellInfoViewModel>().ToList(); }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Stores the assay even before binding; FilterItems reads the field, so it also applies
        /// once InitDataBind attaches the filter. Null shows every row.
        /// </summary>
        public void Filter(Assay assay)
        {
            targetAssay = assay;
            if (WellInfosView != null)
            {
                WellInfosView.Refresh();
            }
        }

        /// <summary>
        /// With no assay, every row passes. Rows without a target always pass. Otherwise dye and
        /// assay name must both match: a target with dye "X" and assay "Y" gives "X-Y", which is
        /// compared with the same key built from targetAssay. Items of any other type are hidden.
        /// </summary>
        bool FilterItems(object obj)
        {
            if (targetAssay == null)
            {
                return true;
            }
            var item = obj as WellInfoViewModel;
            if (item != null)
            {
                if (item.Target == null)
                {
                    return true;
                }

                return AssayName(item.Target.DyeName, item.Target.AssayName) == AssayName(targetAssay.DyeName, targetAssay.Name);
            }
            return false;
        }

        private string AssayName(string dye, string name)
        {
            return dye + "-" + name;
        }

        #endregion

        #region KTColumns

        /// <summary>
        /// Names of sample columns to add to the grid. Only names present in the experiment's
        /// column setting become columns, in the order of this list.
        /// </summary>
        List<string> MoreSampleInfo = new List<string>();

        /// <summary>
        /// Called once per InitDataBind, after the XAML columns, so the added columns go to the
        /// end.
        /// </summary>
        void buildWellInfoTableCol()
        {
            var columns = plateViewModel.PlateViewModel.Experiment.ColumnSetting.GetSampleColumns();
            foreach (var item in MoreSampleInfo)
            {
                var sc = columns.FirstOrDefault(c => c.Name == item);
                if (sc != null)
                {
                    var column = CreateTextColumn(sc);
                    dgwellInfo.Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// The binding path is Well.&lt;column name&gt; on each row, and the header is the column's
        /// localized name. Width starts at 100 with a minimum of 80.
        /// </summary>
        private DataGridTextColumn CreateTextColumn(ColumnDef sc)
        {
            var column = new DataGridTextColumn();
            column.MinWidth = 80;
            column.Width = 100;
            column.Binding = new Binding("Well." + sc.Name);
            column.Header = sc.GetLocalizedName();
            return column;
        }

        /// <summary>
        /// Rebuilds all rows: one per target of each well, or one target-less row for a well
        /// without targets. With analysis on, each well's WellInfoViewModelList is rebuilt with the
        /// same row objects. WellInfos.Clear runs before the null check, so WellInfos must already
        /// exist from InitDataBind. isWellInfoCreating is reset in finally, also on the early
        /// return or an exception.
        /// </summary>
        public void createWellTables()
        {
            try
            {
                isWellInfoCreating = true;
                WellInfos.Clear();
                if (WellViewModelList == null)
                {
                    return;
                }

                WellInfoViewModel wt = null;
                // One read of the property, which builds a fresh list on each read.
                foreach (var item in AnalysisWellViewModelList.ToArray())
                {
                    if (IsForAnalysis)
                    {
                        if (item.WellInfoViewModelList == null)
                        {
                            item.WellInfoViewModelList = new List<WellInfoViewModel>();
                        }
                        else
                        {
                            item.WellInfoViewModelList.Clear();
                        }
                    }
                    // A well with no targets still gets a row with a null target, which
                    // FilterItems always shows.
                    if (item.WellViewModel.Targets.Count() > 0)
                    {
                        foreach (var target in item.WellViewModel.Targets)
                        {
                            wt = createWellInfoWithAnalyasisReslut(item.WellViewModel, target);
                            WellInfos.Add(wt);
                            if (IsForAnalysis)
                            {
                                item.WellInfoViewModelList.Add(wt);
                            }
                        }
                    }
                    else
                    {
                        var wellInfo = new WellInfoViewModel(item.WellViewModel, null);
                        WellInfos.Add(wellInfo);
                        if (IsForAnalysis)
                        {
                            item.WellInfoViewModelList.Add(wellInfo);
                        }
                    }
                }



            }
            finally
            {
                isWellInfoCreating = false;
            }
        }

        /// <summary>
        /// Orders rows by well index, then channel. Target-less rows get channel -1, so they sort
        /// ahead of any non-negative channel of the same well.
        /// </summary>
        private void sortWellTable()
        {
            var lstWells = (from w1 in this.WellInfos

                            let channel = w1.Target != null ? w1.Target.GetChannel() : -1
                            orderby w1.Well.Well.WellIndex, channel
                            select w1).ToList();
        }

        /// <summary>
        /// Always returns a new row. Analysis values are added only when AnalysisResult is set and
        /// IsForAnalysis is on. The Ct result is looked up by well index and zero-based channel:
        /// target channel 1 reads index 0.
        /// </summary>
        private WellInfoViewModel createWellInfoWithAnalyasisReslut(WellViewModel item, TargetSelectViewModel target)
        {
            WellInfoViewModel wt = new WellInfoViewModel(item, target);

            if (AnalysisResult != null && IsForAnalysis)
            {
                var ctResult = this.AnalysisResult.GetWcResult(item.WellIndex, target.Channel - 1);
                var wellCount = this.AnalysisResult.WcResults.Where(w => w.Concentration > 0).Count();
                // Replicate statistics from the experiment. Means and SDs are copied only when
                // this well's own Ct is positive or its concentration is at least 1.
                var scResult = this.Experiment.GetCtScResult(ctResult);

                if (scResult != null)
                {
                    if (ctResult.Ct > 0)
                    {

                        wt.CtMean = scResult.CtMean;
                        wt.CtSD = scResult.CtSD;
                    }
                    if (ctResult.Concentration >= 1)
                    {

                        wt.ConcentrationSD = scResult.ConcentrationSD;
                        wt.ConcentrationMean = scResult.ConcentrationMean;
                    }
                }

                // The lifted comparison is false when ctResult is null, so a missing result leaves
                // CtValue unset.
                if (ctResult?.Ct > 0)
                {
                    // Two decimals: a Ct of 23.456 is shown as "23.46".
                    wt.CtValue = Math.Round(ctResult.Ct, 2).ToString();
                }
                // Empty when there is no result or the concentration is zero; negative values are
                // still formatted.
                var quantity = "";
                if (ctResult != null && ctResult.Concentration != 0)
                {
                    quantity = ConcentrationHelper.Format(ctResult.Concentration);
                }
                wt.QuantityAnalysis = quantity;

                // Peak lists are filled only for melt, through the same lookup that
                // UpdateTempColumns uses.
                if (IsForMelt)
                {
                    setMeltResultcreateWellInfoWithAnalyasisReslut(wt, item, target);
                }

            }
            return wt;
        }

        #endregion

        #region Events

        /// <summary>
        /// Only ever sets the public flag to true; this handler never resets it.
        /// </summary>
        void WellInfos_OnTargetAddedOrDelete(object sender, EventArgs e)
        {
            IsTargetAddedOrDeleted = true;
        }

        /// <summary>
        /// Column visibility is applied on load only once an experiment model exists, because
        /// setColumnsVisbiltiy reads the experiment type.
        /// </summary>
        void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ExperimentViewModel != null)
            {
                setColumnsVisbiltiy();
            }
        }

        private ICollectionView view;
        private Assay targetAssay;
        public bool IsTargetAddedOrDeleted;
        public bool iswellTable_SelectedCellsChanging = false;
        public bool isTargetSetting;
        /// <summary>
        /// True only while createWellTables is running.
        /// </summary>
        public bool isWellInfoCreating = false;
        public bool IsWellToTable;
        public bool isWellInfo_SelectedCellsChanging = false;
        /// <summary>
        /// Receives the standard-curve rows currently selected in dgStdInfo.
        /// </summary>
        public delegate void StdItemsSelcted(List<StdWellInfoViewModel> selectedStdWells);

        /// <summary>
        /// Raised from dgStdInfo_SelectionChanged.
        /// </summary>
        public event StdItemsSelcted OnStdItemsSelcted;

        #endregion
        /// <summary>
        /// Property paths used as sort keys. Sorting on the dye column is redirected to the channel
        /// path in dgwellInfo_Sorting.
        /// </summary>
        private static string SortMemberWellNum = "WellNum";
        private static string SortMemberChannel = "Target.Channel";
        private static string SortMemberDyeName = "Target.DyeName";
        private SortDescription defualtSortDescription = new SortDescription(SortMemberWellNum, ListSortDirection.Ascending);
        public Dictionary<string, SortDescription> sortDic = new Dictionary<string, SortDescription>();

        /// <summary>
        /// Keeps per-column click state for the whole life of the control. Its default and
        /// secondary keys match the initial sort set in InitDataBind.
        /// </summary>
        private WellInfoControl.DataGridThreeStatusSortHelper sortHelper
            = new WellInfoControl.DataGridThreeStatusSortHelper(new SortDescription(SortMemberWellNum, ListSortDirection.Ascending), new SortDescription(SortMemberChannel, ListSortDirection.Ascending));

        /// <summary>
        /// 孔信息构造函数
        /// </summary>
        public WellInfoControl()
        {
            // dgwellInfo exists only after InitializeComponent, so the Sorting hook must come
            // after it.
            InitializeComponent();

            this.dgwellInfo.Sorting += dgwellInfo_Sorting;
        }

        /// <summary>
        /// Replaces the grid's built-in sort: the view's descriptions are rebuilt from the helper.
        /// Handled stops the grid from sorting or changing the column's SortDirection itself. view
        /// is set in InitDataBind, so this depends on binding first.
        /// </summary>
        void dgwellInfo_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var descriptions = this.view.SortDescriptions;
            descriptions.Clear();

            var path = e.Column.SortMemberPath;
            // Sorting by dye sorts by channel instead, giving [channel, well number, channel].
            if (SortMemberDyeName == path) path = SortMemberChannel;
            foreach (var item in this.sortHelper.GetSortDescriptions(path))
            {
                descriptions.Add(item);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Melting experiment types hide the target and tube name columns. Melt mode shows peak
        /// count and stops there. Analysis mode shows the three Ct columns; for SNP it hides all
        /// concentration columns, otherwise it shows calculated concentration and hides standard
        /// concentration. Without analysis, the Ct and calculated columns are hidden and standard
        /// concentration is shown unless the experiment is SNP.
        /// </summary>
        private void setColumnsVisbiltiy()
        {
            if (Experiment.Experiment_Property.ExperimentType == ExperimentType.MeltingCurve ||
                Experiment.Experiment_Property.ExperimentType == ExperimentType.MultipleMelting)
            {
                dgwellInfo.Columns[ColIdxTargetName].Visibility = Visibility.Collapsed;
                dgwellInfo.Columns[ColIdxTubeName].Visibility = Visibility.Collapsed;
            }

            if (IsForMelt)
            {
                this.setWellInfoShowHidden(ColIdxPeakCount, true);
                return;
            }

            if (IsForAnalysis)
            {
                dgwellInfo.Columns[ColIdxCt].Visibility = Visibility.Visible;
                dgwellInfo.Columns[ColIdxCtMean].Visibility = Visibility.Visible;
                dgwellInfo.Columns[ColIdxCtSD].Visibility = Visibility.Visible;
                if (IsSNP)
                {
                    // For SNP, we don't need Concentration.
                    dgwellInfo.Columns[ColIdxCalCon].Visibility = Visibility.Collapsed;
                    dgwellInfo.Columns[ColIdxStdCon].Visibility = Visibility.Collapsed;
                    dgwellInfo.Columns[ColIdxCalConMean].Visibility = Visibility.Collapsed;
                    dgwellInfo.Columns[ColIdxCalConSD].Visibility = Visibility.Collapsed;
                    return;
                }

                dgwellInfo.Columns[ColIdxCalCon].Visibility = Visibility.Visible;
                dgwellInfo.Columns[ColIdxStdCon].Visibility = Visibility.Collapsed;

                dgwellInfo.Columns[ColIdxCalConMean].Visibility = Visibility.Visible;
                dgwellInfo.Columns[ColIdxCalConSD].Visibility = Visibility.Visible;

            }
            else
            {
                dgwellInfo.Columns[ColIdxCt].Visibility = Visibility.Collapsed;
                if (IsSNP)
                {
                    dgwellInfo.Columns[ColIdxStdCon].Visibility = Visibility.Collapsed;
                    dgwellInfo.Columns[ColIdxCalCon].Visibility = Visibility.Collapsed;
                }
                else
                {
                    dgwellInfo.Columns[ColIdxStdCon].Visibility = Visibility.Visible;
                    dgwellInfo.Columns[ColIdxCalCon].Visibility = Visibility.Collapsed;
                }

                dgwellInfo.Columns[ColIdxCt].Visibility = Visibility.Collapsed;
                dgwellInfo.Columns[ColIdxCalConMean].Visibility = Visibility.Collapsed;
                dgwellInfo.Columns[ColIdxCtMean].Visibility = Visibility.Collapsed;
                dgwellInfo.Columns[ColIdxCtSD].Visibility = Visibility.Collapsed;
                dgwellInfo.Columns[ColIdxCalConSD].Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Scrolls to the first entry of SelectedItems; does nothing when nothing is selected.
        /// </summary>
        public void SelectionChanged()
        {
            if (dgwellInfo.SelectedItems.Count > 0)
            {
                dgwellInfo.ScrollIntoView(dgwellInfo.SelectedItems[0]);
            }
        }

        #region Sort

        private List<WellInfoViewModel> sortedWt;
        /// <summary>
        /// "1" sorts by the whole well name as a string, so "A10" comes before "A2". Any other
        /// value sorts by characters 1-2 and then character 0, which is column-major: "A03", "B03",
        /// "A04". That branch needs names at least three characters long, or Substring throws.
        /// </summary>
        public void Sort(string sort)
        {
            if (this.WellInfos == null)
            {
                return;
            }
            if (sort.Equals("1"))
            {
                sortedWt = (from w1 in this.WellInfos
                            orderby w1.Well.Well.Name
                            select w1).ToList();
            }
            else
            {
                sortedWt = (from w1 in this.WellInfos
                            orderby w1.Well.Well.Name.Substring(1, 2), w1.Well.Well.Name.Substring(0, 1)
                            select w1).ToList();
            }
            // Renumbers rows, which is what reorders the grid, since the view sorts by WellNum.
            resetIndex();
        }

        /// <summary>
        /// Renumbers WellNum from 1 in the new order and refills the list.
        /// </summary>
        private void resetIndex()
        {
            // Safe to clear first because sortedWt holds the same row objects. Numbers start at 1:
            // three rows become 1, 2, 3.
            this.WellInfos.Clear();
            int i = 1;
            for (int x = 0; x < sortedWt.Count; x++)
            {
                var wt = sortedWt[x];
                wt.WellNum = i++;
                this.WellInfos.Add(wt);
            }
        }

        #endregion

        /// <summary>
        /// For SNP
        /// </summary>
        /// <param name="wellList">Selected wellList</param>
        public void SetSelectedCells(List<WellViewModel> wellList)
        {
            // For SNP
            SetWellInfoSelectedWhenSNP(wellList);
        }

        #region Std items

        /// <summary>
        /// True only when a standard-curve setting exists, the imported setting is in use, and it
        /// has at least one sampling cycle.
        /// </summary>
        public bool HasImportedStdCurve
        {
            get
            {
                return this.StandardCurveSetting != null
                    && this.StandardCurveSetting.IsUsedImportedSetting
                    && this.StandardCurveSetting.ImportedSetting.GetSamplingCycleCount() > 0;
            }
        }

        /// <summary>
        /// Null when the analysis has no setting. Reading it goes through Experiment, so it needs
        /// ExperimentViewModel.
        /// </summary>
        StandardCurveSetting StandardCurveSetting
        {
            get
            {
                if (this.Experiment.Analysis.Setting == null) return null;
                return this.Experiment.Analysis.Setting.StdCurveSetting;
            }
        }

        /// <summary>
        /// Selects all standard rows only while their tab is shown.
        /// </summary>
        public void SelectAllImportedCurveItems()
        {
            if (tiStd.Visibility == Visibility.Visible)
            {
                dgStdInfo.SelectAll();
            }
        }

        private void setStdItemVisibility()
        {
            // && binds tighter than ?:, and the null check short-circuits so HasImportedStdCurve
            // never reads a missing experiment.
            tiStd.Visibility = ExperimentViewModel != null && HasImportedStdCurve ? Visibility.Visible : Visibility.Collapsed;
            if (tiStd.Visibility != Visibility.Visible)
            {
                // Switches to the wells tab so a hidden tab is not left selected.
                tc.SelectedItem = tiWells;
            }
        }

        private void dgStdInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event; marking it handled keeps it from
            // reaching enclosing selectors such as the tab control.
            e.Handled = true;
            OnStdItemsSelcted?.Invoke(dgStdInfo.SelectedItems.Cast<StdWellInfoViewModel>().ToList());
        }

        /// <summary>
        /// The same list object is reused. A List raises no change notifications, so
        /// setStdDataSource sets ItemsSource to null before assigning it again to make the grid
        /// read it anew.
        /// </summary>
        private List<StdWellInfoViewModel> StdInfoSourceList = new List<StdWellInfoViewModel>();

        /// <summary>
        /// One row per curve of each used assay that has a non-negative imported id and matches an
        /// experiment assay by detector name, channel and name. Standard well indexes are numbered
        /// after the plate wells: with 96 wells, imported index 0 becomes 96. Index is 1-based and
        /// runs across all assays; skipped assays use no numbers.
        /// </summary>
        private void setStdDataSource()
        {
            if (this.StandardCurveSetting == null || !this.StandardCurveSetting.IsUsedImportedSetting)
            {
                return;
            }

            var assays = this.Experiment.Detector_Collection.SelectMany(d => d.Assays).ToList();
            int index = 0;
            StdInfoSourceList.Clear();
            foreach (var usedAssay in this.StandardCurveSetting.ImportedSetting.UsedAssays)
            {
                if (usedAssay.ImportedAssayId < 0) continue;

                var assay = assays.FirstOrDefault(x => x.Detector.Name == usedAssay.DetectorName
                   && x.ChannelIndex == usedAssay.ChannelIndex && x.Name == usedAssay.AssayName);
                if (assay == null) continue;

                var importedAssay = this.StandardCurveSetting.ImportedSetting.GetImportedAssay(usedAssay);
                foreach (var curve in importedAssay.Curves)
                {
                    var stdWellIndex = this.StandardCurveSetting.ImportedSetting.GetExWellIndex(usedAssay, curve) + this.Experiment.GetWellCount();
                    // Standard wells have their Ct results in ExWcResults, not in the plate's
                    // results.
                    var ctResult = this.Experiment.Analysis.Result.ExWcResults.FirstOrDefault(x => x.WellIndex == stdWellIndex);
                    var ctscResult = (this.Experiment.GetStandardCtScResult(assay, curve.Concentration));
                    var item = new StdWellInfoViewModel(curve, usedAssay, assay);
                    item.WellIndex = stdWellIndex;
                    this.StdInfoSourceList.Add(item);

                    if (ctscResult != null)
                    {
                        // "0.##" keeps up to two decimals and drops trailing zeros: 23.456 gives
                        // "23.46", 23.4 gives "23.4", 23 gives "23".
                        item.CtMean = ctscResult.CtMean.ToString("0.##");
                        item.CtSD = ctscResult.CtSD.ToString("0.##");

                        item.ConcentrationMean = ConcentrationHelper.Format(ctscResult.ConcentrationMean);
                        item.ConcentrationSD = ctscResult.ConcentrationSD.ToString("0.##");
                    }

                    if (ctResult != null)
                    {
                        item.Ct = ctResult.Ct.ToString("0.##");
                        item.CalQuantity = ConcentrationHelper.Format(ctResult.Concentration);
                    }

                    item.Index = (index + 1).ToString();
                    index++;
                }
            }
            dgStdInfo.ItemsSource = null;
            dgStdInfo.ItemsSource = StdInfoSourceList;
        }

        #endregion

        #region Columns by meling

        /// <summary>
        /// Attached flags mark the generated melt columns so that resetMeltTableColumns can find
        /// them among all grid columns. Both default to false, so columns declared in XAML are
        /// never marked.
        /// </summary>
        public static void SetIsColumnTemp(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnTempProperty, value);
        }
        public static bool GetIsColumnTemp(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnTempProperty);
        }

        public static readonly DependencyProperty IsColumnTempProperty =
            DependencyProperty.RegisterAttached("IsColumnTemp", typeof(bool), typeof(PlateControl), new FrameworkPropertyMetadata(false));

        public static void SetIsColumnDerivative(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnDerivativeProperty, value);
        }
        public static bool GetIsColumnDerivative(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnDerivativeProperty);
        }

        public static readonly DependencyProperty IsColumnDerivativeProperty =
            DependencyProperty.RegisterAttached("IsColumnDerivative", typeof(bool), typeof(PlateControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Binds to the row's TemperatureList at idx and starts collapsed. The header message gets
        /// the one-based number idx + 1.
        /// </summary>
        private DataGridTextColumn CreateTempColumn(int idx)
        {
            var column = new DataGridTextColumn();
            column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            column.Binding = new Binding("TemperatureList[" + idx + "]");
            column.Header = I18nHelper.GetMessage("SetupView.SetupPlate.TmA", idx + 1);
            column.Visibility = Visibility.Collapsed;
            return column;
        }

        /// <summary>
        /// The header is the localized text followed by the one-based number, so idx 0 gives
        /// "...1".
        /// </summary>
        private DataGridTextColumn CreateDerivativeListColumn(int idx)
        {
            var column = new DataGridTextColumn();
            column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            column.Binding = new Binding("DerivativeList[" + idx + "]");
            column.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Derivative") + (idx + 1);
            column.Visibility = Visibility.Collapsed;

            return column;
        }

        /// <summary>
        /// Runs once per control, so setting AnalysisResult again does not add duplicate columns.
        /// </summary>
        private void initMeltTableColumns()
        {
            if (this.meltColInited)
            {
                return;
            }
            this.createMeltTableColumns();
            this.meltColInited = true;
        }

        /// <summary>
        /// Shows the first N temperature and first N derivative columns in grid order, where N is
        /// the largest ValidPeakCount of any row, and collapses the rest. With N = 2, pairs 1 and 2
        /// are visible; an N above 20 shows all 20. Max over an empty WellInfos throws
        /// InvalidOperationException, so rows must exist first.
        /// </summary>
        private void resetMeltTableColumns()
        {
            int maxTemp = WellInfos.Max(wi => wi.ValidPeakCount);
            int maxDeri = WellInfos.Max(wi => wi.ValidPeakCount);

            for (int i = 0; i < dgwellInfo.Columns.Count; i++)
            {
                var column = dgwellInfo.Columns[i];
                if (GetIsColumnTemp(column))
                {
                    if (maxTemp == 0)
                    {
                        column.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        column.Visibility = Visibility.Visible;
                        maxTemp--;
                    }
                }
                if (GetIsColumnDerivative(column))
                {
                    if (maxDeri == 0)
                    {
                        column.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        column.Visibility = Visibility.Visible;
                        maxDeri--;
                    }
                }
            }
        }

        /// <summary>
        /// Adds MaxColumnCount pairs, interleaved as temperature then derivative, after all
        /// existing columns.
        /// </summary>
        private void createMeltTableColumns()
        {
            var peakCount = MaxColumnCount;
            for (int i = 0; i < peakCount; i++)
            {
                var column = CreateTempColumn(i);
                SetIsColumnTemp(column, true);
                dgwellInfo.Columns.Add(column);

                var derivativeColumn = CreateDerivativeListColumn(i);
                SetIsColumnDerivative(derivativeColumn, true);
                dgwellInfo.Columns.Add(derivativeColumn);
            }
        }

        /// <summary>
        /// The number of peaks per row that can be shown.
        /// </summary>
        const int MaxColumnCount = 20;
        private bool meltColInited = false;

        /// <summary>
        /// Refreshes peak lists for every row from AnalysisResult.MeltResult, which must already be
        /// set. Each row's lists are cleared first, so a row with no matching result, or with no
        /// target, ends up empty. Columns are resized to the new maximum peak count at the end.
        /// </summary>
        public void UpdateTempColumns()
        {
            this.initMeltTableColumns();

            foreach (var wi in WellInfos)
            {
                wi.TemperatureList.Clear();
                wi.DerivativeList.Clear();
                if (wi.Target != null)
                {
                    var targetName = wi.Target.TargetName;
                    var channelIdx = wi.Target.DetectorViewModel.Assay.ChannelIndex;
                    // The detector name is compared with the target's name, together with the
                    // assay channel index.
                    var assayResult = AnalysisResult.MeltResult.AssayResults.FirstOrDefault(r => r.ChannelIndex == channelIdx && r.DetectorName == targetName);
                    if (assayResult != null)
                    {
                        var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == channelIdx && w.WellIndex == wi.Well.WellIndex);
                        if (wcResult != null)
                        {
                            // Reads the first ValidPeakCount peaks, so Peaks must hold at least
                            // that many.
                            for (int i = 0; i < wcResult.ValidPeakCount; i++)
                            {
                                var peakInfo = wcResult.Peaks[i];
                                wi.TemperatureList.Add(peakInfo.Temp.ToString("0.##"));
                                wi.DerivativeList.Add(peakInfo.Derivative.ToString("0.##"));
                            }
                        }
                    }
                    // Notifies bindings that depend on the peak count after the lists are
                    // refilled.
                    wi.FireValidPeakCountChanged();
                }

            }
            this.resetMeltTableColumns();
        }



        /// <summary>
        /// Same lookup as UpdateTempColumns, for a single new row. Unlike there, the lists stay
        /// untouched when no result matches.
        /// </summary>
        private void setMeltResultcreateWellInfoWithAnalyasisReslut(WellInfoViewModel wtvm, WellViewModel item, TargetSelectViewModel target)
        {
            var assayResult = AnalysisResult.MeltResult.AssayResults.FirstOrDefault(r => r.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && r.DetectorName == target.TargetName);
            if (assayResult != null)
            {
                var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && w.WellIndex == item.WellIndex);
                if (wcResult != null)
                {
                    wtvm.TemperatureList.Clear();
                    wtvm.DerivativeList.Clear();
                    for (int i = 0; i < wcResult.ValidPeakCount; i++)
                    {
                        var peakInfo = wcResult.Peaks[i];
                        wtvm.TemperatureList.Add(peakInfo.Temp.ToString("0.##"));
                        wtvm.DerivativeList.Add(peakInfo.Derivative.ToString("0.##"));
                    }
                }
            }

        }

        /// <summary>
        /// Omit works per well: selecting a single target row omits the whole well, both on the
        /// well model and on the experiment's plate well. Several rows of the same well just set
        /// the same flags again. FireSettingChanged runs once, after all changes.
        /// </summary>
        private void miOmit_Click(object sender, RoutedEventArgs e)
        {
            var analysisWellVMs = AnalysisWellViewModelList.ToArray();
            foreach (var sc in SelectedWellInfo)
            {
                var avm = analysisWellVMs.Where(x => x.WellViewModel.WellIndex == sc.Well.WellIndex).FirstOrDefault();
                if (avm != null)
                {
                    avm.WellViewModel.IsOmit = true;
                    var well = this.Experiment.Plate.Wells.Where(x => x.WellIndex == sc.Well.WellIndex).FirstOrDefault();
                    well.Omit = true;
                }
            }
            this.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
        }

        /// <summary>
        /// Clears the omit flag on the well model and on the plate well for every well that has a
        /// selected row, then notifies the setting change once.
        /// </summary>
        private void miInclude_Click(object sender, RoutedEventArgs e)
        {

            var analysisWellVMs = AnalysisWellViewModelList.ToArray();
            foreach (var sc in SelectedWellInfo)
            {
                var avm = analysisWellVMs.Where(x => x.WellViewModel.WellIndex == sc.Well.WellIndex).FirstOrDefault();
                if (avm != null)
                {
                    avm.WellViewModel.IsOmit = false;
                    var well = this.Experiment.Plate.Wells.Where(x => x.WellIndex == sc.Well.WellIndex).FirstOrDefault();
                    well.Omit = false;
                    avm.WellViewModel.IsInclude = false;
                }
            }
            this.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
        }
        #endregion

        #region SNP Analysis

        /// <summary>
        /// Positions in dgSnpWellInfo.Columns, as declared in XAML.
        /// </summary>
        private const int ColAllele1CtIndex = 9;
        /// <summary>
        /// Only one pair, Ct or fluorescence, is visible at a time; setInfoPanelVisibility chooses
        /// it.
        /// </summary>
        private const int ColAllele1FluorescenceIndex = 10;
        private const int ColAllele2CtIndex = 11;
        private const int ColAllele2FluorescenceIndex = 12;

        /// <summary>
        /// Depends on Experiment, so it needs ExperimentViewModel.
        /// </summary>
        public bool IsSNP
        {
            get
            {
                return Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP;
            }
        }

        private bool _IsSnpAnalysisDisplayPanel;
        public bool IsSnpAnalysisDisplayPanel
        {
            get { return _IsSnpAnalysisDisplayPanel; }
            set { _IsSnpAnalysisDisplayPanel = value; }
        }

        /// <summary>
        /// Set by SetSnpAnalysisResult and UpdateSnpAnalysisResult. isAnalyaisCt and
        /// isAnalyaisFluorescence read it, so it must be set before them.
        /// </summary>
        private AnalysisInfo AnalysisInfo;

        /// <summary>
        /// The first detector setting alone decides the mode for the whole grid. An empty
        /// DetectorSettings list makes the indexer throw.
        /// </summary>
        private bool isAnalyaisCt
        {
            get
            {
                return AnalysisInfo.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.CT;
            }
        }

        private bool isAnalyaisFluorescence
        {
            get
            {
                return AnalysisInfo.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.Fluorescence;
            }
        }

        /// <summary>
        /// Stores the info first, because both helpers read it.
        /// </summary>
        public void SetSnpAnalysisResult(AnalysisInfo analysisInfo)
        {
            AnalysisInfo = analysisInfo;
            this.setInfoPanelVisibility();
            this.setSnpWellInfoItemsSource();
        }
        /// <summary>
        /// Updates the existing SNP rows in place, keeping the row objects and the selection. Wells
        /// added to the plate since the last SetSnpAnalysisResult get no row.
        /// </summary>
        public void UpdateSnpAnalysisResult(AnalysisInfo analysisInfo)
        {
            AnalysisInfo = analysisInfo;
            foreach (var item in SNPWellInfoList)
            {
                item.UpdateAnalysisInfo(AnalysisInfo);
            }
        }

        /// <summary>
        /// SNP experiments show the SNP grid instead of dgwellInfo; nothing here reverses that for
        /// other types. The column choice runs whatever the experiment type. If the data kind is
        /// neither Ct nor fluorescence, the columns stay as they were.
        /// </summary>
        private void setInfoPanelVisibility()
        {
            if (IsSNP)
            {
                this.dgwellInfo.Visibility = Visibility.Collapsed;
                this.dgSnpWellInfo.Visibility = Visibility.Visible;
            }

            if (isAnalyaisCt)
            {
                dgSnpWellInfo.Columns[ColAllele1CtIndex].Visibility = Visibility.Visible;
                dgSnpWellInfo.Columns[ColAllele2CtIndex].Visibility = Visibility.Visible;

                dgSnpWellInfo.Columns[ColAllele1FluorescenceIndex].Visibility = Visibility.Collapsed;
                dgSnpWellInfo.Columns[ColAllele2FluorescenceIndex].Visibility = Visibility.Collapsed;
            }
            else if (isAnalyaisFluorescence)
            {
                dgSnpWellInfo.Columns[ColAllele1CtIndex].Visibility = Visibility.Collapsed;
                dgSnpWellInfo.Columns[ColAllele2CtIndex].Visibility = Visibility.Collapsed;

                dgSnpWellInfo.Columns[ColAllele1FluorescenceIndex].Visibility = Visibility.Visible;
                dgSnpWellInfo.Columns[ColAllele2FluorescenceIndex].Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Observable, so the grid follows Clear and Add without ItemsSource being reassigned.
        /// </summary>
        public ObservableCollection<SNPWellInfoViewModel> SNPWellInfoList = new ObservableCollection<SNPWellInfoViewModel>();
        /// <summary>
        /// One row per plate well, in plate row order. Removing the handler before adding it keeps
        /// exactly one subscription over repeated calls, because removing a handler that was never
        /// added has no effect.
        /// </summary>
        private void setSnpWellInfoItemsSource()
        {
            SNPWellInfoList.Clear();
            foreach (var item in AnalysisWellViewModelList)
            {
                var vm = new SNPWellInfoViewModel(item.WellViewModel, AnalysisInfo);
                SNPWellInfoList.Add(vm);
            }


            dgSnpWellInfo.ItemsSource = SNPWellInfoList;
            dgSnpWellInfo.SelectionChanged -= dgSnpWellInfo_SelectionChanged;
            dgSnpWellInfo.SelectionChanged += dgSnpWellInfo_SelectionChanged;
        }

        /// <summary>
        /// Tab changes matter only for SNP experiments.
        /// </summary>
        private void tc_SelectionChanged_SNP(object sender, SelectionChangedEventArgs e)
        {
            if (!IsSNP)
            {
                return;
            }

            selectSnpWellInfo();
        }
        private void selectSnpWellInfo()
        {
        }
        private void dgSnpWellInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void snpWellInfoSelect2WellTableSelecte()
        {
        }

        /// <summary>
        /// Replaces the SNP grid's selection with the rows for the given wells, matched with ==.
        /// First throws if a well has no row, so the list must come from the plate used in
        /// setSnpWellInfoItemsSource.
        /// </summary>
        private void SetWellInfoSelectedWhenSNP(List<WellViewModel> wellList)
        {
            if (!IsSNP)
            {
                return;

            }
            dgSnpWellInfo.SelectedItems.Clear();

            foreach (var item in wellList)
            {
                var vm = SNPWellInfoList.First(w => w.WellViewModel == item);
                dgSnpWellInfo.SelectedItems.Add(vm);
            }

        }

        #endregion

        #region DataGridThreeStatusSortHelper

        /// <summary>
        /// Three-state header sorting. Each other column cycles through ascending, descending, then
        /// back to the default order. The default column only flips between its two directions. The
        /// secondary key is always appended as the last tie-breaker.
        /// </summary>
        public class DataGridThreeStatusSortHelper
        {
            public SortDescription DefaultSortDescription { get; set; }

            public SortDescription SecondSortDescription { get; set; }

            /// <summary>
            /// Last direction for each sort member; null means the next click starts over at
            /// ascending.
            /// </summary>
            private Dictionary<string, ListSortDirection?> sortDic = new Dictionary<string, ListSortDirection?>();

            /// <summary>
            /// Starts at Descending so the first click on the default column gives Ascending. The
            /// grid is already ascending after binding, so that first click changes nothing visible
            /// and the second one reverses it.
            /// </summary>
            private ListSortDirection lastDefalutSortDirection = ListSortDirection.Descending;

            /// <summary>
            /// SecondSortDescription keeps the struct's default value; the control uses the
            /// two-argument form.
            /// </summary>
            public DataGridThreeStatusSortHelper(SortDescription defSortDescription)
            {
                this.DefaultSortDescription = defSortDescription;
            }

            public DataGridThreeStatusSortHelper(SortDescription defSortDescription, SortDescription secSortDescription)
            {
                this.DefaultSortDescription = defSortDescription;
                this.SecondSortDescription = secSortDescription;
            }

            /// <summary>
            /// Default member: [default with flipped direction, second]. Any other member: [member
            /// direction, default ascending, second], or [default, second] on its third click.
            /// States are kept per member: clicking column A (ascending), then B, then A again
            /// gives A descending, not ascending.
            /// </summary>
            public List<SortDescription> GetSortDescriptions(string sortMember)
            {
                var list = new List<SortDescription>();
                if (sortMember == this.DefaultSortDescription.PropertyName)
                {
                    if (lastDefalutSortDirection == ListSortDirection.Descending)
                    {
                        lastDefalutSortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        lastDefalutSortDirection = ListSortDirection.Descending;
                    }
                    list.Add(new SortDescription(this.DefaultSortDescription.PropertyName, lastDefalutSortDirection));
                    addSecondSortDescription(list);
                    return list;
                }

                var direction = getNextListSortDirection(sortMember);
                if (!direction.HasValue)
                {
                    list.Add(this.DefaultSortDescription);
                    addSecondSortDescription(list);
                    return list;
                }

                list.Add(new SortDescription(sortMember, direction.Value));
                list.Add(this.DefaultSortDescription);
                addSecondSortDescription(list);
                return list;
            }

            /// <summary>
            /// Appended even when the sorted member is the same path. For the dye column redirected
            /// to channel, the trailing channel key is redundant because the first key already
            /// orders by channel.
            /// </summary>
            private void addSecondSortDescription(List<SortDescription> list)
            {
                list.Add(this.SecondSortDescription);
            }

            /// <summary>
            /// Cycles: never clicked → ascending, ascending → descending, descending → null, null →
            /// ascending.
            /// </summary>
            private ListSortDirection? getNextListSortDirection(string sortMember)
            {
                if (sortDic.ContainsKey(sortMember))
                {
                    var direction = sortDic[sortMember];
                    if (!direction.HasValue)
                    {
                        sortDic[sortMember] = ListSortDirection.Ascending;
                        return ListSortDirection.Ascending;
                    }
                    if (direction.Value == ListSortDirection.Ascending)
                    {
                        sortDic[sortMember] = ListSortDirection.Descending;
                        return ListSortDirection.Descending;
                    }
                    sortDic[sortMember] = null;
                    return null;
                }

                sortDic.Add(sortMember, ListSortDirection.Ascending);
                return ListSortDirection.Ascending;
            }
        }

        #endregion
    }
}
