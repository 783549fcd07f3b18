/*
 * Lists per-well SNP results in a paged DataGrid. Setting ExperimentViewModel on an SNP experiment
 * shows either the Ct or the fluorescence allele columns, chosen by the first detector setting's
 * data kind. It then builds one SNPWellInfoViewModel per listed well and copies them into
 * _allItems. Through IReportPagingControl, GetTotalCount reports the size of that copy, and
 * UpdateView(index, count) refills the bound collection with a slice of it. The well list is built
 * once and cached.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportSnpAnalysisResultTableControl.xaml
    /// </summary>
    public partial class ReportSnpAnalysisResultTableControl : UserControl, IReportPagingControl
    {

        /// <summary>
        /// Positions of the allele columns in dgSnpWellInfo; setInfoPanelVisibility indexes Columns
        /// with these, so they must match the grid's column order.
        /// </summary>
        private int colAllele1CtIndex = 9;
        private int colAllele1FluorescenceIndex = 10;
        private int colAllele2CtIndex = 11;
        private int colAllele2FluorescenceIndex = 12;

        /// <summary>
        /// Null until AnalysisWellViewModelList is first read; after that the same list is returned
        /// even if IsFilterEmptyWell changes.
        /// </summary>
        private List<AnalysisResultWellViewModel> cachedAnalysisWellViewModelList = null;
        public bool IsFilterEmptyWell { get; set; }
        public ReportSnpAnalysisResultTableControl()
        {
            InitializeComponent();
            // Wells with no tasks are left out by default.
            this.IsFilterEmptyWell = true;
        }

        public bool IsSNP
        {
            get
            {
                return this.ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP;
            }
        }
        public List<AnalysisResultWellViewModel> AnalysisWellViewModelList
        {
            get
            {
                if (cachedAnalysisWellViewModelList == null)
                {
                    MyPlateViewModel myPlate = new MyPlateViewModel(ExperimentViewModel.PlateSettingViewModel.Wells);
                    cachedAnalysisWellViewModelList = new List<AnalysisResultWellViewModel>();
                    foreach (var myRow in myPlate)
                    {
                        foreach (AnalysisResultWellViewModel well in myRow.RowWells)
                        {
                            // A well is skipped only when filtering is on and it has no tasks;
                            // with filtering off, every well is kept.
                            if (!(IsFilterEmptyWell && well.WellViewModel.Well.Tasks.Count <= 0))
                            {
                                cachedAnalysisWellViewModelList.Add(well);
                            }

                        }
                    }
                }
                return cachedAnalysisWellViewModelList;

            }
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            this.dgSnpWellInfo.MinWidth = minWidth;
        }
        /// <summary>
        /// Shows items index to index + count − 1 of the full set, for example 20 to 29 for index
        /// 20 and count 10; index + count must not exceed GetTotalCount.
        /// </summary>
        public void UpdateView(int index, int count)
        {
            this.SNPWellInfoList.Clear();
            for (int i = 0; i < count; i++)
            {
                this.SNPWellInfoList.Add(this._allItems[index + i]);
            }
        }
        public int GetTotalCount()
        {
            return this._allItems.Length;
        }
        public double GetHeaderHeight()
        {
            return 20;
        }


        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set
            {
                _experimentViewModel = value;
                // For non-SNP experiments the grid and _allItems keep their previous content.
                if (IsSNP)
                {
                    SetSnpAnalysisResult();
                }
            }
        }
        private AnalysisInfo AnalysisInfo
        {
            get
            {
                return this.ExperimentViewModel.Experiment.Analysis;
            }
        }

        private bool isAnalyaisCt
        {
            get
            {
                // Only the first detector setting decides whether the Ct or the fluorescence
                // columns are shown.
                return this.AnalysisInfo.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.RealTimeCt;
            }
        }

        private bool isAnalyaisFluorescence
        {
            get
            {
                return this.AnalysisInfo.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.EndPointFluorescence;
            }
        }



        private ObservableCollection<SNPWellInfoViewModel> SNPWellInfoList = new ObservableCollection<SNPWellInfoViewModel>();
        public void SetSnpAnalysisResult()
        {
            setInfoPanelVisibility();
            setSnpWellInfoItemsSource();
            // The copy must be taken after the list is filled, because UpdateView later clears
            // SNPWellInfoList and refills it from this array.
            this._allItems = this.SNPWellInfoList.ToArray();
        }
        private void setInfoPanelVisibility()
        {
            // When the data kind is neither Ct nor fluorescence, column visibility is left as it
            // was.
            if (this.isAnalyaisCt)
            {
                this.dgSnpWellInfo.Columns[this.colAllele1CtIndex].Visibility = System.Windows.Visibility.Visible;
                this.dgSnpWellInfo.Columns[this.colAllele2CtIndex].Visibility = System.Windows.Visibility.Visible;
                this.dgSnpWellInfo.Columns[this.colAllele1FluorescenceIndex].Visibility = System.Windows.Visibility.Hidden;
                this.dgSnpWellInfo.Columns[this.colAllele2FluorescenceIndex].Visibility = System.Windows.Visibility.Hidden;
            }
            else if (this.isAnalyaisFluorescence)
            {
                this.dgSnpWellInfo.Columns[this.colAllele1CtIndex].Visibility = System.Windows.Visibility.Hidden;
                this.dgSnpWellInfo.Columns[this.colAllele2CtIndex].Visibility = System.Windows.Visibility.Hidden;
                this.dgSnpWellInfo.Columns[this.colAllele1FluorescenceIndex].Visibility = System.Windows.Visibility.Visible;
                this.dgSnpWellInfo.Columns[this.colAllele2FluorescenceIndex].Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void setSnpWellInfoItemsSource()
        {
            this.SNPWellInfoList.Clear();
            foreach (AnalysisResultWellViewModel analysisWell in AnalysisWellViewModelList)
            {
                SNPWellInfoViewModel item = new SNPWellInfoViewModel(analysisWell.WellViewModel, this.AnalysisInfo);
                this.SNPWellInfoList.Add(item);
            }
            // The grid is bound to this same collection instance, so page changes made by
            // UpdateView appear without rebinding.
            this.dgSnpWellInfo.ItemsSource = this.SNPWellInfoList;

        }

        /// <summary>
        /// Empty at first, so GetTotalCount returns 0 until an SNP experiment is set.
        /// </summary>
        private SNPWellInfoViewModel[] _allItems = new SNPWellInfoViewModel[0];
    }
}
