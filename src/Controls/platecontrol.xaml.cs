/*
 * Shows a plate of wells as a grid: each grid row is a row wrapper from the plate view model, and
 * each column is a template column that binds a well element to that row's RowWells entry at the
 * column's index. InitDataBind resets the caches, builds the wrapper and the columns, and binds
 * them. Selection changes go through ExecuteWellCtrlTableSelectedCellsChanged, which raises
 * OnWellSelectChanged and draws an adorner around the selected block;
 * _isWellCtrlTableSelectedCellsChangedEnabled mutes that path while code changes the selection
 * itself. The context menu copies, pastes, clears, omits and includes wells, and the adorner can
 * be dragged to move well contents. Sizing code fits rows and columns to the available area, zoom
 * buttons override the fit, and a sample setup dialog fills the selected wells with samples in
 * horizontal or vertical order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Documents;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Core;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridCellInfo = Microsoft.Windows.Controls.DataGridCellInfo;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridTemplateColumn = Microsoft.Windows.Controls.DataGridTemplateColumn;
using DataGridSortingEventArgs = Microsoft.Windows.Controls.DataGridSortingEventArgs;
using SelectedCellsChangedEventArgs = Microsoft.Windows.Controls.SelectedCellsChangedEventArgs;
using DataGridColumnHeadersPresenter = Microsoft.Windows.Controls.Primitives.DataGridColumnHeadersPresenter;


namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Interaction logic for PlateControl.xaml
    /// </summary>
    public partial class PlateControl : UserControl ,IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnWellSelectChanged and OnWellSelectChangedUpdate; this control always
        /// passes dgPlate as sender and null as the event args.
        /// </summary>
        public delegate void WellSelectChanged(object sender, SelectedCellsChangedEventArgs e);
        /// <summary>
        /// Raised on mouse move with the well under the pointer, and with null when the pointer
        /// leaves the grid so listeners can clear the highlight.
        /// </summary>
        public delegate void HighlightUpdate(object sender, WellViewModel well);
        public delegate void WellSelectChanged2(List<WellViewModel> addedList, List<WellViewModel> removedList);
        /// <summary>
        /// Snapshot of the selection taken by the copy menu item; canFill compares it with the
        /// current selection, and nothing shown here clears it after a paste.
        /// </summary>
        public List<WellViewModel>          copyedList     = new List<WellViewModel>();

        private const int ColIdxCt = 7;
        private const int ColIdxCtMean = 8;
        private const int ColIdxCtSD = 9;
        private const int ColIdxStdCon = 10;
        private const int ColIdxCalCon = 11;
        private const int ColIdxCalConMean = 12;
        private const int ColIdxCalConSD = 13;
        private const int ColIdxPeakCount = 14;

        /// <summary>
        /// Backing field of IsWellEditable; IsRunFlrGraph also writes it, so both setters decide
        /// what the getter returns.
        /// </summary>
        bool _isWellDragAble = false;
        bool _isRunFlrGraph = false;

        /// <summary>
        /// Row wrappers for the current plate, enumerated as MyRowWellViewModel items; InitDataBind
        /// sets it and Dispose clears it and sets it to null.
        /// </summary>
        public MyPlateViewModel     plateViewModel;
        public bool EventActive;
        bool _isFirstLoad = true;

        #region List
        /// <summary>
        /// Realized grid cells keyed by row * colcount + col; with 12 columns, row 2 column 5 gives
        /// key 29. InitDataBind clears it because the keys depend on colcount and the cells belong
        /// to the old rows.
        /// </summary>
        private Dictionary<int, DataGridCell> cachedCell = new Dictionary<int, DataGridCell>();
        #endregion
        #region 功能
        /// <summary>
        /// 标记按钮单击 外部调用方法是否生效
        /// </summary>
        public bool _isWellCtrlTableSelectedCellsChangedEnabled = true;

        private void miCopy_Click(object sender, RoutedEventArgs e)
        {
            // ToList copies the selected wells into a new list, so later selection changes do not
            // alter what is pasted.
            copyedList = SelectCell.ToList();
        }
        /// <summary>
        /// Reaches the plate model through plateViewModel, so it can only be read after
        /// InitDataBind.
        /// </summary>
        private Plate Plate
        {
            get { return plateViewModel.PlateViewModel.Experiment.Plate; }
        }
        /// <summary>
        /// Replaces the target well's targets with clones made for that well, so the two wells do
        /// not share target entries; the sample is assigned directly and is not cloned.
        /// </summary>
        public void Paste(WellViewModel fromWell, WellViewModel targetWell)
        {
            targetWell.Targets.Clear();
            foreach (TargetSelectViewModel target in fromWell.Targets)
            {
                targetWell.Targets.Add(target.Clone(targetWell));
            }
            targetWell.Sample = fromWell.Sample;
        }

        /// <summary>
        /// 确定当前选中的细胞是否可以填充复制的内容
        /// </summary>
        /// <returns></returns>
        public bool canFill()
        {
            // Nothing to paste, or no destination: filling is not possible.
            if (copyedList.Count == 0 || SelectCell.Count == 0)
            {
                return false;
            }

            // One copied well can fill any number of selected wells, and any copy can be placed
            // from a single anchor well.
            if (copyedList.Count == 1 || SelectCell.Count == 1)
            {
                return true;
            }
            // Equal counts are accepted only when the selection is the copy shifted by one
            // constant index offset, with the lists paired in selection order. With 12 columns,
            // copied indices 0,1,2 and selected 12,13,14 give offset 12 every time and return
            // true; selected 12,13,15 fail at the third pair.
            if (copyedList.Count == SelectCell.Count)
            {
                List<int> copyedIndexList = copyedList.Select(c => c.WellIndex).ToList();
                List<int> selectedIndexList = SelectCell.Select(c => c.WellIndex).ToList();
                int offset = selectedIndexList[0] - copyedIndexList[0];
                for (int i = 0; i < selectedIndexList.Count; i++)
                {
                    if (selectedIndexList[i] - copyedIndexList[i] != offset)
                    {
                        return false;
                    }
                }
                return true;
            }

            // Counts that are different and both greater than one cannot be mapped well to well.
            return false;
        }
        /// <summary>
        /// Runs each time the context menu opens. Paste is shown only when canFill accepts the
        /// current copy and selection, and with no selection every action is disabled and the drag
        /// adorner is removed.
        /// </summary>
        private void cmcopyPate_Opened(object sender, RoutedEventArgs e)
        {
            if (copyedList.Count == 0 || !canFill())
            {
                miPaste.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                miPaste.Visibility = System.Windows.Visibility.Visible;
            }
            if (SelectCell.Count == 0)
            {
                miCopy.IsEnabled = false;
                miClearTarget.IsEnabled = false;
                miClearSample.IsEnabled = false;
                miClearAll.IsEnabled = false;
                miPaste.IsEnabled = false;
                miOmit.IsEnabled = false;
                miInclude.IsEnabled = false;
                removwAdorner();
            }
            else
            {
                miCopy.IsEnabled = true;
                miClearTarget.IsEnabled = true;
                miClearSample.IsEnabled = true;
                miClearAll.IsEnabled = true;
                miPaste.IsEnabled = true;
                miOmit.IsEnabled = true;
                miInclude.IsEnabled = true;
            }
        }

        private void miClearSample_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the sample and keeps the targets; the notification afterwards lets
            // listeners refresh from the changed wells.
            foreach (WellViewModel wel in SelectCell)
            {
                wel.Sample = null;
            }
            ExecuteWellCtrlTableSelectedCellsChanged();
        }
        /// <summary>
        /// Resets the selection to the plate's first well. First throws if the well list is empty,
        /// and addPlateSelectCell does nothing when that cell has not been realized yet.
        /// </summary>
        public void selectFirstWell()
        {
            dgPlate.SelectedCells.Clear();
            this.addPlateSelectCell(WellViewModelList.First());
        }
        /// <summary>
        /// Matches each selected well to its analysis wrapper by well name, then marks both the
        /// view model and the plate's well model as omitted. Wells without a matching wrapper are
        /// skipped. FireSettingChanged lets the analysis settings listeners react to the new omit
        /// state.
        /// </summary>
        private void miOmit_Click(object sender, RoutedEventArgs e)
        {
            AnalysisResultWellViewModel[] arrWellViewModel = AnalysisWellViewModelList.ToArray();

            foreach (WellViewModel sc in SelectCell)
            {
                if (arrWellViewModel.Where(x => x.WellViewModel.WellName == sc.WellName).FirstOrDefault() != null)
                {
                    arrWellViewModel.Where(x => x.WellViewModel.WellName == sc.WellName).FirstOrDefault().WellViewModel.IsOmit = true;
                    Experiment.Plate.Wells.Where(x => x.Name == sc.WellName).FirstOrDefault().Omit = true;
                }
            }
            ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
        }
        /// <summary>
        /// Reverses miOmit_Click for each matching selected well: the omit flags on the view model
        /// and on the plate's well model go back to false, and IsInclude is also reset to false.
        /// </summary>
        private void miInclude_Click(object sender, RoutedEventArgs e)
        {
            AnalysisResultWellViewModel[] arrWellViewModel = AnalysisWellViewModelList.ToArray();

            foreach (WellViewModel sc in SelectCell)
            {
                if (arrWellViewModel.Where(x => x.WellViewModel.WellName == sc.WellName).FirstOrDefault() != null)
                {
                    arrWellViewModel.Where(x => x.WellViewModel.WellName == sc.WellName).FirstOrDefault().WellViewModel.IsOmit = false;
                    Experiment.Plate.Wells.Where(x => x.Name == sc.WellName).FirstOrDefault().Omit = false;
                    arrWellViewModel.Where(x => x.WellViewModel.WellName == sc.WellName).FirstOrDefault().WellViewModel.IsInclude = false;
                }
            }
            ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
        }
        #endregion
        /// <summary>
        /// Switches the context menu between the editing set (copy, paste, clear) and the analysis
        /// set (omit, include), and shows the sample setup button only when editing. Leaving edit
        /// mode also removes the drag adorner, because LayAdornerOnSelectWell draws one only in
        /// edit mode.
        /// </summary>
        public bool IsWellEditable
        {
            get { return _isWellDragAble; }
            set
            {
                _isWellDragAble = value;
                if (value == false)
                {
                    miCopy.Visibility = System.Windows.Visibility.Collapsed;
                    miPaste.Visibility = System.Windows.Visibility.Collapsed;
                    separator1.Visibility = System.Windows.Visibility.Collapsed;
                    miClearTarget.Visibility = System.Windows.Visibility.Collapsed;
                    miClearSample.Visibility = System.Windows.Visibility.Collapsed;
                    miClearAll.Visibility = System.Windows.Visibility.Collapsed;
                    separator2.Visibility = System.Windows.Visibility.Collapsed;
                    miOmit.Visibility = System.Windows.Visibility.Visible;
                    miInclude.Visibility = System.Windows.Visibility.Visible;
                    btnSampleSetup.Visibility = System.Windows.Visibility.Collapsed;

                    removwAdorner();
                }
                else
                {
                    miCopy.Visibility = System.Windows.Visibility.Visible;
                    miPaste.Visibility = System.Windows.Visibility.Visible;
                    separator1.Visibility = System.Windows.Visibility.Visible;
                    miClearTarget.Visibility = System.Windows.Visibility.Visible;
                    miClearSample.Visibility = System.Windows.Visibility.Visible;
                    miClearAll.Visibility = System.Windows.Visibility.Visible;
                    separator2.Visibility = System.Windows.Visibility.Visible;
                    miOmit.Visibility = System.Windows.Visibility.Collapsed;
                    miInclude.Visibility = System.Windows.Visibility.Collapsed;
                    btnSampleSetup.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public void hiddenSelectWells()
        {
            btnSelectWells.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Also writes _isWellDragAble, so setting this to true makes IsWellEditable read true
        /// while the whole context menu and the sample setup button are hidden. Setting it to false
        /// changes only the two flags and restores no visibility.
        /// </summary>
        public bool IsRunFlrGraph
        {
            get { return _isRunFlrGraph; }
            set
            {
                _isRunFlrGraph = value;
                _isWellDragAble = value;
                if (value == true)
                {
                    cmcopyPate.Visibility = System.Windows.Visibility.Collapsed;
                    btnSampleSetup.Visibility = System.Windows.Visibility.Collapsed;

                    removwAdorner();
                }
            }
        }

        /// <summary>
        /// Goes through ExperimentViewModel, which InitDataBind sets from the plate view model;
        /// before that the getter has nothing to read from.
        /// </summary>
        private Experiment Experiment
        {
            get { return ExperimentViewModel.Experiment; }
        }

        private ExperimentViewModel ExperimentViewModel { get; set; }
        public event EventHandler<EventArgs> OnTabChanged;

        /// <summary>
        /// Samples that autoSetSample looks up by id after the dialog closes; the caller must fill
        /// it, or automatic assignment returns without doing anything.
        /// </summary>
        private ObservableCollection<SampleViewModel> sampleList = null;

        public ObservableCollection<SampleViewModel> SampleList
        {
            get { return sampleList; }
            set { sampleList = value; }
        }
        #region 事件
        public event WellSelectChanged OnWellSelectChanged;
        public event WellSelectChanged OnWellSelectChangedUpdate;
        public event HighlightUpdate OnHighlightUpdate;
        #endregion

        /// <summary>
        /// Width that setGridSize computes from the available width; it is applied to every column
        /// while the control is in fit mode and is the lower limit when zooming out.
        /// </summary>
        public static readonly DependencyProperty MinColumnWidthDependency =
                DependencyProperty.Register("MinColumnWidth",
                    typeof(double), typeof(PlateControl),
                    new UIPropertyMetadata(10.0));
        public double MinColumnWidth
        {
            get { return (double)GetValue(MinColumnWidthDependency); }
            set { SetValue(MinColumnWidthDependency, value); }
        }

        public static readonly DependencyProperty MinRowHeightDependency =
                DependencyProperty.Register("MinRowHeight",
                    typeof(double), typeof(PlateControl),
                    new UIPropertyMetadata(10.0));
        /// <summary>
        /// Height that setGridSize computes per row; the CLR setter ignores zero or negative
        /// values, so a too small area keeps the previous height.
        /// </summary>
        public double MinRowHeight
        {
            get { return (double)GetValue(MinRowHeightDependency); }
            set
            {
                if (value > 0)
                {
                    SetValue(MinRowHeightDependency, value);
                }
            }
        }

        public static readonly DependencyProperty IsForAnalysisDependency =
            DependencyProperty.Register("IsForAnalysis",
                typeof(bool), typeof(PlateControl),
                new UIPropertyMetadata(false, new PropertyChangedCallback(IsForAnalysisChangedCallback)));
        /// <summary>
        /// Setting it runs IsForAnalysisChangedCallback, which pushes the flag to every analysis
        /// wrapper once the plate is bound.
        /// </summary>
        public bool IsForAnalysis
        {
            get { return (bool)GetValue(IsForAnalysisDependency); }
            set { SetValue(IsForAnalysisDependency, value); }
        }

        private static void IsForAnalysisChangedCallback(DependencyObject property, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ((PlateControl)property).setIsForAnalysis(bool.Parse(args.NewValue.ToString()));
        }

        private void setIsForAnalysis(bool isFor)
        {
            // WellViewModelList stays null until plateViewModel exists, so a flag set before
            // InitDataBind is applied later by InitDataBind itself.
            if (WellViewModelList == null)
            {
                return;
            }
            foreach (AnalysisResultWellViewModel wtvm in AnalysisWellViewModelList)
            {
                wtvm.IsForAnalysis = isFor;
            }
        }

        private bool isForMelt;

        /// <summary>
        /// Plain property whose setter pushes the value to the wrappers at once;
        /// createWellInfoWithAnalyasisReslut also reads it to decide whether melt peaks are filled
        /// in.
        /// </summary>
        public bool IsForMelt
        {
            get { return isForMelt; }
            set
            {
                isForMelt = value;
                setIsForMelt();
            }
        }

        private void setIsForMelt()
        {
            if (WellViewModelList == null)
            {
                return;
            }
            foreach (AnalysisResultWellViewModel wtvm in AnalysisWellViewModelList)
            {
                wtvm.IsForMelt = IsForMelt;
            }
        }


        private AnalysisResult analysisResult;

        /// <summary>
        /// The order matters: IsForAnalysis must be true before createWellTables runs, because
        /// without it the per-well info lists are computed and then not stored.
        /// </summary>
        public AnalysisResult AnalysisResult
        {
            get { return analysisResult; }
            set
            {
                analysisResult = value;
                IsForAnalysis = true; //这里会重算 WellInfo 集合，所以 IsForAnalysis 要设为 true
                createWellTables();
            }
        }
        #region Select things

        public void SelectAll()
        {
            // Selects every cell without touching the notification flag, so the grid's
            // SelectedCellsChanged handler notifies listeners as usual.
            dgPlate.SelectAllCells();
        }
        #endregion


        private List<WellViewModel> cachedWellViewModelList;
        /// <summary>
        /// Built on first read from the row wrappers in row-major order and cached after that; it
        /// stays null while plateViewModel is null, and InitDataBind resets it so it is rebuilt for
        /// a new plate.
        /// </summary>
        public List<WellViewModel> WellViewModelList
        {
            get
            {
                if (plateViewModel != null && cachedWellViewModelList == null)
                {
                    cachedWellViewModelList = new List<WellViewModel>();
                    foreach (MyRowWellViewModel myRowVm in this.plateViewModel)
                    {
                        foreach (AnalysisResultWellViewModel vm in myRowVm.RowWells)
                        {
                            cachedWellViewModelList.Add(vm.WellViewModel);
                        }
                    }
                }
                return cachedWellViewModelList;
            }


        }
        private List<AnalysisResultWellViewModel> cachedAnalysisWellViewModelList;
        /// <summary>
        /// Same lazy, row-major cache as WellViewModelList, but it keeps the analysis wrappers
        /// themselves, which hold the analysis flags and the per-well info lists.
        /// </summary>
        private List<AnalysisResultWellViewModel> AnalysisWellViewModelList
        {
            get
            {
                if (plateViewModel != null && cachedAnalysisWellViewModelList == null)
                {
                    cachedAnalysisWellViewModelList = new List<AnalysisResultWellViewModel>();
                    foreach (MyRowWellViewModel myRowVm in this.plateViewModel)
                    {
                        foreach (AnalysisResultWellViewModel vm in myRowVm.RowWells)
                        {
                            cachedAnalysisWellViewModelList.Add(vm);
                        }
                    }
                }
                return cachedAnalysisWellViewModelList;
            }
        }
        /// <summary>
        /// Returns a new list on every read, and reading it can reset the selection when
        /// GetSelectCell finds a cell that does not belong to a row wrapper.
        /// </summary>
        public IList<WellViewModel> SelectCell
        {
            get
            {
                if (this.dgPlate.SelectedCells.Count() < 0)
                {
                    return null;
                };
                return GetSelectCell(); //选中的集合一定得是WellVIewModel
            }
        }

        /// <summary>
        /// Looks a cell up in the grid only on a cache miss. Only non-null results are cached, so a
        /// cell that is not realized yet is searched for again on the next call.
        /// </summary>
        public DataGridCell getCell(int row, int col)
        {

            int key = row * colcount + col;
            if (!cachedCell.ContainsKey(key))
            {
                DataGridCell cell = DataGridHelper.GetCell(dgPlate, row, col);
                if (cell == null)
                {
                    return null;
                }
                else
                {
                    cachedCell.Add(key, cell);
                }
            }
            return cachedCell[key];
        }


        public void SetSelectedCells(List<WellViewModel> wellList)
        {
           
            // The flag is turned off before the Clear so that clearing does not notify listeners
            // with an empty selection; the single call after the finally block reports the final
            // selection.
            try
            {
                this._isWellCtrlTableSelectedCellsChangedEnabled = false;
                this.dgPlate.SelectedCells.Clear();
                foreach (WellViewModel vm in wellList)
                {
                    this.addPlateSelectCell(vm);
                }
            }
            finally
            {
                this._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }

            this.ExecuteWellCtrlTableSelectedCellsChanged();

        }

        public void setNoCells()
        {
            // Clears the selection without touching the notification flag, so the grid's handler
            // may notify listeners of the empty selection.
            this.dgPlate.SelectedCells.Clear();
        }


        private void initMyPlateViewModel(PlateViewModel wells)
        {
            this.plateViewModel = new MyPlateViewModel(wells);

        }

        private int colcount;
        private int rowcount;

        /// <summary>
        /// Binds the control to a new plate. Caches are cleared first because their keys and
        /// contents belong to the previous plate, the wrapper is created before ExperimentViewModel
        /// is read from it, the analysis and melt flags are pushed to the new wrappers, and the
        /// columns are built before ItemsSource so every row has its templates.
        /// </summary>
        public void InitDataBind(PlateViewModel wells)
        {
            this.cachedCell.Clear();
            this.cachedWellViewModelList = null;
            this.cachedAnalysisWellViewModelList = null;
            this.initMyPlateViewModel(wells);
            this.colcount = wells.ColumnCount;
            this.rowcount = wells.RowCount;
            this.ExperimentViewModel = plateViewModel.ExperimentViewModel;
            this.setIsForAnalysis(this.IsForAnalysis);
            this.setIsForMelt();
            this.CreateTable(colcount, rowcount);
            this.dgPlate.ItemsSource = plateViewModel;
            this.dgPlate.SelectedCells.Clear();

        }

        public void ExecuteWellCtrlTableSelectedCellsChanged()
        {
            // Sample setup is offered only while at least one cell is selected.
            btnSampleSetup.IsEnabled = dgPlate.SelectedCells.Count > 0;

            if (this.OnWellSelectChanged != null)
            {
                this.OnWellSelectChanged?.Invoke(dgPlate, null);
            }
            // Redraws the adorner so it follows the new bounding box of the selection.
            this.LayAdornerOnSelectWell();
        }

        public void ExecuteOnWellSelectChangedUpdate()
        {
            if (this.OnWellSelectChangedUpdate != null)
            {
                this.OnWellSelectChangedUpdate?.Invoke(dgPlate, null);
            }
        }

        
        /// <summary>
        /// Uses the well's RowCount and ColCount as the grid row and column. A cell that is not
        /// realized is skipped without an error, and the flag is always left true at the end,
        /// whatever it was before.
        /// </summary>
        public void addPlateSelectCell(WellViewModel well)
        {
            DataGridCell c = this.getCell(well.RowCount , well.ColCount);

            if (c != null)
            {
                var dgrci = new DataGridCellInfo(c);
                this._isWellCtrlTableSelectedCellsChangedEnabled = false;
                if (!this.dgPlate.SelectedCells.Contains(dgrci))
                {
                    this.dgPlate.SelectedCells.Add(dgrci);
                }
                this._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
        }

        /// <summary>
        /// Same as addPlateSelectCell for a cell the caller has already resolved; a cell that is
        /// already selected is not added twice.
        /// </summary>
        public void addPlateSelectDataGridCell(DataGridCellInfo selectcell)
        {
            {
                this._isWellCtrlTableSelectedCellsChangedEnabled = false;
                if (!this.dgPlate.SelectedCells.Contains(selectcell))
                {
                    this.dgPlate.SelectedCells.Add(selectcell);
                }
                this._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
        }
        /// <summary>
        /// dgPlate中必须选中WellViewModel才可用
        /// </summary>
        /// <returns></returns>
        private IList<WellViewModel> GetSelectCell()
        {
            IList<WellViewModel> wvmList = new List<WellViewModel>();
            if (this.HasInvalidCell())
            {
                this.selectFirstWell();
            }
            foreach (DataGridCellInfo c in this.dgPlate.SelectedCells)
            {
                var colIndex = c.Column.DisplayIndex;
                WellViewModel wvm = ((MyRowWellViewModel)c.Item).RowWellViewModel.RowWells[colIndex];
                wvmList.Add(wvm);
            }
            return wvmList;
        }
        /// <summary>
        /// 判断选中的单元格中是否含有无效项
        /// </summary>
        /// <returns></returns>
        public Boolean HasInvalidCell()
        {
            Boolean hasInvalid = false;
            foreach (DataGridCellInfo c in this.dgPlate.SelectedCells)
            {
                if (!(c.Item is MyRowWellViewModel))
                {
                    hasInvalid = true;
                    break;
                }
            }
            return hasInvalid;
        }

        public PlateControl()
        {
            this.InitializeComponent();

            // Listens to the tunneling preview event, so the handler runs before the grid
            // processes the button release.
            this.dgPlate.AddHandler(System.Windows.UIElement.PreviewMouseLeftButtonUpEvent,new MouseButtonEventHandler(this.wellCtrlTable_MouseLeftButtonUp));
            this.cmcopyPate.Opened += this.cmcopyPate_Opened;
            this._selectWellsHelper = new PlateSelectWellsHelper(this, this.btnSelectWells, false);

        }
        /// <summary>
        /// Guard that keeps wellCtrlTable_MouseLeftButtonUp from running again while it is still
        /// running, since both the grid and the adorner's MouseUp route to it.
        /// </summary>
        private bool mouseLeftButtonUpingIng = false;

        /// <summary>
        /// Turns notifications off first, so that dropping ItemsSource does not report a selection
        /// change. Each analysis wrapper is disposed and every row wrapper is emptied before the
        /// plate wrapper is cleared and released.
        /// </summary>
        public void Dispose()
        {
            this._isWellCtrlTableSelectedCellsChangedEnabled = false;
            this.dgPlate.ItemsSource = null;
            if (plateViewModel != null)
            {
                foreach (MyRowWellViewModel myRowvm in plateViewModel)
                {
                    foreach (AnalysisResultWellViewModel awvm in myRowvm.RowWells)
                    {
                        awvm.Dispose();
                    }
                    myRowvm.RowWellViewModel = null;
                    myRowvm.RowWells.Clear();
                }
                plateViewModel.Clear();
                plateViewModel = null;
            }

            this.gridPlate.Children.Clear();
            this._selectWellsHelper = null;
        }

        #region 主要方法

        /// <summary>
        /// Fills each analysis wrapper's WellInfoViewModelList, one entry per target. While
        /// AppHelper.IsAnalysisFinsh is false, or a wrapper has no list yet, the list is replaced
        /// and new entries are appended. Once it is true, existing entries are updated in place by
        /// matching target display names. The flag is reset at the end, so the next call rebuilds
        /// again.
        /// </summary>
        private void createWellTables()
        {
            if (WellViewModelList == null)
            {
                return;
            }

            WellInfoViewModel wtvm = null;

            AnalysisResultWellViewModel[] allwell = AnalysisWellViewModelList.ToArray();
            foreach (AnalysisResultWellViewModel item in allwell)
            {
                // In analysis mode a missing list, or any call made before the analysis has
                // finished, starts the wrapper with an empty list.
                if (IsForAnalysis && (item.WellInfoViewModelList == null || !AppHelper.IsAnalysisFinsh))
                {
                    item.WellInfoViewModelList = new List<WellInfoViewModel>();
                }
                if (item.WellViewModel.Targets.Count() > 0)
                {
                    foreach (TargetSelectViewModel target in item.WellViewModel.Targets)
                    {
                        wtvm = createWellInfoWithAnalyasisReslut(item.WellViewModel, target);

                        // After the analysis finishes only the numeric results are copied into the
                        // matching entries, so the existing entry objects stay in place.
                        if (AppHelper.IsAnalysisFinsh == true)
                        {
                            if (IsForAnalysis && item.WellInfoViewModelList != null)
                            {
                                foreach (WellInfoViewModel info in item.WellInfoViewModelList)
                                {
                                    if (info.Target != null)
                                    {
                                        if (info.Target.DisplayName == target.DisplayName)
                                        {
                                            info.ConcentrationMean = wtvm.ConcentrationMean;
                                            info.ConcentrationSD   = wtvm.ConcentrationSD;
                                            info.CtMean            = wtvm.CtMean;
                                            info.CtSD              = wtvm.CtSD;
                                            info.CtValue           = wtvm.CtValue;
                                            info.Quantity          = wtvm.Quantity;
                                            info.QuantityAnalysis  = wtvm.QuantityAnalysis;

                                        
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (IsForAnalysis == true)
                            {
                                item.WellInfoViewModelList.Add(wtvm);
                            }
                        }
                    }
                }
                else
                {
                    // A well without targets still gets one entry with a null target, so it
                    // appears in the info list in analysis mode.
                    WellInfoViewModel newVm = new WellInfoViewModel(item.WellViewModel, null);
                    if (IsForAnalysis == true)
                    {
                        item.WellInfoViewModelList.Add(newVm);
                    }
                }
            }
            AppHelper.IsAnalysisFinsh = false;
        }

        /// <summary>
        /// Builds one info entry for a well and target, and fills in analysis numbers only when an
        /// AnalysisResult exists and analysis mode is on. The channel is converted from 1-based to
        /// 0-based for the lookup. Ct mean and SD are copied only when the well's Ct is positive,
        /// and concentration mean and SD only when its concentration is at least 1.0.
        /// </summary>
        private WellInfoViewModel createWellInfoWithAnalyasisReslut(WellViewModel item, TargetSelectViewModel target)
        {
            WellInfoViewModel wtvm = new WellInfoViewModel(item, target);
            if (AnalysisResult != null && IsForAnalysis)
            {
                CtWcResult wr = AnalysisResult.GetWcResult(item.WellIndex, target.Channel - 1);
                int count = AnalysisResult.WcResults.Where(w => w.Concentration > 0.0).Count();
                CtScResult sr = Experiment.GetCtScResult(wr);
                if (sr != null)
                {
                    if (wr.Ct > 0.0)
                    {
                        wtvm.CtMean = sr.CtMean;
                        wtvm.CtSD = sr.CtSD;
                    }
                    if (wr.Concentration >= 1.0)
                    {
                        wtvm.ConcentrationSD = sr.ConcentrationSD;
                        wtvm.ConcentrationMean = sr.ConcentrationMean;
                    }
                }

                if (wr?.Ct > 0.0)
                {
                    // Rounded to two decimals, so a Ct of 23.456 is shown as 23.46; a missing
                    // result or a Ct that is not positive leaves the field as it is.
                    wtvm.CtValue = Math.Round(wr.Ct, 2).ToString();
                }
                // An empty text is stored when there is no result or the concentration is exactly
                // zero.
                string value = "";
                if (wr != null && wr.Concentration != 0.0)
                {
                    value = ConcentrationHelper.Format(wr.Concentration);
                }

                wtvm.QuantityAnalysis = value;

                if (this.IsForMelt == true)
                {
                    this.setMeltResultcreateWellInfoWithAnalyasisReslut(wtvm, item, target);
                }
            }

            return wtvm;
        }

        /// <summary>
        /// Finds the melt assay by channel index and by a detector name equal to the target name,
        /// then the well's result on that channel. The temperature and derivative lists are
        /// replaced with the first ValidPeakCount peaks, each formatted as "0.##", so 82.456
        /// becomes 82.46 and 80 becomes 80. If either lookup fails, the lists are left untouched.
        /// </summary>
        private void setMeltResultcreateWellInfoWithAnalyasisReslut(WellInfoViewModel wtvm, WellViewModel item, TargetSelectViewModel target)
        {
            MeltAssayResult assayResult = AnalysisResult.MeltResult.AssayResults.FirstOrDefault(r => r.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && r.DetectorName == target.TargetName);

            if (assayResult != null)
            {
                MeltWcResult wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && w.WellIndex == item.WellIndex);
                if (wcResult != null)
                {
                    wtvm.TemperatureList.Clear();
                    wtvm.DerivativeList.Clear();

                    for (int j = 0; j < wcResult.ValidPeakCount; j++)
                    {
                        MeltPeakInfo meltPeak = wcResult.Peaks[j];
                        wtvm.TemperatureList.Add(meltPeak.Temp.ToString("0.##"));
                        wtvm.DerivativeList.Add(meltPeak.Derivative.ToString("0.##"));
                    }
                }
            }
        }
        /// <summary>
        /// Creates one template column per plate column; width is the column count and height is
        /// not used. Headers are 1-based, so column index 0 shows 1.
        /// </summary>
        private void CreateTable(int width, int height)
        {
            this.dgPlate.Columns.Clear();

            for (int i = 0; i < width; i++)
            {
                // Column
                var column = new DataGridTemplateColumn();
                column.Header = (i+1).ToString();
                Style style = (Style) this.FindResource("CenterAlignedColumnHeaderStyle");
                column.HeaderStyle = style ;
                // A non-empty sort path lets the template column take part in sorting, so a header
                // click raises Sorting, which wellCtrlTable_Sorting turns into a column selection.
                column.SortMemberPath = "tt";
                //Cell
                DataTemplate template = new DataTemplate();
                FrameworkElementFactory factory = new FrameworkElementFactory(typeof(WellNew));
                Binding bind = new Binding();
                // Column i shows the i-th well of the row item; GetSelectCell and the mouse-move
                // handler depend on this index matching the column's DisplayIndex.
                bind.Path = new PropertyPath("RowWells[" + i +"]");
                factory.SetBinding(WellNew.WellDependency, bind);
                template.VisualTree = factory;

                //column   
                column.CellTemplate = template;

                dgPlate.Columns.Add(column);
            }
        }

        private void wellCtrlTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            
          // Selection changes made while the flag is off are dropped here; the code that turned
          // the flag off sends its own notification.
          if (!this._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                
            }
            else
            {
                this.ExecuteWellCtrlTableSelectedCellsChanged();
            }
        }

        public void wellCtrlTable_SelectedCellsChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles a header click as a column selection and never sorts. The whole column is
        /// selected, added to the current selection when Left Ctrl is held and replacing it
        /// otherwise. For header 3 (DisplayIndex 2), rows 0 to rowcount-1 in grid column 2 are
        /// added, then one notification is sent.
        /// </summary>
        private void wellCtrlTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            try
            {
                this._isWellCtrlTableSelectedCellsChangedEnabled = false;
                if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                {
                    this.dgPlate.SelectedCells.Clear();
                }
                for (int row = 0; row < this.rowcount; row++)
                {
                    var dgrci = new DataGridCellInfo(this.getCell(row, e.Column.DisplayIndex));
                    if (!this.dgPlate.SelectedCells.Contains(dgrci))
                    {
                        this.dgPlate.SelectedCells.Add(dgrci);
                    }

                }
            }
            finally
            {
                this._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
            this.ExecuteWellCtrlTableSelectedCellsChanged();
        }

        /// <summary>
        /// Reapplies column sizes and size subscriptions on every Loaded event, because cells
        /// realized since the last load have no SizeChanged handler yet.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._isFirstLoad)
            {
                this._isFirstLoad = !this._isFirstLoad;
            }
            this.SetPlateColumnEnable();
        }

        /// <summary>
        /// Sets every column to MinColumnWidth, then attaches dg_SizeChanged to each realized cell
        /// and wellCtrlTable_SizeChanged to the grid. Each handler is removed before it is added,
        /// so repeated calls leave a single subscription. The grid is then fitted to its current
        /// render size.
        /// </summary>
        public void SetPlateColumnEnable()
        {
            foreach (DataGridColumn column in dgPlate.Columns)
            {
               column.Width = new DataGridLength(this.MinColumnWidth);
            }
            
            if (plateViewModel != null)
            {
                for (int j = 0; j <  this.colcount; j++)
                {
                    for (int i =0; i < this.rowcount;i++)
                    {
                        DataGridCell c = this.getCell(i,j);
                        if (c != null)
                        {
                            c.SizeChanged -= this.dg_SizeChanged;
                            c.SizeChanged += this.dg_SizeChanged;
                        }
                    }
                }
            }
            this.dgPlate.SizeChanged -= this.wellCtrlTable_SizeChanged;
            this.dgPlate.SizeChanged += this.wellCtrlTable_SizeChanged;
            this.setGridSize(this.dgPlate.RenderSize);
        }
        private void This_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Attaches only the per-cell SizeChanged handlers, again removing each one first so
        /// repeated calls do not add duplicates.
        /// </summary>
        public void SetPlateSizeChanged()
        {
            if (plateViewModel != null)
            {
                for (int j = 0; j < this.colcount; j++)
                {
                    for (int i = 0; i < this.rowcount; i++)
                    {
                        DataGridCell c = this.getCell(i, j);
                        if (c != null)
                        {
                            c.SizeChanged -= this.dg_SizeChanged;
                            c.SizeChanged += this.dg_SizeChanged;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the opacity of every realized cell back to 1, then notifies listeners unless
        /// notifications are muted. Listeners get OnWellSelectChanged twice per release: once
        /// inside ExecuteWellCtrlTableSelectedCellsChanged and once again right after it.
        /// </summary>
        private void wellCtrlTable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!mouseLeftButtonUpingIng)
            {
                mouseLeftButtonUpingIng = true;
                if (plateViewModel != null)
                {
                    for (int j = 0; j < this.colcount; j++)
                    {
                        for (int i = 0; i < this.rowcount; i++)
                        {
                            DataGridCell cell = this.getCell(i, j);
                            if (cell != null)
                            {
                                cell.Opacity = 1;
                            }
                        }
                    }
                }
                
                if (!this._isWellCtrlTableSelectedCellsChangedEnabled)
                {
                    mouseLeftButtonUpingIng = false;
                    return;
                }
                this.ExecuteWellCtrlTableSelectedCellsChanged();
                this.OnWellSelectChanged?.Invoke(dgPlate, null);
                mouseLeftButtonUpingIng = false;
            }
          
         }

        /// <summary>
        /// Adds the actual widths of the first value columns; with three columns 40 wide, a value
        /// of 3 gives 120. A value larger than the column count makes the indexer throw.
        /// </summary>
        private double GetThumbMaigin(int value)
        {
            double thumbMargin = 0;

            for (int i = 0; i < value; i++)
            {
                thumbMargin += this.dgPlate.Columns[i].ActualWidth;
            }

            return thumbMargin;
        }
        /// <summary>
        /// Walks up the visual tree from the element under the pointer to its grid cell, then maps
        /// the cell's DisplayIndex to the well in that row. Headers and other areas without a row
        /// wrapper return without raising anything.
        /// </summary>
        private void dgPlate_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var dep = (DependencyObject)e.OriginalSource;
            var cell = FindParent<DataGridCell>(dep);
            if (cell == null) return;
            var pRow = cell.DataContext as MyRowWellViewModel;
            if (pRow == null) return;
            this.OnHighlightUpdate?.Invoke(this, (pRow).RowWellViewModel.RowWells[cell.Column.DisplayIndex ]);
            
        }

        /// <summary>
        /// Returns the element itself when it already has type T, and null once the walk passes the
        /// root of the visual tree.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //we've reached the end of the tree
            if (child == null) return null;

            //check if the item matches the type we're looking for
            T parent = child as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(VisualTreeHelper.GetParent(child));
        }

        private void dgPlate_MouseLeave(object sender, MouseEventArgs e)
        {
            this.OnHighlightUpdate?.Invoke(this, null);
        }

        /// <summary>
        /// Focuses the grid, makes the first row's first column the current cell, scrolls it into
        /// view and adds it to the selection. The indexers throw when there are no rows or columns,
        /// and the flag is not touched, so the grid's handler notifies as usual.
        /// </summary>
        public void SelectFirstCell()
        {
            DataGrid dataGrid = this.dgPlate;
            dataGrid.Focus();
            object firstItem = dataGrid.Items[0];
            DataGridCellInfo cellInfo = new DataGridCellInfo(firstItem, dataGrid.Columns[0]);
            dataGrid.CurrentCell = cellInfo;
            dataGrid.ScrollIntoView(firstItem);
            dataGrid.SelectedCells.Add(cellInfo);
        }
        #endregion
        #region 框选Well的方法

        private PlateSelectWellsHelper _selectWellsHelper = null;

        private void DgPlate_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 划框后加Adorner

        /// <summary>
        /// Drag state: _startPoint is the pointer position in dgPlate when the adorner was pressed,
        /// _distanceX and _distanceY hold the whole-cell steps already applied, and _moveX and
        /// _moveY hold the current leftover offset. _isDown is set when the drag starts, and
        /// _isClone is false after the user declines to replace occupied wells.
        /// </summary>
        private DragAdorner _adorner;
        private Point _startPoint;
        private bool _isDown;
        private double _moveX;
        private double _moveY;
        private double _distanceX;
        private double _distanceY;
        private bool _isClone = true;

        private AdornerLayer _dataGridAdornerLayer = null;
        /// <summary>
        /// Taken from the ScrollContentPresenter inside the grid the first time it is found and
        /// cached after that; it stays null until the grid's template has produced that presenter.
        /// </summary>
        private AdornerLayer dataGridAdornerLayer
        {
            get
            {
                if (this._dataGridAdornerLayer == null)
                {
                    ScrollContentPresenter presenter = Helpers.GetVisualChild<System.Windows.Controls.ScrollContentPresenter>(this.dgPlate);
                    if (presenter != null)
                    {
                        this._dataGridAdornerLayer = presenter.AdornerLayer;
                    }
                }
                return this._dataGridAdornerLayer;
            }
        }

        /// <summary>
        /// Removes the adorner from the layer but keeps the field, so LayAdornerOnSelectWell can
        /// unsubscribe it before creating the next one.
        /// </summary>
        private void removwAdorner()
        {
            AdornerLayer adornerLayer = this.dataGridAdornerLayer;
            if ((adornerLayer != null) && (_adorner != null))
            {
                adornerLayer.Remove(_adorner);
            }
        }

        /// <summary>
        /// Works only in edit mode and with a selection. It draws one adorner over the bounding box
        /// of the selected cells: cells at (row 1, column 2) and (row 3, column 4) give rowSpan 3
        /// and colSpan 3 starting at (1, 2). Any unselected cells inside the box are covered too.
        /// The previous adorner loses its handlers and is removed before the new one is created,
        /// and RowNumber is used as the grid row index.
        /// </summary>
        private void LayAdornerOnSelectWell()
        {
            if (this.IsWellEditable == false)
            {
                return;
            }
            //判断选中个数
            if (this.dgPlate.SelectedCells.Count() <= 0)
            {
                return;
            }
            //判断选中框框
            List<int> colIndex = new List<int>();
            List<int> rowIndex = new List<int>();
            foreach (DataGridCellInfo c in this.dgPlate.SelectedCells)
            {
                colIndex.Add(c.Column.DisplayIndex);
                rowIndex.Add(((MyRowWellViewModel)c.Item).RowWellViewModel.RowNumber);
            }
            int rowSpan = rowIndex.Max() - rowIndex.Min() + 1;
            int colSpan = colIndex.Max() - colIndex.Min() + 1;

            AdornerLayer adornerLayer = this.dataGridAdornerLayer;
            if (_adorner != null)
            {
                _adorner.MouseDown -= this._adorner_MouseDown;
                _adorner.MouseUp -= this.wellCtrlTable_MouseLeftButtonUp;
                adornerLayer.Remove(_adorner);
            }
            

            DataGridCell cell = DataGridHelper.GetCell(dgPlate, rowIndex.Min(), colIndex.Min());
            if (cell == null)
            {
                return;
            }
            DataGridRow row = DataGridHelper.GetRow(dgPlate, rowIndex.Min());
            _adorner = new DragAdorner(row, cell, rowIndex.Min(), colIndex.Min(), rowSpan, colSpan);
            _adorner.MouseDown += this._adorner_MouseDown;
            _adorner.MouseUp += this.wellCtrlTable_MouseLeftButtonUp;
        }

        /// <summary>
        /// Moves the adorner in whole-cell steps while dragging. Once the leftover offset passes
        /// half a column width or half a row height, one step is applied and the accumulated
        /// distance takes in that cell size. With 40-wide columns and a start X of 100, moving to
        /// 75 gives 25 &gt; 20: the adorner steps left and the distance becomes -40, so the offset
        /// at 75 is -15 and no further step happens.
        /// </summary>
        private void wellCtrlTable_PreviewDragOver(object sender, DragEventArgs e)
        {
           
                if (_adorner != null && _isDown)
                {
                    Point currentPoint = e.GetPosition(this.dgPlate);
                    _moveX = _startPoint.X - currentPoint.X + _distanceX;
                    _moveY = _startPoint.Y - currentPoint.Y + _distanceY;
                    if (_moveX > dgPlate.Columns.First().Width.DisplayValue / 2)
                    {
                        _adorner.SetLeftMove();
                        _distanceX = _distanceX - dgPlate.Columns.First().Width.DisplayValue;
                    }
                    else if (_moveX < -dgPlate.Columns.First().Width.DisplayValue / 2)
                    {
                        _adorner.SetRightMove();
                        _distanceX = _distanceX + dgPlate.Columns.First().Width.DisplayValue;
                    }
                    if (_moveY > dgPlate.RowHeight / 2)
                    {
                        _adorner.SetTopMove();
                        _distanceY = _distanceY - dgPlate.RowHeight;
                    }
                    else if (_moveY < -dgPlate.RowHeight / 2)
                    {
                        _adorner.SetBottomMove();
                        _distanceY = _distanceY + dgPlate.RowHeight;
                    }
                }
          
        }

        /// <summary>
        /// Destination well clones for the current drop, each mapped to its destination row number;
        /// _adorner_MouseDown reads it afterwards to select the destination cells.
        /// </summary>
        private Dictionary<WellViewModel, int> _dropWell;

        /// <summary>
        /// Moves the contents of the selected wells by the adorner's row and column offset. A
        /// destination index is (row + RowChange) * plate columns + column + ColChange. With 12
        /// columns, a well at row 1, column 2 with offsets +1 and -1 maps to 2 * 12 + 1 = 25 in row
        /// 2. A drop where every destination is a source index is treated as no move.
        /// </summary>
        private void wellCtrlTable_Drop(object sender, DragEventArgs e)
        {
            _dropWell = new Dictionary<WellViewModel, int>();
            foreach (WellViewModel wvm in SelectCell)
            {
                int cellIndx = ((wvm.RowCount + _adorner.RowChange) * wvm.Well.Plate.PlateType.ColumnCount) + wvm.ColCount + _adorner.ColChange;
                _dropWell.Add(wvm.Clone(cellIndx), wvm.RowCount + _adorner.RowChange);
            }
            if (SelectCell.Count == _dropWell.Count)
            {
                bool isMove = false;
                foreach (KeyValuePair<WellViewModel, int> item in _dropWell)
                {
                    if (!SelectCell.Any(c =>c.WellIndex == item.Key.WellIndex))
                    {
                        isMove = true;
                        break;
                    }
                }
                if (!isMove)
                {
                    return;
                }
            }
            // A false result means at least one destination already holds targets or a sample, so
            // the user is asked before anything is overwritten; a No answer clears _isClone so the
            // drag code restores the original selection.
            if (!IsExistAreaWell(_dropWell))
            {
                //如果目标位置已有内容，询问是否替换
                if (MsgBox.ShowYesNo(I18nHelper.GetMessage("SetupView.SetupPlate.ReplaceOldValues")) == MsgBoxResult.No)
                {
                    this._isClone = false;                  
                    return;
                }
            }
            // The sources are cleared before the destinations are written, so the cells where the
            // source and destination areas overlap end up with the moved contents.
            foreach (WellViewModel item in SelectCell)
            {
                item.Clear();
            }
            foreach (KeyValuePair<WellViewModel, int> item in _dropWell)
            {
                foreach (MyRowWellViewModel row in plateViewModel)
                {
                    if (row.RowWellViewModel.RowNumber == item.Value)
                    {
                          // The destination well in the row with the matching number, at the
                          // clone's column, gets fresh target clones made for that well and the
                          // clone's sample.
                          row.RowWells[item.Key.ColCount].WellViewModel.Targets.Clear();
                        foreach (TargetSelectViewModel target in item.Key.Targets)
                        {
                          row.RowWells[item.Key.ColCount].WellViewModel.Targets.Add(target.Clone(row.RowWells[item.Key.ColCount].WellViewModel));
                        }
                        row.RowWells[item.Key.ColCount].WellViewModel.Sample = item.Key.Sample;
                    }
                }
            }
            this._isDown = false;
        }

        /// <summary>
        /// Returns true when every destination is empty and false at the first destination that has
        /// targets or a sample; a destination that is also a selected source counts if it has
        /// content. First throws when no row has the destination row number.
        /// </summary>
        private bool IsExistAreaWell(Dictionary<WellViewModel, int> WellArea)
        {
            foreach (KeyValuePair<WellViewModel, int> cell in WellArea)
            {
                MyRowWellViewModel row = plateViewModel.First(x => x.RowWellViewModel.RowNumber == cell.Value);
              
                for (int j = 0; j < this.colcount; j++)
                {
                    if (cell.Key.ColCount == j)
                    {
                        if (row.RowWells[j].WellViewModel.Targets.Count >0 || row.RowWells[j].WellViewModel.Sample != null)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        public bool isWellEmpty( WellViewModel wvm)
        {
            return (wvm.Targets.Count <= 0 && wvm.Sample == null)  ; 
        }
        #endregion
        #region Drag and Drop
       
        /// <summary>
        /// Resets the drag counters and starts a drag with the selected wells as data; DoDragDrop
        /// returns only after the drag ends, with PreviewDragOver and Drop running during it. After
        /// an accepted drop the selection moves to the destination cells; after a declined replace
        /// _isClone is restored and the adorner is drawn again around the original selection.
        /// </summary>
        private void _adorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _distanceX = 0;
            _moveX = 0;
            _distanceY = 0;
            _moveY = 0;
            _isDown = true;
            _startPoint = e.GetPosition(this.dgPlate);
            DragDropEffects de = DragDrop.DoDragDrop(this.dgPlate, SelectCell, DragDropEffects.Move);
            if (de != DragDropEffects.None)
            {
                if (_isClone)
                {
                    this.dgPlate.SelectedCells.Clear();
                    foreach (KeyValuePair<WellViewModel, int> item in _dropWell)
                    {
                        this.dgPlate.SelectedCells.Add(new DataGridCellInfo(DataGridHelper.GetCell(dgPlate, item.Value, item.Key.ColCount)));
                    }
                }
                else
                {
                    _isClone = true;
                    LayAdornerOnSelectWell();
                }
            }
        }
        #endregion
        #region Method
        /// <summary>
        /// Counts cell SizeChanged events, since a single layout change makes every subscribed cell
        /// fire one. With 8 x 12 = 96 cells, the first event of a batch acts, events 2 to 96 return
        /// early, and the 96th resets the counter so the next batch acts again.
        /// </summary>
        int cellSizeChangedCount = 0;
        public void dg_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (cellSizeChangedCount++ != 0)
            {
                if (cellSizeChangedCount == rowcount * colcount)
                {
                    cellSizeChangedCount = 0;
                }
                return;
            }
            if (e.WidthChanged)
            {
                // The width of the one cell that fired is copied to every column, keeping the
                // columns equal; columns that already have it are skipped.
                var colwidth = new DataGridLength(e.NewSize.Width);
                foreach (DataGridColumn dc in dgPlate.Columns)
                {
                    if (dc.Width != colwidth)
                        dc.Width = colwidth;
                }
            }
            if (e.HeightChanged)
            {
                // One pixel is added to the cell's new height when it becomes the grid's row
                // height.
                this.dgPlate.RowHeight = (e.NewSize.Height +1);
            }

            this.LayAdornerOnSelectWell();
        }

        private void wellCtrlTable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.setGridSize(e.NewSize);
        }
        /// <summary>
        /// Returns -1 when the header presenter lookup throws, for example before the grid has its
        /// template.
        /// </summary>
        private double getHeadWidth()
        {
            try
            {
                var header = Helpers.GetVisualChild<DataGridColumnHeadersPresenter>(this.dgPlate);
                return header.ActualWidth ; 
            }
            catch
            {
                return -1;
            }
        }
      
        /// <summary>
        /// Lower limit, in the same units as the sizes, for the fitted column width and row height.
        /// </summary>
        private readonly double _minColumnOrRowValue = 25;
        /// <summary>
        /// Splits the width left after the row header area evenly across the columns, using 20 when
        /// the grid reports no header offset. A width of 500 with an offset of 20 over 12 columns
        /// gives 40.
        /// </summary>
        private double tryGetMinColumnWidth(Size size)
        {
            double head = this.dgPlate.CellsPanelHorizontalOffset;
            if (this.dgPlate.CellsPanelHorizontalOffset == 0)
            {
                head = 20.0;
            }

            return (size.Width - head) / this.colcount - 0;
        }
        /// <summary>
        /// Fits rows and columns into the given size: row height is (height - column header height
        /// - 10) / rowcount - 1. A height of 410 with a 30-high header and 8 rows gives 370 / 8 - 1
        /// = 45.25. Both sizes are raised to at least 25, and they are applied to the grid only in
        /// fit mode so a manual zoom is kept.
        /// </summary>
        private void setGridSize(Size size)
        {
            this.MinColumnWidth = this.tryGetMinColumnWidth(size);
            this.MinRowHeight = (size.Height - this.dgPlate.ColumnHeaderHeight - 10) / this.rowcount;
            MinRowHeight = MinRowHeight -1;
            if (this.MinColumnWidth < _minColumnOrRowValue)
            {
                this.MinColumnWidth = _minColumnOrRowValue;
            }
            if (this.MinRowHeight < _minColumnOrRowValue)
            {
                this.MinRowHeight = _minColumnOrRowValue;
            }
            if (this._fitSize)
            {
                this.dgPlate.RowHeight = this.MinRowHeight;  //当plateControl的控件长宽发生改变时会自动适应
                foreach (DataGridColumn column in this.dgPlate.Columns)
                {
                    column.Width = new DataGridLength(this.MinColumnWidth);
                }
            }
        }
        public void SetPlateSize(Size size)
        {
        }

        public  void SetPlateAsRenderSize()
        {
            // Refits the grid to the size it was last rendered at.
            this.setGridSize(this.dgPlate.RenderSize);
        }
        #endregion

        private void dgPlate_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Any scroll clears the flag that the revert actions set.
            this.isRevert = false;
        }

        /// <summary>
        /// Zooms in by 10 on the row height and on every column, starting from MinRowHeight while
        /// the grid has no row height set yet. A row of 45.25 and columns of 40 become 55.25 and
        /// 50, scroll bars are shown, and fit mode is left so later resizes keep the zoom.
        /// </summary>
        private void btnBig_Click(object sender, RoutedEventArgs e)
        {
            this.VisScrollBar = true;
            this.dgPlate.RowHeight = (double.IsNaN(this.dgPlate.RowHeight) ? this.MinRowHeight : this.dgPlate.RowHeight) + this._changeRange;
            double columnWidth = this.dgPlate.Columns.First().Width.DisplayValue + this._changeRange;
            foreach (DataGridColumn column in this.dgPlate.Columns)
            {
                column.Width = new DataGridLength(columnWidth);
            }
            this._fitSize = false;
        }
        readonly int _changeRange = 10;
        /// <summary>
        /// Same zoom step as btnBig_Click, but it does not change scroll bar visibility.
        /// </summary>
        private void ImgBig_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.dgPlate.RowHeight = (double.IsNaN(this.dgPlate.RowHeight) ? this.MinRowHeight : this.dgPlate.RowHeight) + _changeRange;
            double columnWidth = (this.dgPlate.Columns.First().Width.DisplayValue )+ _changeRange;
            foreach (DataGridColumn column in this.dgPlate.Columns)
            {
                column.Width = new DataGridLength(columnWidth);
            }
            this._fitSize = false;
        }

        /// <summary>
        /// Zooms out by 10 only while zoomed in, clamping each size at its computed minimum: a
        /// 45-wide column with a minimum of 40 becomes 40. Once the row height and the first column
        /// both sit at their minimums, fit mode comes back and the scroll bars are hidden.
        /// </summary>
        private void btnSmall_Click(object sender, RoutedEventArgs e)
        {
            if (!this._fitSize)
            {
                double rowHeight = this.dgPlate.RowHeight;
                this.dgPlate.RowHeight = ((rowHeight - this._changeRange) < this.MinRowHeight) ? this.MinRowHeight : (rowHeight - this._changeRange);
                using (IEnumerator<DataGridColumn> enumerator = this.dgPlate.Columns.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        DataGridColumn current = enumerator.Current;
                        double columnWidth = (((current.ActualWidth - this._changeRange) < this.MinColumnWidth) ? this.MinColumnWidth : (current.ActualWidth - this._changeRange));
                        current.Width = new DataGridLength(columnWidth);
                    }
                }
                if (this.dgPlate.RowHeight == this.MinRowHeight)
                {
                    if (this.dgPlate.Columns.First<DataGridColumn>().Width.DisplayValue == this.MinColumnWidth)
                    {
                        this.VisScrollBar = false;
                        this._fitSize = true;
                    }
                }
            }
        }


        private void ImgSmall_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this._fitSize)
            {
                double rowHeight = this.dgPlate.RowHeight;
                // Unlike btnSmall_Click, a row step that would go below the minimum keeps the
                // current height instead of clamping it, so this path returns to fit mode only
                // when the row height already equals the minimum.
                this.dgPlate.RowHeight = ((rowHeight - this._changeRange) < this.MinRowHeight) ? rowHeight : (rowHeight - this._changeRange);
                using (IEnumerator<DataGridColumn> enumerator = this.dgPlate.Columns.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        DataGridColumn current = enumerator.Current;
                        double columnWidth = (((current.ActualWidth - this._changeRange) < this.MinColumnWidth) ? this.MinColumnWidth : (current.ActualWidth - this._changeRange));
                        current.Width = new DataGridLength(columnWidth);
                    }
                }
                if (this.dgPlate.RowHeight == this.MinRowHeight)
                {
                    if (this.dgPlate.Columns.First<DataGridColumn>().Width.DisplayValue == this.MinColumnWidth)
                    {
                        this._fitSize = true;
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings to scroll bar visibility update.
        /// </summary>
        public bool VisScrollBar
        {
            get
            {
                return this._visScrollBar;
            }
            set
            {
                this._visScrollBar = value;
                this.OnPropertyChanged("VisScrollBar");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns to the fitted size: minimum row height and column width, scroll bars hidden, fit
        /// mode back on, and the revert flag set until the next scroll.
        /// </summary>
        private void btnRevert_Click(object sender, RoutedEventArgs e)
        {
            this.VisScrollBar = false;
            this.dgPlate.RowHeight = this.MinRowHeight;
          
            foreach (DataGridColumn column in this.dgPlate.Columns)
            {
                column.Width = new DataGridLength(this.MinColumnWidth) ;
            }
            this._fitSize = true;
            this.isRevert = true;
        }

        /// <summary>
        /// Same reset as btnRevert_Click without hiding the scroll bars.
        /// </summary>
        private void ImgRevert_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.dgPlate.RowHeight = this.MinRowHeight;
            foreach (DataGridColumn column in this.dgPlate.Columns)
            {
                column.Width = new DataGridLength(this.MinColumnWidth);
            }
            this._fitSize = true;
            this.isRevert = true;
        }
        bool isRevert = false;
        /// <summary>
        /// Same reset to fitted sizes as btnRevert_Click, without setting the revert flag.
        /// </summary>
        public void SetScrollBar()
        {
            VisScrollBar = false;
            this.dgPlate.RowHeight = this.MinRowHeight;
            foreach (DataGridColumn column in this.dgPlate.Columns)
            {
                column.Width = new DataGridLength(this.MinColumnWidth);
            }
            this._fitSize = true;


        }
        /// <summary>
        /// True while the grid follows setGridSize; the zoom-in actions set it to false, and the
        /// revert and zoom-out paths set it back to true.
        /// </summary>
        private bool _fitSize = true;

        #region Property
        private string displayColumn;

        /// <summary>
        /// Passed to the sample setup dialog as it is.
        /// </summary>
        public string DisplayColumn
        {
            get { return displayColumn; }
            set { displayColumn = value; }
        }
        private bool _visScrollBar;
        #endregion

        /// <summary>
        /// Opens the sample setup dialog modally, owned by the main window, and assigns samples
        /// only when it closes with a true result.
        /// </summary>
        private void btnSampleSetup_Click(object sender, RoutedEventArgs e)
        {
            SampleSetup_W ssw = new SampleSetup_W();
            ssw.DisplayColumn = DisplayColumn;
            ssw.ExperimentViewModel = ExperimentViewModel;
            ssw.Owner = Application.Current.MainWindow;

            if (ssw.ShowDialog() == true)
            {
                this.autoSetSample(ssw.SampleSetupContext);
            }
        }

        /// <summary>
        /// Assigns sample ids from the dialog to the selected wells in the chosen order. Selected
        /// samples are cleared first, and a well with GroupIndex above zero shares its sample with
        /// every selected well in the same group. With 12 columns, no groups, a horizontal order,
        /// selected indices 0, 1, 12, 13 and ids s1, s2, s3: 0 gets s1, 1 gets s2, 12 gets s3, and
        /// 13 stays empty because the ids run out.
        /// </summary>
        private void autoSetSample(SampleArrangeResult ssc)
        {
            IOrderedEnumerable<WellViewModel> selectedWem = this.SelectCell.OrderBy(s => s.WellIndex);
            if (selectedWem.Count() == 0 || SampleList == null || SampleList.Count == 0) return;
            //重置为无样本
            foreach (var item in selectedWem)
            {
                item.Sample = null;
            }

            // This local holds the dialog's id list and hides the field of the same name;
            // SampleList still refers to the field with the sample objects.
            var sampleList = ssc.SampleList;
            var currentWem = selectedWem.ElementAt(0);
            int i = 0;
            // An empty id list makes this index throw, and First throws when an id has no matching
            // sample in SampleList.
            var sampleId = sampleList[i++];
            currentWem.Sample = SampleList.First(s => s.SampleId == sampleId);
            int groupIndexPre = currentWem.Well.GroupIndex ;
            if (groupIndexPre > 0)
            {
                foreach (var it in selectedWem.Where(x=>x.Well.GroupIndex == groupIndexPre).ToList()) 
                {
                    it.Sample = currentWem.Sample;
                }
            }
            // Limits the walk to at most one step per remaining selected well; getNextSelectedItem
            // is called before the decrement because of short-circuit evaluation.
            int remainingCount = SelectCell.Count() -  1;

            while ((currentWem = this.getNextSelectedItem(ssc, this.SelectCell, currentWem)) != null && --remainingCount >= 0)
            {
                int groupIndexCur = currentWem.Well.GroupIndex;
                // A well in the same group as the last assigned one already has that sample, so no
                // id is used for it.
                if (groupIndexPre == groupIndexCur && groupIndexCur > 0)
                {
                    continue;
                }
                if (i >= sampleList.Count)
                {
                    break;
                }
                // Wells already filled through their group are passed over without using an id.
                if (currentWem.Sample == null)
                {
                    groupIndexPre = groupIndexCur;
                    sampleId = sampleList[i++];
                    currentWem.Sample = SampleList.First(s => s.SampleId == sampleId);
                    if (groupIndexPre > 0)
                    {
                        foreach (var it in selectedWem.Where(x => x.Well.GroupIndex == groupIndexPre).ToList())
                        {
                            it.Sample = currentWem.Sample;
                        }
                    }
                }

            }
 
        }

      
        /// <summary>
        /// Returns the selected well after currentWvm in the chosen order, or null when none is
        /// left. Horizontal order checks well indices one after another up to the largest selected
        /// index plus one. Vertical order walks down the selected row range and then moves to the
        /// top of the next column, stopping once an index exceeds the largest selected one.
        /// </summary>
        private WellViewModel getNextSelectedItem(SampleArrangeResult ssc, IList<WellViewModel> selectedWem, WellViewModel currentWvm)
        {
            int colCount = currentWvm.Well.Plate.PlateType.ColumnCount;
            int currentRow = currentWvm.RowCount;
            int currentCol = currentWvm.ColCount;
            int currentNum = currentWvm.WellIndex ;
            var lastNum = selectedWem.Max(w => w.WellIndex);

            //水平
            if (ssc.ArrangeType == ArrangeType.Horizon)
            {
                for (int nextIdx = currentNum; nextIdx <= lastNum; nextIdx++)
                {
                    if (this.isWellSelected(selectedWem, nextIdx + 1))
                    {
                        return selectedWem.First(s => s.WellIndex == nextIdx + 1);
                    }
                }
                return null;
            }
            //竖向
            for (int nextIndx = getNextIndexVer(selectedWem, colCount, ref  currentRow, ref  currentCol); nextIndx <= lastNum; nextIndx = getNextIndexVer(selectedWem, colCount, ref  currentRow, ref  currentCol))
            {
                if (nextIndx <= lastNum && this.isWellSelected(selectedWem, nextIndx))
                {
                    return selectedWem.First(s => s.WellIndex == nextIndx);
                }
            }
            return null;
        }

        /// <summary>
        /// Moves one row down inside the selected row range, or to the first selected row of the
        /// next column after the last one, and updates currentRow and currentCol through ref. The
        /// returned index is row * colCount + col.
        /// </summary>
        private int getNextIndexVer(IList<WellViewModel> selectedWem, int colCount, ref int  currentRow,ref int currentCol)
        {
            int  firstRow = selectedWem.Min(w => w.RowCount);
            int lastRow = selectedWem.Max(w => w.RowCount);
            int row = currentRow + 1;
            int col = currentCol;
            if (row > lastRow)
            {
                row = firstRow;
                col = currentCol + 1;
            }
            currentCol = col;
            currentRow = row;
            return row * colCount + col;
        }

        /// <summary>
        /// Membership is checked by WellIndex, not by object identity.
        /// </summary>
        private bool isWellSelected(IList<WellViewModel> selectedWem, int idx)
        {
            return selectedWem.Any(w => w.WellIndex == idx);
        }
    }
}
