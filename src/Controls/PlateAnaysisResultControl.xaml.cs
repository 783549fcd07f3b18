/*
 * Shows an experiment's analysis results as a grid shaped like the plate, with one grid row per
 * plate row and one column per plate column. Setting ExperimentViewModel runs DisplayResult. That
 * adds the template columns if none exist, rebuilds sourceList with one item per plate row holding
 * a cell view model per well, rebinds dgPlate and sizes the cells to fill gridMain. Each cell
 * holds one row per assay task, carrying either Ct results or melt peaks as chosen by
 * IsShowMeltSummary. The task-type and dye filters are kept in fields so cells built later receive
 * them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.Common;

namespace PellaRa.BridaRa.View.UI.Controls {
    public partial class PlateAnaysisResultControl:UserControl,IDisposable {

        /// <summary>
        /// Filter applied to every well cell. The setter pushes the same list into each cell
        /// already built; setAnalysisReslut gives it to the cells it builds.
        /// </summary>
        IList<AssayTaskType> _displayedTaskType;
        public IList<AssayTaskType> DisplayedTaskType {
            get { return _displayedTaskType; }
            set {
                _displayedTaskType = value;
                foreach (var itemData in sourceList) {
                    foreach (var item in itemData.Wells) {
                        item.DisplayedTaskType = value;
                    }
                }
            }
        }

        /// <summary>
        /// Dye filter, pushed to existing cells and given to rebuilt ones the same way as
        /// DisplayedTaskType.
        /// </summary>
        IList<string> _displayedDye;
        public IList<string> DisplayedDyes {
            get { return _displayedDye; }
            set {
                _displayedDye = value;
                foreach (var itemData in sourceList) {
                    foreach (var item in itemData.Wells) {
                        item.DisplayedDyes = value;
                    }
                }
            }
        }

        ExperimentViewModel _ExperimentViewModel;
        /// <summary>
        /// The setter rebuilds the whole grid at once, so the view model's Experiment, plate type,
        /// wells and analysis result must already be in place when it is assigned.
        /// </summary>
        public ExperimentViewModel ExperimentViewModel {
            get { return _ExperimentViewModel; }
            set {
                _ExperimentViewModel = value;
                DisplayResult();
            }
        }
        /// <summary>
        /// Both are read through the current view model on every access, so they follow whatever
        /// ExperimentViewModel is assigned last.
        /// </summary>
        Experiment Experiment { get { return ExperimentViewModel.Experiment; } }
        AnalysisResult AnalysisResult { get { return Experiment.Analysis.Result; } }

        List<AnalysisResultItemModel> sourceList = new List<AnalysisResultItemModel>();
        PlateViewModel wellsViewModel { get { return ExperimentViewModel.PlateSettingViewModel.Wells; } }
        public PlateAnaysisResultControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Flattens the plate view model's rows into one list on the first read and then keeps it.
        /// It stays null while wellsViewModel is null, and assigning another ExperimentViewModel
        /// does not rebuild it.
        /// </summary>
        private List<WellViewModel> wellViewModelList {
            get {
                if (wellsViewModel != null && cachedWellViewModelList == null) {
                    cachedWellViewModelList = new List<WellViewModel>();
                    foreach (var row in wellsViewModel) {
                        foreach (var well in row.RowWells) {
                            cachedWellViewModelList.Add(well);
                        }
                    }

                }
                return cachedWellViewModelList;
            }
        }
        List<WellViewModel> cachedWellViewModelList;

        /// <summary>
        /// Show data
        /// </summary>
        public void DisplayResult() {
            // createTable gets one grid column per plate column.
            int columnCount = Experiment.Plate.PlateType.ColumnCount;
            int rowCount = Experiment.Plate.PlateType.RowCount;

            createTable(columnCount, rowCount);
            // The order matters: sourceList must be refilled before initDataSource rebinds it, and
            // sizing comes last so it applies to the columns that exist.
            setAnalysisReslut();
            initDataSource();
            setAsRenderSize();
        }

        /// <summary>
        /// Init AnalysisResult
        /// </summary>
        public void setAnalysisReslut() {
            // The same list object is reused, which is why initDataSource clears ItemsSource
            // before assigning it again.
            sourceList.Clear();
                int columnCount = Experiment.Plate.PlateType.ColumnCount;
                int rowCount = Experiment.Plate.PlateType.RowCount;
                for (int iRow = 0; iRow < rowCount; iRow++) {
                    AnalysisResultItemModel resultItem = new AnalysisResultItemModel();
                    resultItem.RowNumber = iRow;

                    for (int iColumn = 0; iColumn < columnCount; iColumn++) {
                        // Wells are stored row by row. With 12 columns, row 1, column 3 is index
                        // 1*12+3 = 15.
                        int wellIndex = iRow * columnCount + iColumn;
                        var well = Experiment.Plate.Wells[wellIndex];
                        var cell = new AnalysisWellCellDspViewModel(well);
                        cell.Experiment = Experiment;                        
                        cell.DisplayedTaskType = _displayedTaskType;
                        cell.DisplayedDyes = _displayedDye;
                        foreach (var det in well.Tasks) {
                            // The index restarts at 10 for each task and grows by 10 per assay, so
                            // a task's second assay gets 20. Rows from different tasks in the same
                            // well can share an index.
                            int displayIndex = 10;
                            foreach (var assayTask in det.AssayTasks) {
                                var wellCellRow = new AnalysisWellCellRowDspViewModel(cell);
                                wellCellRow.Assay = assayTask.Assay;
                                // Only one of MeltPeaks or AnalysisResult is filled per row. The
                                // other is left unset.
                                if (IsShowMeltSummary) {
                                    wellCellRow.MeltPeaks = getMeltReslut(wellIndex, assayTask.ChannelIndex);
                                } else {
                                    wellCellRow.AnalysisResult = getReslut(wellIndex, assayTask.ChannelIndex);
                                }
                                wellCellRow.DisplayIndex = displayIndex;
                                displayIndex += 10;

                                cell.Add(wellCellRow);
                            }
                        }
                        resultItem.Wells.Add(cell);
                    }
                    sourceList.Add(resultItem);
                }
        }

        private MeltPeakInfo[] getMeltReslut(int wellIndex, int channelIndex) {
            // First throws if no task in the well has an assay on this channel. A well without a
            // melt result (e.g. before the melt analysis) shows no peaks.
            var detTask = Experiment.Plate.Wells[wellIndex].Tasks.First(x=>x.Assays.Any(y=>y.ChannelIndex ==channelIndex));
            // Find matches on the task's detector name and the channel. If no assay result
            // matches, ?. yields null and the code falls into the empty case below.
            var meltWCResult = Experiment.Analysis.Result.MeltResult.AssayResults.Find(detTask.DetectorName, channelIndex)?.WcResults.FirstOrDefault(x => x.WellIndex == wellIndex);
            if (meltWCResult == null || meltWCResult.ValidPeakCount == 0) {
                return new MeltPeakInfo[0];
            }
            // Only the first ValidPeakCount peaks are valid.
            return meltWCResult.Peaks.Take(meltWCResult.ValidPeakCount).ToArray();
        }
        
        /// <summary>
        /// get wellCellRow Reslut
        /// </summary>
        /// <param name="wellIndex"></param>
        /// <param name="channelIdx"></param>
        /// <returns></returns>
        private CtWcResult getReslut(int wellIndex,int channelIdx) {
            // The lookup is passed to the experiment's analysis result by well index and channel.
            return AnalysisResult.GetWcResult(wellIndex,channelIdx);
        }

        #region DataSource setSource

        private void initDataSource() {
            // Assigning the same List instance again would not count as a change, so clearing
            // first makes the grid re-read the rebuilt rows.
            this.dgPlate.ItemsSource = null;
            this.dgPlate.ItemsSource = sourceList;
        }

        #endregion
        private void createTable(int width, int height) {
            // Columns are built only once, so later calls keep the column set from the first plate
            // shown.
            if (dgPlate.Columns.Count > 0) {
                return;
            }
            //Loop added column
            for (int i = 0; i < width; i++) {
                var newColumn = new Microsoft.Windows.Controls.DataGridTemplateColumn();
                newColumn.Header = (i + 1).ToString();
                var columnHeaderStyle = (Style)FindResource("CenterAlignedColumnHeaderStyle");
                newColumn.HeaderStyle = columnHeaderStyle;
                newColumn.SortMemberPath = "tt";

                DataTemplate cellTemplete = new DataTemplate();
                var wellCellFactory = new FrameworkElementFactory(typeof(AnalysisWell));
                var wellCellBinding = new Binding();
                // Column i binds its AnalysisWell to Wells[i] of the row item, so each column
                // shows the i-th cell of that plate row.
                wellCellBinding.Path = new PropertyPath("Wells[" + i.ToString() + "]");
                wellCellFactory.SetBinding(AnalysisWell.WellDetailDependency, wellCellBinding);
                cellTemplete.VisualTree = wellCellFactory;
                newColumn.CellTemplate = cellTemplete;

                dgPlate.Columns.Add(newColumn);
            }
        }

        private void dgPlate_Loaded(object sender, RoutedEventArgs e) {
            setAsRenderSize();
        }

        private void setAsRenderSize() {
            // Loaded can fire before a view model is assigned, and resetSize reads Experiment, so
            // sizing waits until one exists.
            if (ExperimentViewModel != null) {
                resetSize(gridMain.RenderSize);
            }
        }

        private void resetSize(Size size) {
            int columnCount = Experiment.Plate.PlateType.ColumnCount;
            int rowCount = Experiment.Plate.PlateType.RowCount;

            // For example, a width of 1230 with an offset of 30 across 12 columns gives 100, then
            // 98.5 after the margin. A height of 850 with a 26 header across 8 rows gives 103,
            // then 102.
            double width = (size.Width - this.dgPlate.CellsPanelHorizontalOffset) / columnCount;
            width -= 1.5;
            double height = (size.Height - this.dgPlate.ColumnHeaderHeight) / rowCount;
            height -= 1;
            // Before layout, or in a very small area, the results go negative, and the current
            // sizes are then left unchanged.
            if (width < 0 || height < 0) {
                return;
            }
            dgPlate.RowHeight = height;
            foreach (var column in dgPlate.Columns) {
                column.Width = new Microsoft.Windows.Controls.DataGridLength(width);
            }
        }

        private void dgPlate_Sorting(object sender, Microsoft.Windows.Controls.DataGridSortingEventArgs e) {
            // Marking the sort handled stops the grid from reordering rows, which must stay in
            // plate row order for wells to line up.
            e.Handled = true;
        }

        #region IDisposable Members

        public void Dispose() {
            // Drops the references from row items to their cell view models before the list itself
            // is released.
            foreach (var row in sourceList) {
                row.Wells = null;
            }
            sourceList = null;
            gridMain.Children.Clear();

        }

        #endregion
        bool _isShowMeltSummary;
        public bool IsShowMeltSummary { get { return _isShowMeltSummary; }
            set {
                // setAnalysisReslut reads this flag while building cells, so a change after load
                // would no longer match the rows shown. The setter refuses it instead.
                if (IsLoaded) {
                    throw new Exception("Set IsShowMeltSummary before load.");
                }
                _isShowMeltSummary = value;
            }
        }

        private void MenuItemSaveControlAsImage_Click(object sender, RoutedEventArgs e) {
            // gridMain is moved into a temporary Viewbox, and DoEvents lets layout run before
            // dgPlate is passed to SaveAsPng. The finally block puts gridMain back as the content
            // even if saving throws.
            Viewbox viewbox = new Viewbox();
            this.Content = viewbox;
            viewbox.Child = gridMain;
            PellaRa.BridaRa.View.UI.DispatcherHelper.DoEvents();
            try {
                FrameworkElementHelper.SaveAsPng(dgPlate);
            } finally {
                viewbox.Child = null;
                this.Content = gridMain;
            }
        }
    }
}
