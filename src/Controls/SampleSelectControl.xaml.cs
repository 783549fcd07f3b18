using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The experiment's samples to put on the selected wells, each shown by its ID and its value
    /// in DisplayCol. A tick by the user (allowed by CheckCanSelect) is told through Sample_Checked
    /// with the sample in CheckSample; SetSampleCheckStatus ticks without telling.
    /// </summary>
    public partial class SampleSelectControl : UserControl
    {
        private ExperimentViewModel experimentViewModel;
        private string displayCol;

        public SampleSelectControl()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Sample_Checked;

        public Func<SampleSelectViewModel, bool> CheckCanSelect { get; set; }

        public SampleSelectViewModel CheckSample { get; private set; }

        public ObservableCollection<SampleSelectViewModel> SampleList { get; private set; } = new ObservableCollection<SampleSelectViewModel>();

        public bool IsSampleEnabled
        {
            get { return lbSamples.IsEnabled; }
            set { lbSamples.IsEnabled = value; }
        }

        /// <summary>The sample column shown beside the ID.</summary>
        public string DisplayCol
        {
            get { return displayCol; }
            set { displayCol = value; SetDisplayNames(); }
        }

        /// <summary>Lists the experiment's samples, and again whenever samples are added or removed.</summary>
        public void InitDataBind(ExperimentViewModel evm)
        {
            if (experimentViewModel != null)
            {
                experimentViewModel.SampleInfoViewModel.Samples.CollectionChanged -= Samples_CollectionChanged;
            }
            experimentViewModel = evm;
            evm.SampleInfoViewModel.Samples.CollectionChanged += Samples_CollectionChanged;
            Samples_CollectionChanged(null, null);
        }

        public void SetSampleCheckStatus(SampleSelectViewModel sample, bool isChecked)
        {
            sample.IsChecked = isChecked;
        }

        private void Samples_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var checkedIds = SampleList.Where(s => s.IsChecked == true).Select(s => s.SampleId).ToList();
            SampleList = new ObservableCollection<SampleSelectViewModel>(experimentViewModel.SampleInfoViewModel.Samples.Select(s => new SampleSelectViewModel(s)
            {
                IsChecked = checkedIds.Contains(s.SampleId)
            }));
            SetDisplayNames();
            lbSamples.ItemsSource = SampleList;
        }

        /// <summary>"S01 (Alice)": the ID, and the value of DisplayCol when it has one.</summary>
        private void SetDisplayNames()
        {
            var column = experimentViewModel?.Experiment.ColumnSetting.GetSampleColumns().FirstOrDefault(c => c.Name == displayCol);
            foreach (var item in SampleList)
            {
                var value = column == null || column.Name == KnownColumns.SampleId ? "" : column.Format(item.Sample.Sample.Get(column.Name));
                item.DisplayName = value.Length == 0 ? item.SampleId : item.SampleId + " (" + value + ")";
            }
        }

        /// <summary>Sample values may have been edited on the sample page meanwhile.</summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            SetDisplayNames();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var sample = (SampleSelectViewModel)((CheckBox)sender).DataContext;
            if (sample.IsChecked == true && CheckCanSelect != null && !CheckCanSelect(sample))
            {
                sample.IsChecked = false;
                return;
            }
            CheckSample = sample;
            Sample_Checked?.Invoke(this, e);
        }
    }
}
