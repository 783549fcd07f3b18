/*
 * Fills a report data grid with one row per well and target of an experiment's plate, then serves
 * those rows page by page. Callers set ExperimentViewModel, WellTableKind and IsFilterEmptyWell,
 * then call Initialize once. Initialize sets column visibility for the table kind and loads the
 * plate rows into WellInfos. For analysis kinds it rebuilds those rows with Ct, concentration,
 * conclusion and melt peak values, and for melt results it adds and sizes the peak columns. It
 * then copies every row into _allRows, and UpdateView refills the bound WellInfos with a slice of
 * that copy, so the grid holds only the current page.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = Microsoft.Windows.Controls.DataGridLengthUnitType;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// ReportWellTableControl.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWellTableControl : UserControl, IReportPagingControl
    {
        /// <summary>
        /// Attached flags that mark the temperature and derivative columns this control adds in
        /// code. Their default is false, so columns declared in XAML are never matched by
        /// resetMeltTableColumns.
        /// </summary>
        public static readonly DependencyProperty IsColumnTempProperty = DependencyProperty.RegisterAttached("IsColumnTemp", typeof(bool), typeof(ReportWellTableControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsColumnDerivativeProperty = DependencyProperty.RegisterAttached("IsColumnDerivative", typeof(bool), typeof(ReportWellTableControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Number of temperature/derivative column pairs created for melt tables. Peaks beyond this
        /// count have no column to show in.
        /// </summary>
        private readonly int MaxColumnCount = 20;
        private bool meltColInited = false;
        /// <summary>
        /// Fixed positions of columns in the XAML-defined grid, used by showHiddenCols. Melt
        /// columns are appended after these, so they do not shift, but reordering the XAML columns
        /// would change which column each index hides or shows.
        /// </summary>
        private readonly int CtIndex = 5;
        private readonly int CtMeanIndex = 6;
        private readonly int CtSdIndex = 7;
        private readonly int StdConcentrationIndex = 8;
        private readonly int ConcentrationIndex = 9;
        private readonly int ConcentrationMeanIndex = 10;
        private readonly int ConcentrationSdIndex = 11;
        private readonly int ValidPeakCountIndex = 13;
        private readonly int ConclusionIndex = 14;

        private MyPlateViewModel plateViewModel;
        private List<WellViewModel> cachedWellViewModelList;
        private List<AnalysisResultWellViewModel> cachedAnalysisWellViewModelList;

        /// <summary>
        /// Filled on the first read while plateViewModel is set, then kept. Later changes to
        /// IsFilterEmptyWell or the experiment do not rebuild it. With filtering on, wells whose
        /// Well has no tasks are skipped.
        /// </summary>
        private List<WellViewModel> WellViewModelList
        {
            get
            {
                if (plateViewModel != null && cachedWellViewModelList == null)
                {
                    cachedWellViewModelList = new List<WellViewModel>();
                    foreach (MyRowWellViewModel item in plateViewModel)
                    {
                        foreach (AnalysisResultWellViewModel wvm in item.RowWells)
                        {
                            if (IsFilterEmptyWell == false || wvm.WellViewModel.Well.Tasks.Count > 0)
                            {
                                cachedWellViewModelList.Add(wvm.WellViewModel);
                            }
                        }
                    }
                }
                return cachedWellViewModelList;
            }
        }

        /// <summary>
        /// Same walk and filter as WellViewModelList, but keeps the row wrappers so
        /// createWellTables can store each well's rows back on them.
        /// </summary>
        private List<AnalysisResultWellViewModel> AnalysisWellViewModelList
        {
            get
            {
                if (plateViewModel != null && cachedAnalysisWellViewModelList == null)
                {
                    cachedAnalysisWellViewModelList = new List<AnalysisResultWellViewModel>();
                    foreach (MyRowWellViewModel item in plateViewModel)
                    {
                        foreach (AnalysisResultWellViewModel wvm in item.RowWells)
                        {
                            if (IsFilterEmptyWell == false || wvm.WellViewModel.Well.Tasks.Count > 0)
                            {
                                cachedAnalysisWellViewModelList.Add(wvm);
                            }
                        }
                    }
                }
                return cachedAnalysisWellViewModelList;
            }
        }

        public bool IsFilterEmptyWell
        {
            get;
            set;
        }

        private WellInfos WellInfos;

        private ExperimentViewModel _experimentViewModel;

        /// <summary>
        /// Reads through ExperimentViewModel.Experiment.Analysis, so ExperimentViewModel must be
        /// set before this is used.
        /// </summary>
        public AnalysisResult AnalysisResult
        {
            get
            {
                return ExperimentViewModel.Experiment.Analysis.Result;
            }
        }

        public ReportWellTableKind WellTableKind { get; set; }
        private bool IsForAnalysis => WellTableKind != ReportWellTableKind.Plate;
        private bool IsForMelt => WellTableKind == ReportWellTableKind.MeltResult;
        /// <summary>
        /// Checked on every read: the conclusion column is turned on by the presence of a file with
        /// this name, resolved against the process's current directory.
        /// </summary>
        private bool IsOutputConclusion => File.Exists("Conclusion_output.enabled");
        public ExperimentViewModel ExperimentViewModel
        {
            get => _experimentViewModel;
            // Builds the plate row source that both cached well lists walk. The value is
            // dereferenced immediately, so it must not be null, and it must be set before
            // Initialize.
            set
            {
                _experimentViewModel = value;
                plateViewModel = new MyPlateViewModel(_experimentViewModel.PlateSettingViewModel.Wells);
            }
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            this.dgwellInfo.MinWidth = minWidth;
        }

        #region IsColumnTemp property

        public static void SetIsColumnTemp(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnTempProperty, value);
        }

        public static bool GetIsColumnTemp(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnTempProperty);
        }

        #endregion IsColumnTemp property

        #region IsColumnDerivative property

        public static void SetIsColumnDerivative(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnDerivativeProperty, value);
        }

        public static bool GetIsColumnDerivative(DependencyObject element)
        {
            return (bool)element.GetValue(IsColumnDerivativeProperty);
        }

        #endregion IsColumnDerivative property

        private void setMeltResultcreateWellInfoWithAnalyasisReslut(WellInfoViewModel wtvm, WellViewModel item, TargetSelectViewModel target)
        {
            // Melt results are matched by the assay's channel index and the target name, then the
            // well result by channel and well index. If either match is missing, the row's peak
            // lists are left as they are.
            MeltAssayResult meltAssayResult = this.AnalysisResult.MeltResult.AssayResults.FirstOrDefault(r => r.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && r.DetectorName == target.TargetName);
            if (meltAssayResult != null)
            {
                MeltWcResult meltwell = meltAssayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == target.DetectorViewModel.Assay.ChannelIndex && w.WellIndex == item.WellIndex);
                if (meltwell != null)
                {
                    // Clearing first keeps repeated calls from appending a second set of peaks.
                    wtvm.TemperatureList.Clear();
                    wtvm.DerivativeList.Clear();

                    // Only the first ValidPeakCount entries of Peaks are read, so Peaks must hold
                    // at least that many. Values are formatted with "0.##": 78.456 becomes "78.46"
                    // and 80.5 becomes "80.5".
                    for (int i = 0; i < meltwell.ValidPeakCount; i++)
                    {
                        MeltPeakInfo peak = meltwell.Peaks[i];
                        wtvm.TemperatureList.Add(peak.Temp.ToString("0.##"));
                        wtvm.DerivativeList.Add(peak.Derivative.ToString("0.##"));
                    }
                }
            }
        }

        private DataGridTextColumn CreateTempColumn(int idx)
        {
            DataGridTextColumn tempColumn = new DataGridTextColumn();
            tempColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            // Binds to one slot of the row's TemperatureList. A row with fewer peaks than idx+1
            // has no item at this index, so its cell shows no value. The header numbers from 1, so
            // idx 0 gives "Temperature1" in the current language.
            tempColumn.Binding = new Binding() { Path = new PropertyPath("TemperatureList[" + idx + "]") };
            tempColumn.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Temperature") + (idx + 1);
            // Starts collapsed; resetMeltTableColumns decides which of these become visible.
            tempColumn.Visibility = System.Windows.Visibility.Collapsed;
            return tempColumn;
        }

        private DataGridTextColumn CreateDerivativeListColumn(int idx)
        {
            DataGridTextColumn derivativeColumn = new DataGridTextColumn();
            derivativeColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            // Same indexed binding as the temperature column, but into DerivativeList.
            derivativeColumn.Binding = new Binding() { Path = new PropertyPath("DerivativeList[" + idx + "]") };
            derivativeColumn.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Derivative") + (idx + 1);
            derivativeColumn.Visibility = System.Windows.Visibility.Collapsed;
            return derivativeColumn;
        }

        private void initMeltTableColumns()
        {
            // Guards against appending the 2 × MaxColumnCount melt columns a second time.
            if (this.meltColInited)
            {
                return;
            }
            this.createMeltTableColumns();
            this.meltColInited = true;
        }

        private void createMeltTableColumns()
        {
            // Temperature and derivative columns are appended in alternating pairs, each tagged so
            // resetMeltTableColumns can count them separately.
            for (int idx = 0; idx < this.MaxColumnCount; idx++)
            {
                DataGridTextColumn tempColumn = this.CreateTempColumn(idx);
                SetIsColumnTemp(tempColumn, true);
                this.dgwellInfo.Columns.Add(tempColumn);

                DataGridTextColumn derivativeColumn = this.CreateDerivativeListColumn(idx);
                SetIsColumnDerivative(derivativeColumn, true);
                this.dgwellInfo.Columns.Add(derivativeColumn);
            }
        }

        /// <summary>
        /// Shows as many temperature and derivative columns as the largest ValidPeakCount among the
        /// current rows and collapses the rest. If the max is 3, Temperature1–3 and Derivative1–3
        /// are shown. With no rows, all of them are collapsed.
        /// </summary>
        private void resetMeltTableColumns()
        {
            // Both counts start at the same maximum but are decremented independently, once per
            // visible column of each kind. A maximum above MaxColumnCount simply shows all of
            // them.
            int maxTempCount = this.WellInfos.Select(wi => wi.ValidPeakCount).DefaultIfEmpty().Max();
            int maxDerivativeCount = this.WellInfos.Select(wi => wi.ValidPeakCount).DefaultIfEmpty().Max();

            for (int i = 0; i < this.dgwellInfo.Columns.Count; i++)
            {
                DataGridColumn column = this.dgwellInfo.Columns[i];
                if (GetIsColumnTemp(column))
                {
                    if (maxTempCount == 0)
                    {
                        column.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        column.Visibility = System.Windows.Visibility.Visible;
                        --maxTempCount;
                    }
                }
                if (GetIsColumnDerivative(column))
                {
                    if (maxDerivativeCount == 0)
                    {
                        column.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        column.Visibility = System.Windows.Visibility.Visible;
                        --maxDerivativeCount;
                    }
                }
            }
        }

        /// <summary>
        /// Set only at the end of Initialize, so a second Initialize call on the same instance does
        /// nothing.
        /// </summary>
        bool _initialized = false;

        public ReportWellTableControl()
        {
            InitializeComponent();
            // Empty wells are filtered by default. A caller wanting them must set this to false
            // before Initialize or the first read of either well list, since both lists are cached
            // on that read.
            IsFilterEmptyWell = true;
        }

        public void Initialize()
        {
            if (this._initialized == true)
            {
                return;
            }

            // Column visibility is set before any rows exist. It depends only on WellTableKind and
            // the conclusion file.
            showHiddenCols();
            initDataSource();

            if (IsForAnalysis == true)
            {
                // For analysis kinds, the plate-only rows loaded by initDataSource are replaced
                // with rows carrying results.
                setAnalysisData();
            }

            if (IsForMelt == true)
            {
                initMeltTableColumns();
                // Must follow the row build, because the visible peak column count comes from the
                // rows now in WellInfos.
                resetMeltTableColumns();
            }

            this._initialized = true;
            // Snapshot of all rows taken after they are complete. Paging reads from this copy
            // because UpdateView empties WellInfos itself.
            this._allRows = this.WellInfos.ToArray();
        }

        /// <summary>
        /// Requires Initialize first, since _allRows is set there, and index + count must not
        /// exceed GetTotalCount(). For example, index 20 and count 10 show rows 20 through 29. Melt
        /// column visibility is not recalculated for the new page.
        /// </summary>
        public void UpdateView(int index,int count)
        {
            this.WellInfos.Clear();
            for(int i=0;i< count;i++)
            {
                this.WellInfos.Add(this._allRows[index + i]);
            }
        }

        public int GetTotalCount()
        {
            return this._allRows.Length;
        }

        public double GetHeaderHeight()
        {
            return 20;
        }

        private void setAnalysisData()
        {
            createWellTables();
        }

        private void createWellTables()
        {
            // WellViewModelList is null only when ExperimentViewModel was never set. In that case
            // the rows from initDataSource stay unchanged.
            if (WellInfos == null || WellViewModelList == null)
            { 
                return; 
            }

            WellInfos?.Clear();

            WellInfoViewModel wellInfoViewModel = null;

            foreach (AnalysisResultWellViewModel wellViewModel in this.AnalysisWellViewModelList)
            {
                if (IsForAnalysis == true)
                {
                    // Each well's own row list is reset so repeated builds do not duplicate
                    // entries on the AnalysisResultWellViewModel.
                    if (wellViewModel.WellInfoViewModelList == null)
                    {
                        wellViewModel.WellInfoViewModelList = new List<WellInfoViewModel>();
                    }
                    else
                    {
                        wellViewModel.WellInfoViewModelList.Clear();
                    }
                }

                // A well with targets gets one row per target. A well without targets still gets
                // one row, with a null target.
                if (wellViewModel.WellViewModel.Targets.Count() > 0)
                {
                    foreach (TargetSelectViewModel target in wellViewModel.WellViewModel.Targets)
                    {
                        wellInfoViewModel = this.createWellInfoWithAnalyasisReslut(wellViewModel.WellViewModel, target);
                        this.WellInfos.Add(wellInfoViewModel);

                        if (IsForAnalysis == true)
                        {
                            wellViewModel.WellInfoViewModelList.Add(wellInfoViewModel);
                        }
                    }
                }
                else
                {
                    WellInfoViewModel well = new WellInfoViewModel(wellViewModel.WellViewModel, null);
                    this.WellInfos.Add(well);

                    if (IsForAnalysis == true)
                    {
                        wellViewModel.WellInfoViewModelList.Add(well);
                    }
                }
            }
        }

        private WellInfoViewModel createWellInfoWithAnalyasisReslut(WellViewModel item, TargetSelectViewModel target)
        {
            WellInfoViewModel viewModel = new WellInfoViewModel(item, target);
            if (this.AnalysisResult != null && IsForAnalysis == true)
            {
                // Target channels are 1-based while result channels are 0-based, so channel 1
                // reads channel index 0.
                CtWcResult ctwell = this.AnalysisResult.GetWcResult(item.WellIndex, target.Channel - 1);
                int thresholdWells = this.AnalysisResult.WcResults.Where(w => w.Concentration > 0).Count();
                CtScResult ctstandard = ExperimentViewModel.Experiment.GetCtScResult(ctwell);

                // First() throws InvalidOperationException when no detector has the target's
                // detector name, or when that detector has no assay on this channel.
                Assay assay = ExperimentViewModel.Experiment.Detector_Collection.Where(x => x.Name == target.DetectorViewModel.Detector.Name).First().Assays.Where(x => x.ChannelIndex == target.Channel - 1).First();

                // The default judgement setting is created on first use and stored on the
                // experiment, so later rows and other readers see the same instance.
                if (ExperimentViewModel.Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
                {
                    ExperimentViewModel.Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting
                        = NegativeJudgementHelper.GetDefaultSetting();
                }

                var defaultsetting = ExperimentViewModel.Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting;

                // The conclusion stays empty when the chosen reference value is missing, or when
                // the assay's judgement is neither Default, Ct nor Concentration.
                viewModel.Conclusion = "";
                // An assay's own judgement takes precedence. Default defers to the experiment-wide
                // setting below.
                if (assay.Judgement != NegativeJudgementTargets.Default)
                {
                    if (assay.Judgement == NegativeJudgementTargets.Ct)
                    {
                        if (assay.ReferenceCt.HasValue)
                        {
                            // Ct judgement: a well is positive only when 1 < Ct < reference. With
                            // reference 35, Ct 28.4 is positive, while Ct 36 and Ct 0 (no Ct) are
                            // negative.
                            if (ctwell.Ct < assay.ReferenceCt.GetValueOrDefault() && ctwell.Ct > 1d)
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Positive");
                            }
                            else
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Negative");
                            }
                        }
                    }
                    else if (assay.Judgement == NegativeJudgementTargets.Concentration)
                    {
                        if (assay.ReferenceConcentration.HasValue)
                        {
                            // Concentration judgement is a strict comparison: a concentration
                            // equal to the reference is negative.
                            if (ctwell.Concentration > assay.ReferenceConcentration.GetValueOrDefault())
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Positive");
                            }
                            else
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Negative");
                            }
                        }
                    }
                }
                else
                { 
                    // In the default setting, any judgement other than Ct is treated as a
                    // concentration comparison.
                    if (defaultsetting.Judgement == NegativeJudgementTargets.Ct)
                    {
                        if (defaultsetting.ReferenceCt.HasValue)
                        {
                            if (ctwell.Ct < defaultsetting.ReferenceCt.GetValueOrDefault() && ctwell.Ct > 1d)
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Positive");
                            }
                            else
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Negative");
                            }
                        }
                    }
                    else
                    {
                        if (defaultsetting.ReferenceConcentration.HasValue)
                        {
                            if (ctwell.Concentration > defaultsetting.ReferenceConcentration.GetValueOrDefault())
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Positive");
                            }
                            else
                            {
                                viewModel.Conclusion = I18nHelper.GetMessage("AqResultConclusion.Negative");
                            }
                        }
                    }
                }

                // Replicate statistics come from the well's standard-curve group when one exists.
                // Concentration mean and SD are copied only when this well's own concentration is
                // positive.
                if (ctstandard != null)
                {
                    viewModel.CtMean = ctstandard.CtMean;
                    viewModel.CtSD = ctstandard.CtSD;
                    if (ctwell.Concentration > 0)
                    {
                        viewModel.ConcentrationSD = ctstandard.ConcentrationSD;
                        viewModel.ConcentrationMean = ctstandard.ConcentrationMean;
                    }
                }
                // Ct is shown only when positive, rounded to two places, so 27.456 is shown as
                // "27.46". Otherwise CtValue keeps whatever the constructor gave it.
                if (ctwell.Ct > 0)
                {
                    viewModel.CtValue = Math.Round(ctwell.Ct, 2).ToString();
                }
                string concentration = "";
                // A zero concentration is shown as an empty cell instead of a formatted 0.
                if (ctwell.Concentration != 0)
                {
                    concentration = ConcentrationHelper.Format(ctwell.Concentration);
                }
                viewModel.QuantityAnalysis = concentration;

                // Melt tables also fill the per-row peak lists that the generated temperature and
                // derivative columns bind to.
                if (IsForMelt == true)
                {
                    this.setMeltResultcreateWellInfoWithAnalyasisReslut(viewModel, item, target);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Melt mode hides Ct and concentration columns and shows the peak count. Plate mode shows
        /// only the standard concentration column among these.
        /// </summary>
        private void showHiddenCols()
        {
            // Ct and concentration columns show only for analysis tables that are not melt
            // results.
            System.Windows.Visibility analysisVisibility = IsForAnalysis && !IsForMelt ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.dgwellInfo.Columns[CtIndex].Visibility = analysisVisibility;
            this.dgwellInfo.Columns[CtMeanIndex].Visibility = analysisVisibility;
            this.dgwellInfo.Columns[CtSdIndex].Visibility = analysisVisibility;
            this.dgwellInfo.Columns[ConcentrationIndex].Visibility = analysisVisibility;
            this.dgwellInfo.Columns[ConcentrationMeanIndex].Visibility = analysisVisibility;
            this.dgwellInfo.Columns[ConcentrationSdIndex].Visibility = analysisVisibility;
            // When the conclusion file is present, the SD columns are hidden even for analysis
            // tables.
            if (IsOutputConclusion)
            {
                this.dgwellInfo.Columns[CtSdIndex].Visibility = Visibility.Collapsed;
                this.dgwellInfo.Columns[ConcentrationSdIndex].Visibility = Visibility.Collapsed;
            }

            // Conclusion values are computed for every analysis row, but the column shows only for
            // non-melt analysis tables with the conclusion file present.
            System.Windows.Visibility conclusionVisibility = IsForAnalysis && !IsForMelt && IsOutputConclusion ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.dgwellInfo.Columns[ConclusionIndex].Visibility = conclusionVisibility;

            System.Windows.Visibility peakCountVisibility = IsForMelt ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.dgwellInfo.Columns[ValidPeakCountIndex].Visibility = peakCountVisibility;


            // Standard concentration is visible only when the table is not for analysis, that is,
            // for the plate kind.
            this.dgwellInfo.Columns[StdConcentrationIndex].Visibility = !IsForAnalysis ? Visibility.Visible : Visibility.Collapsed;
        }

        private void initDataSource()
        {
            PlateViewModel wells = ExperimentViewModel.PlateSettingViewModel.Wells;
            // Initial rows come straight from the plate wells under the same empty-well filter.
            // For analysis kinds, createWellTables clears and rebuilds them. Binding the grid to
            // this collection is what lets UpdateView page by changing its contents.
            WellInfos = new WellInfos(wells, IsFilterEmptyWell);
            this.dgwellInfo.ItemsSource = WellInfos;
        }

        /// <summary>
        /// Every row built by Initialize, in grid order. It is null until Initialize runs, so
        /// GetTotalCount and UpdateView must come after it.
        /// </summary>
        private WellInfoViewModel[] _allRows;
    }
}
