/*
 * Lets the user set the order of an experiment's samples and choose a horizontal or vertical
 * arrangement, then returns both as a SampleArrangeResult. Setting ExperimentViewModel fills the
 * grid's backing collection and labels each row by DisplayColumn, so DisplayColumn has to be set
 * first. Header sorting and drag-and-drop both reorder that backing collection itself rather than
 * leaving a sort on the view. As a result, OK reads the final order straight from the collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using GongSolutions.Wpf.DragDrop;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using DataGridSortingEventArgs = Microsoft.Windows.Controls.DataGridSortingEventArgs;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class SampleSetup_W : Window
    {
        private const int DisplaColumnIndex = 1; // 显示列在gridview中的位置
        private string displayColumn = KnownColumns.SampleName;
        private ObservableCollection<SampleSelectViewModel> sampleSource = new ObservableCollection<SampleSelectViewModel>();
        private ExperimentViewModel _experimentViewModel;
        private ICollectionView view;
        /// <summary>
        /// Holds the direction of the last sort; because it starts at Ascending, the first header
        /// click sorts descending.
        /// </summary>
        private ListSortDirection? currentListSortDirection = ListSortDirection.Ascending;

        public SampleArrangeResult SampleSetupContext { get; private set; }

        public string DisplayColumn
        {
            get { return displayColumn; }
            set { displayColumn = value; }
        }

        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set
            {
                _experimentViewModel = value;
                // Each assignment adds the new experiment's samples to the grid source.
                initSampleDataSource();
            }
        }

        private IEnumerable<ColumnDef> SampleColumns => ExperimentViewModel.Experiment.ColumnSetting.GetSampleColumns();

        public SampleSetup_W()
        {
            InitializeComponent();
            rdbHor.IsChecked = true;
        }

        // 源数据集装载
        private void initSampleDataSource()
        {
            // An unknown DisplayColumn falls back to the sample name column, which must exist or
            // First throws.
            var displayColumnDefine = SampleColumns.FirstOrDefault(s => s.Name == DisplayColumn);
            if (displayColumnDefine == null)
            {
                DisplayColumn = KnownColumns.SampleName;
                displayColumnDefine = SampleColumns.First(s => s.Name == KnownColumns.SampleName);
            }

            dgSamples.Columns[DisplaColumnIndex].Header = displayColumnDefine.GetLocalizedName(null);

            foreach (var sample in ExperimentViewModel.SampleInfoViewModel.Samples)
            {
                var viewitem = new SampleSelectViewModel(sample);
                viewitem.DisplayName = sample.Sample.Get(DisplayColumn);

                sampleSource.Add(viewitem);
            }

            dgSamples.ItemsSource = sampleSource;
            view = CollectionViewSource.GetDefaultView(this.dgSamples.ItemsSource);
            // Reordering by drag goes through SampleDraghandler instead of the library's default
            // drop handler.
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(dgSamples, new SampleDraghandler(dgSamples));
        }

        // 提交
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var result = new SampleArrangeResult();
            if (rdbHor.IsChecked == true)
            {
                result.ArrangeType = ArrangeType.Horizontal;
            }
            else
            {
                result.ArrangeType = ArrangeType.Vertical;
            }
            // The list follows sampleSource's current order, which sorting and dragging have
            // already rewritten, so the dialog returns the order the grid shows.
            result.SampleList = sampleSource.Select(ss => ss.SampleId).ToList();

            SampleSetupContext = result;
            DialogResult = true;
        }

        /// <summary>
        /// Enumerating the view yields items in its current sort order, which turns an active
        /// SortDescription into a concrete list.
        /// </summary>
        private List<SampleSelectViewModel> getResultList()
        {
            var viewcollection = new List<SampleSelectViewModel>();
            var iter = view.GetEnumerator();
            iter.Reset();

            while (iter.MoveNext())
            {
                viewcollection.Add(iter.Current as SampleSelectViewModel);
            }

            return viewcollection;
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        // 重新按照界面显示的顺序，构建源数据集
        private void resetAsSortOrder()
        {
            var viewcollection = getResultList();

            // The snapshot is taken before Clear because clearing the source also empties the view
            // being enumerated.
            sampleSource.Clear();
            foreach (var sample in viewcollection)
            {
                sampleSource.Add(sample);
            }
        }

        // 获取下一次点击排序时应采用的排序方式
        private ListSortDirection? getNextListSortDirection()
        {
            // Alternates on each call: Descending becomes Ascending and anything else becomes
            // Descending.
            if (currentListSortDirection == ListSortDirection.Descending)
            {
                currentListSortDirection = ListSortDirection.Ascending;
            }
            else
            {
                currentListSortDirection = ListSortDirection.Descending;
            }

            return currentListSortDirection;
        }

        private void dgSamples_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorts only by SampleId, whichever column header was clicked, and marks the event
            // handled so the grid's own sort is skipped.
            view.SortDescriptions.Clear();
            var sortdir = getNextListSortDirection();
            if (sortdir != null)
            {
                view.SortDescriptions.Add(new SortDescription(nameof(SampleSelectViewModel.SampleId), sortdir.Value));
            }

            // The sort is applied, copied into sampleSource's order and then removed, so later
            // drags move items in an unsorted view and the stored order is what remains.
            resetAsSortOrder();
            view.SortDescriptions.Clear();

            e.Handled = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove lets the custom title bar move the window while the left button is
                // held.
                DragMove();
            }
        }
    }
}
