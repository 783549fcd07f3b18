/*
 * Shows the QC summary page for an experiment that has quantitation results. It has three linked
 * views: a plate grid of well names, a grid of QC rules with their failing wells, and an
 * amplification curve control. On Loaded, the page fills the plate grid, computes QC results for
 * each rule and draws the intensity curves of every well. Selecting a rule selects its failing
 * wells on the plate. Changing the plate selection, after a short delay, filters the curves to the
 * selected wells. Editing or toggling a rule recomputes only that rule's results.
 */
using PellaRa.BridaRa.Algorithms.EventArg;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Interaction logic for QcSummaryReport_P.xaml
    /// </summary>
    ///
    public partial class QcSummaryReport_P : UserControl, PellaRa.BridaRa.View.Models.Models.IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Swaps between the two zoom cell positions when the curve control raises its zoom-in or
        /// zoom-out events.
        /// </summary>
        private GridCellZoomer _zoomer;

        /// <summary>
        /// Experiment cached from MainPage. Every plate, QC and curve method reads it, so those
        /// methods assume MainPage was set before Loaded.
        /// </summary>
        private Experiment _exper = null;

        /// <summary>
        /// Debounce timer for plate selection changes. It exists only after This_Loaded has run,
        /// which is why Dispose stops it with a null check.
        /// </summary>
        private DispatcherTimer _filterCurveForWellChangedTimer;

        private IPcrMainPage _MainPage;
        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set
            {
                // The experiment is re-read on every assignment, so setting MainPage to null also
                // clears the cached experiment.
                _MainPage = value;
                if (_MainPage != null)
                    _exper = _MainPage.BaseDocument.Experiment;
                else
                    _exper = null;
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

        public bool RequireNavigateOut() { return true; }

        /// <summary>
        /// The page can be entered only when the current experiment exists and HasQuanResult
        /// reports results. Unlike the rest of the page, this reads MainPage directly, not the
        /// cached field.
        /// </summary>
        public bool RequireNavigateIn() { return MainPage.BaseDocument.Experiment != null && MainPage.BaseDocument.Experiment.HasQuanResult(); }

        public QcSummaryReport_P()
        {
            InitializeComponent();
            // Both zoom positions are row 0, column 0 of two different grids.
            _zoomer = new GridCellZoomer(new GridCellZoomer.ZoomCellPosition(gridQcLeftRight, 0, 0), new GridCellZoomer.ZoomCellPosition(gridQcTopBottom, 0, 0));
            ctrlCtCurveAnalysis.OnZoomIn += (sender, e) => _zoomer.ZoomIn();
            ctrlCtCurveAnalysis.OnZoomOut += (sender, e) => _zoomer.ZoomOut();
            // Fills the combo boxes here rather than on Loaded, so their initial selections reach
            // the curve control before the first graph is shown.
            initComoboxDataSource();
        }

        #region manage plate grid cells

        private void InitializePlateGrid()
        {
            //bind grid with data
            DataTable dt = new DataTable();
            // Builds a DataTable with one string column per plate column, named c0, c1 and so on.
            // Each cell holds a well name.
            int colCount = _exper.Plate.PlateType.ColumnCount;
            int rowCount = _exper.Plate.PlateType.RowCount;

            for (int i = 0; i < colCount; i++)
            {
                dt.Columns.Add("c" + i.ToString());
            }

            for (int r = 0; r < rowCount; r++)
            {
                DataRow row = dt.NewRow();
                for (int c = 0; c < colCount; c++)
                {
                    // Wells are numbered row by row. On a plate with 12 columns, row 1 column 2 is
                    // well index 1*12+2 = 14.
                    row[c] = _exper.Plate.GetWellName(r * colCount + c);
                }
                dt.Rows.Add(row);
            }

            dgPlate.ItemsSource = dt.DefaultView;

            SetPlateGridWellSize();
        }

        void SetPlateGridWellSize()
        {
            // Skips sizing until the grid has been laid out. SizeChanged calls this again once it
            // has a real height.
            if (dgPlate.ActualHeight < 10)
                return;

            // Splits the grid's width, less 3, evenly over the columns. For example, an actual
            // width of 603 with 12 columns gives cells 50 wide. Row height is derived the same way
            // from the height.
            double vCellWidth = (dgPlate.ActualWidth - 3) / _exper.Plate.PlateType.ColumnCount;

            foreach (Microsoft.Windows.Controls.DataGridColumn col in dgPlate.Columns)
            {
                col.Width = vCellWidth;
            }
            dgPlate.RowHeight = (dgPlate.ActualHeight - 3) / _exper.Plate.PlateType.RowCount;
        }

        void dgPlate_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before Loaded, InitializePlateGrid has not filled the grid, so there is nothing to
            // size yet.
            if (!this.IsLoaded)
                return;

            SetPlateGridWellSize();
        }

        void dgPlate_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Restarting the timer on every change means the curves are filtered once, 100 ms
            // after the last change in a burst. This relies on the timer created in This_Loaded.
            _filterCurveForWellChangedTimer.Stop();
            _filterCurveForWellChangedTimer.Start();
        }

        #endregion manage plate grid cells

        #region QC Summary and Qc rules

        /// <summary>
        /// One view model per rule in _qcSetting.Rules, in the same order, bound to dgQcResult.
        /// </summary>
        List<QcRuleViewModel> _ruleVms;
        QcSetting _qcSetting;

        private void InitializeQcSummary()
        {
            // Results for all rules are computed in one call. Each rule then takes the results
            // whose RuleId matches its own.
            _qcSetting = QcHelper.GetQcSetting(_exper);

            List<QcRuleResult> results = QcHelper.GetQcResults(_exper, _qcSetting);

            _ruleVms = new List<QcRuleViewModel>();

            foreach (var rule in _qcSetting.Rules)
            {
                QcRuleViewModel vm = new QcRuleViewModel(rule);
                var qcRuleResults = results.Where(x => x.RuleId == rule.RuleId).ToArray();
                // Each view model gets both the raw results and the compact string built by
                // CreateGridQcResult for its grid cell.
                vm.SetResults(qcRuleResults, this.CreateGridQcResult(qcRuleResults));
                vm.PropertyChanged += QcRule_PropertyChanged;
                _ruleVms.Add(vm);
            }

            this.dgQcResult.ItemsSource = _ruleVms;

            this.dgQcResult.SelectionChanged += dgQcResult_SelectionChanged;
            this.dgQcResult.BeginningEdit += dgQcResult_BeginningEdit;
        }

        private void checkQcVisibility()
        {
            // An unchecked box hides its grid with Hidden, so the grid keeps its layout space. The
            // matching label switches between the blue and gray font styles.
            if (Well.IsChecked.GetValueOrDefault())
            {
                this.dgPlate.Visibility = Visibility.Visible;
                var style = (Style)FindResource("CustomBlueFontStyle");
                WellInfo.Style = style;
            }
            else
            {
                this.dgPlate.Visibility = Visibility.Hidden;
                var style = (Style)FindResource("CustomGrayFontStyle");
                WellInfo.Style = style;
            }


            if (QCTitle.IsChecked.GetValueOrDefault())
            {
                this.dgQcResult.Visibility = Visibility.Visible;
                var style = (Style)FindResource("CustomBlueFontStyle");
                QCMessage.Style = style;
            }
            else
            {
                this.dgQcResult.Visibility = Visibility.Hidden;
                var style = (Style)FindResource("CustomGrayFontStyle");
                QCMessage.Style = style;
            }

        }
        private void title_checked(object sender, EventArgs e)
        {
            checkQcVisibility();
        }
        private void well_checked(object sender, EventArgs e)
        {
            checkQcVisibility();
        }

        #endregion QC Summary and Qc rules

        #region Curve Analysis

        private void initComoboxDataSource()
        {
            //当前周期 曲线颜色 下拉列表
            List<KeyValuePair<GraphColorDisplayType, string>> dataItems = new List<KeyValuePair<GraphColorDisplayType, string>>();
            var wellItem = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ColorForWell, I18nHelper.GetMessage("Analysis.Plot.Well"));
            var sampleItem = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ColorForSample, I18nHelper.GetMessage("Analysis.Plot.Sample"));
            var targetItem = new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ColorForDetector, I18nHelper.GetMessage("Analysis.Plot.Target"));
            dataItems.Add(wellItem);
            dataItems.Add(sampleItem);
            dataItems.Add(targetItem);
            this.cmbCurveColorSelect.SelectedValuePath = "Key";
            this.cmbCurveColorSelect.DisplayMemberPath = "Value";
            this.cmbCurveColorSelect.ItemsSource = dataItems;

            // The handler is attached before SelectedIndex is set, so selecting index 0 already
            // pushes the well colouring mode to the curve control.
            cmbCurveColorSelect.SelectionChanged += cmbCurveColorSelect_SelectionChanged;
            cmbCurveColorSelect.SelectedIndex = 0;

            //绘图 坐标下拉列表        
            cmbGraphType.SelectionChanged += ctrlCtCurveAnalysis.ComboBox_SelectionChanged;
            cmbGraphType.SelectedIndex = 0;
        }

        void cmbCurveColorSelect_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the newly added item matters. An event that only removes a selection leaves
                // the current colour mode in place.
                var selectedItem = (KeyValuePair<GraphColorDisplayType, string>)e.AddedItems[0];
                ctrlCtCurveAnalysis.GraphColorDisplayType = selectedItem.Key;
            }
        }

        void QcRule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the rule's value or its enabled flag affect results. Other property
            // changes are ignored.
            if (e.PropertyName == "Value" || e.PropertyName == "IsUsed")
            {
                QcRuleViewModel vm = (QcRuleViewModel)sender;
                if (!vm.IsUsed)  // QC rule is disabled, set results to null
                {
                    vm.SetResults(null, null);
                }
                else  // Value changed or QC rule enabled, recalculate 
                {
                    // Recomputes just this rule against the cached setting, not the whole rule
                    // set.
                    var results = QcHelper.GetQcRuleResults(_exper, _qcSetting, vm.Rule);
                    vm.SetResults(results, CreateGridQcResult(results));
                }
                // Refreshes the text and plate selection for _currentRuleVm, which need not be the
                // rule that changed.
                ShowCurrentRuleResult();
            }
        }

        void dgQcResult_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Uses the grid's CurrentItem and refreshes only when the rule actually changes. This
            // avoids re-selecting plate cells for repeated events on the same row.
            QcRuleViewModel curruleVM = (QcRuleViewModel)dgQcResult.CurrentItem;
            if (_currentRuleVm != curruleVM)
            {
                _currentRuleVm = curruleVM;
                ShowCurrentRuleResult();
            }
        }

        /// <summary>
        /// Rule whose description and failing wells are currently shown. It stays null until a row
        /// of dgQcResult is selected.
        /// </summary>
        private QcRuleViewModel _currentRuleVm;

        /// <summary>
        /// select the wells affected by the current selected rule
        /// </summary>
        void ShowCurrentRuleResult()
        {
            // A well that fails under several assays is added once, so each cell is selected once.
            List<int> failedWells = new List<int>();
            if (_currentRuleVm != null)
            {
                var rule = _currentRuleVm;

                // The rule's description with its failing wells per assay, shown below the grids.
                StringBuilder text = new StringBuilder();
                text.Append(KnownQcRules.GetFullDescription(rule.Rule));

                bool anyFailedWell = false;
                if (rule.QcResults != null)
                {
                    foreach (QcRuleResult result in rule.QcResults)
                    {
                        if (result.Wells.Count > 0)
                        {
                            text.AppendLine().AppendLine();
                            // Adds one block per assay with failing wells: the detector and dye
                            // name, then its well names separated by commas.
                            text.Append(result.Assay.Detector.Name).Append("-").Append(result.Assay.DyeName).AppendLine();
                            text.Append(string.Join(",", result.Wells.Select(x => _exper.Plate.GetWellName(x))));
                            anyFailedWell = true;

                            failedWells.AddRange(result.Wells.Where(x => !failedWells.Contains(x)));
                        }
                    }
                }
                if (!anyFailedWell)
                {
                    text.AppendLine().AppendLine().Append(I18nHelper.GetMessage("QC.NoWellsFailThisQcRule"));
                }
                txtRuleDescription.Text = text.ToString();
            }

            // When no well fails, the existing plate selection is left as it is rather than
            // cleared.
            if (failedWells.Count > 0)
            {
                var tb = (DataView)dgPlate.ItemsSource;
                dgPlate.UnselectAllCells();
                foreach (int well in failedWells)
                {
                    // The well's location gives X as the grid column and Y as the grid row,
                    // matching the row-by-row layout of InitializePlateGrid.
                    var wellPos = _exper.Plate.PlateType.GetWellLocation(well);
                    DataGridHelper.GetCell(dgPlate, wellPos.Y, wellPos.X).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// format results into a string for the grid. like TH1:A1,B2; FAM:B1, A3,C13
        /// </summary>
        private string CreateGridQcResult(IEnumerable<QcRuleResult> results)
        {
            // Assays are joined with ";" and wells with ",", for example
            // det1-dyeA:A1,B2;det2-dyeB:C3. A null argument or results with no wells give an empty
            // string.
            StringBuilder builder = new StringBuilder();
            if (results != null)
            {
                foreach (var result in results)
                {
                    if (result.Wells.Count > 0)
                    {
                        if (builder.Length > 0)
                            builder.Append(";");

                        // TH:
                        builder.Append(result.Assay.Detector.Name).Append("-").Append(result.Assay.DyeName).Append(":");
                        // TH:A1,B3,C7
                        builder.Append(string.Join(",", result.Wells.Select(x => _exper.Plate.GetWellName(x))));

                    }
                }
            }

            return builder.ToString();
        }

        void dgQcResult_BeginningEdit(object sender, Microsoft.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            // The second displayed column can be edited only for rules that
            // KnownQcRules.CanEditValue accepts. Other cells of the row can always be edited.
            if (e.Column.DisplayIndex == 1 && !KnownQcRules.CanEditValue(((QcRuleViewModel)e.Row.Item).Rule))
            {
                e.Cancel = true;
            }
        }

        #endregion Curve Analysis

        private void InitializeCurves()
        {
            var exp = _MainPage.BaseDocument.Experiment;
            var Wells = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells;
            // The setting and well list reach the curve control even when there is no intensity
            // data. In that case no graph is drawn.
            ctrlCtCurveAnalysis.AnalysisSetting = exp.Analysis.Setting;
            ctrlCtCurveAnalysis.WellList = Wells;

            this.singleFlrLineArray = getSingleFlrLineArray(MainPage.BaseDocument.Experiment);
            if (this.singleFlrLineArray == null)
                return;

            // Starts with every target and every well of the plate selected, so all curves show
            // until the plate selection changes.
            ctrlCtCurveAnalysis.SelectedItem = new TargetSelectItem(exp.Detector_Collection);
            // select all wells of the plate
            ctrlCtCurveAnalysis.SelectedWell = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells
                .SelectMany(x => x.RowWells).ToList();

            ctrlCtCurveAnalysis.ShowGraph(singleFlrLineArray, exp.Analysis.Result);
        }

        /// <summary>
        /// Curves indexed by [channel, well index]. It is null when the experiment has no intensity
        /// data.
        /// </summary>
        ObservableCollection<SingleFlrLine>[,] singleFlrLineArray;

        private ObservableCollection<SingleFlrLine>[,] getSingleFlrLineArray(Experiment exp)
        {
            // An empty intensity collection means nothing to plot. The caller takes null as "skip
            // the graph".
            if (exp.Analysis.CtData.Intensities.Count == 0)
                return null;

            int channelCount = 8;
            int wellCount = exp.Plate.PlateType.WellCount;
            // Covers 8 channels for every well. A slot stays null wherever GetIntensities returns
            // null for that channel and well.
            ObservableCollection<SingleFlrLine>[,] allChannelArray = new ObservableCollection<SingleFlrLine>[channelCount, wellCount];

            for (int channel = 0; channel < channelCount; channel++)
            {
                for (int well = 0; well < wellCount; well++)
                {
                    var intensities = exp.Analysis.CtData.GetIntensities(channel, well);
                    if (intensities != null)
                        allChannelArray[channel, well] =
                            createSingleFlrLine(channel, well, intensities);
                }
            }

            return allChannelArray;
        }

        private ObservableCollection<SingleFlrLine> createSingleFlrLine(int c, int w, double[] data)
        {
            ObservableCollection<SingleFlrLine> flrLine = new ObservableCollection<SingleFlrLine>();
            for (int i = 0; i < data.Length; i++)
            {
                double flr = data[i];
                var item = new SingleFlrLine();
                item.ChannelIndex = c;
                item.Intensity = flr;
                // The cast to byte keeps only the low 8 bits, so the cycle number is stored as
                // given only for the first 256 cycles.
                item.CycleIndex = (byte)i;
                flrLine.Add(item);
            }

            return flrLine;
        }

        void _filterCurveForWellChangedTimer_Tick(object sender, EventArgs e)
        {
            // One filtering per burst of selection changes; the next change starts the timer again.
            ((DispatcherTimer)sender).Stop();
            var wells = _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells
                .SelectMany(x => x.RowWells).ToArray();
            List<WellViewModel> selectedWell = new List<WellViewModel>();

            foreach (var item in dgPlate.SelectedCells)
            {
                var row = ((DataRowView)item.Item).Row;
                // The grid row index is the row's position in the backing DataTable. The column
                // comes from its display index.
                int r = row.Table.Rows.IndexOf(row);
                // Note the argument order: column first, then row.
                int wellIndex = _exper.Plate.PlateType.GetWellIndex(item.Column.DisplayIndex, r);
                // First throws if no well view model has the computed index.
                selectedWell.Add(wells.First(x => x.WellIndex == wellIndex));
            }

            ctrlCtCurveAnalysis.SelectedWell = selectedWell;
            ctrlCtCurveAnalysis.fitToView();
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (_exper == null)
                return;

            // The QC grid starts hidden and the plate grid visible. checkQcVisibility applies this
            // state after the data is loaded.
            QCTitle.IsChecked = false;
            Well.IsChecked = true;
            // The plate grid is filled before the QC summary, because selecting a rule later
            // selects cells in dgPlate.
            InitializePlateGrid();
            InitializeQcSummary();
            InitializeCurves();
            checkQcVisibility();

            //for curve analysis
            _filterCurveForWellChangedTimer = new DispatcherTimer();
            _filterCurveForWellChangedTimer.Interval = TimeSpan.FromMilliseconds(100);
            _filterCurveForWellChangedTimer.Tick += _filterCurveForWellChangedTimer_Tick;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _filterCurveForWellChangedTimer?.Stop();
            // The curve control is disposed even if the page was never loaded. The timer exists
            // only after Loaded.
            this.ctrlCtCurveAnalysis.Dispose();
        }

        #endregion

        private double GetThumbMaigin(int value)
        {
            double margin = 0;
            // Adds up the actual widths of the first value columns of the plate grid. A value of 0
            // gives 0, and a value above the column count throws.
            for (int column = 0; column < value; column++)
            {
                margin += this.dgPlate.Columns[column].ActualWidth;

            }
            return margin;
        }
    }
}
