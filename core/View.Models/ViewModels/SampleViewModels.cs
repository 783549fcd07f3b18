/*
 * Keeps an experiment's samples in three synchronized shapes: a list of wrappers, a DataTable of
 * cell wrappers, and per-column auto-complete values. SampleInfoViewModel subscribes to the list's
 * CollectionChanged event and to each wrapper's PropertyChanged event. Every add, remove or sample
 * replacement therefore updates the wrapper-to-row map and then rewrites the experiment's
 * collection from the list. The auto-complete dictionary is built only when first read, and is
 * refreshed after that on table rebuilds and cell edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// Wraps one Sample so the list can notice when it is swapped. Wrappers, not samples, are the
    /// keys of SampleInfoViewModel's row map, so the wrapper's identity is what ties a row to its
    /// list entry.
    /// </summary>
    public class SampleViewModel : ViewModelBase
    {
        private Sample sample;

        public SampleViewModel(Sample sample)
        {
            this.sample = sample;
        }

        /// <summary>Replacing the sample (an import overwriting it) keeps this view model, and so the wells that hold it.</summary>
        public Sample Sample
        {
            get { return sample; }
            set
            {
                // Set returns true only when it stored a different value. SampleId has no field of
                // its own and is derived from the sample, so it is announced only then.
                if (Set(ref sample, value))
                {
                    OnPropertyChanged(nameof(SampleId));
                }
            }
        }

        /// <summary>
        /// Null when no sample is held.
        /// </summary>
        public string SampleId => sample?.SampleId;
    }

    /// <summary>A sample in a pick list.</summary>
    public class SampleSelectViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts false rather than null.
        /// </summary>
        private bool? isChecked = false;
        private string displayName;

        public SampleSelectViewModel(SampleViewModel sample)
        {
            Sample = sample;
        }

        public SampleViewModel Sample { get; private set; }
        /// <summary>
        /// Reads through the wrapper, so it follows a replaced sample. It throws if the constructor
        /// was given a null wrapper.
        /// </summary>
        public string SampleId => Sample.SampleId;

        public bool? IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { Set(ref displayName, value); }
        }
    }

    /// <summary>
    /// The experiment's samples: the list the pages edit, the table the grid shows (one row per
    /// sample, one EditableSampleCellWrap per column) and the auto-complete entries. Adding,
    /// removing or replacing a sample updates the table and the experiment's Sample_Collection.
    /// </summary>
    public class SampleInfoViewModel : ViewModelBase
    {
        private readonly Experiment experiment;
        /// <summary>
        /// Maps each wrapper to its row. It is cleared and refilled together with the table, and
        /// looked up when a wrapper leaves the list or changes its sample.
        /// </summary>
        private readonly Dictionary<SampleViewModel, DataRow> rows = new Dictionary<SampleViewModel, DataRow>();
        /// <summary>
        /// Stays null until ComboxItemDic is first read. The refresh calls elsewhere check it, so
        /// they never build the dictionary themselves.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> comboxItemDic;

        public SampleInfoViewModel(Experiment experiment)
        {
            this.experiment = experiment;
            // Each wrapper is subscribed before CollectionChanged is hooked and LoadTable runs, so
            // the initial rows are built without a write back to the experiment.
            Samples = new ObservableCollection<SampleViewModel>(experiment.Sample_Collection.Select(s => new SampleViewModel(s)));
            foreach (var vm in Samples)
            {
                vm.PropertyChanged += Sample_PropertyChanged;
            }
            Samples.CollectionChanged += Samples_CollectionChanged;
            LoadTable();
        }

        public event EventHandler OnSetupOptionsImported;

        public ObservableCollection<SampleViewModel> Samples { get; private set; }

        public DataTable SampleTable { get; } = new DataTable("Samples");

        /// <summary>Per auto-complete column (user setting), the values the samples hold in it.</summary>
        public Dictionary<string, ObservableCollection<string>> ComboxItemDic
        {
            get
            {
                // The field is assigned before the refresh runs. The refresh reads ComboxItemDic
                // again and gets this dictionary instead of recursing.
                if (comboxItemDic == null)
                {
                    comboxItemDic = new Dictionary<string, ObservableCollection<string>>();
                    ForceRefreshCmbItemsSource();
                }
                return comboxItemDic;
            }
        }

        public DataRow GetRowWithId(string sampleId)
        {
            // Linear search by SampleId; returns null when no wrapper has that id.
            return rows.Where(r => r.Key.SampleId == sampleId).Select(r => r.Value).FirstOrDefault();
        }

        /// <summary>Reloads the auto-complete columns and their values; lists of kept columns stay the same objects.</summary>
        public void ForceRefreshCmbItemsSource()
        {
            var dic = ComboxItemDic;
            var names = SelectableColumnHelper.Load().Select(c => c.ColumnName).ToList();
            // ToList copies the stale keys first, because removing from a dictionary while
            // enumerating its keys would throw.
            foreach (var gone in dic.Keys.Except(names).ToList())
            {
                dic.Remove(gone);
            }
            foreach (var name in names)
            {
                ObservableCollection<string> items;
                if (!dic.TryGetValue(name, out items))
                {
                    // Existing lists are kept and only appended to, so bound combo boxes keep
                    // their source. A value that no sample holds any more stays in its list until
                    // the column is dropped.
                    dic[name] = items = new ObservableCollection<string>();
                }
                var column = experiment.ColumnSetting.GetSampleColumns().FirstOrDefault(c => c.Name == name);
                if (column == null)
                {
                    // A setting column absent from the column setting gets an empty list, or keeps
                    // its old values.
                    continue;
                }
                // Values are formatted, then empty text and values already listed are skipped.
                // Example: for samples holding "A", "A" and "", with "B" already listed, only one
                // "A" is added.
                foreach (var text in Samples.Select(s => column.Format(s.Sample.Get(name))).Where(t => t != "" && !items.Contains(t)).Distinct().ToList())
                {
                    items.Add(text);
                }
            }
        }

        /// <summary>Writes the list into the experiment's Sample_Collection, in its order.</summary>
        public void SaveViewDataToExperiment()
        {
            // Clearing and refilling in place keeps the same collection object that the experiment
            // holds.
            experiment.Sample_Collection.Clear();
            experiment.Sample_Collection.AddRange(Samples.Select(s => s.Sample));
        }

        /// <summary>Rebuilds the table from the list (and the columns from the column setting).</summary>
        public void UpdateView()
        {
            LoadTable();
            if (comboxItemDic != null)
            {
                ForceRefreshCmbItemsSource();
            }
        }

        /// <summary>Reloads the list from the experiment's samples and tells the page to rebind.</summary>
        public void Reload()
        {
            // Unhooked during the rebuild. With the handler attached, Clear would raise Reset and
            // SaveViewDataToExperiment would empty Sample_Collection before the loop below reads
            // it. Each Add would also add a row and rewrite the collection.
            Samples.CollectionChanged -= Samples_CollectionChanged;
            Samples.Clear();
            foreach (var sample in experiment.Sample_Collection)
            {
                var vm = new SampleViewModel(sample);
                vm.PropertyChanged += Sample_PropertyChanged;
                Samples.Add(vm);
            }
            // UpdateView then rebuilds all the rows at once.
            Samples.CollectionChanged += Samples_CollectionChanged;
            UpdateView();
            OnSetupOptionsImported?.Invoke(this, EventArgs.Empty);
        }

        private void LoadTable()
        {
            // Rows and the map are cleared together, so no map entry points at a removed row.
            SampleTable.Rows.Clear();
            rows.Clear();
            var columns = experiment.ColumnSetting.GetSampleColumns().ToList();
            // Columns are only added, never removed, and typed as object because each cell holds
            // an EditableSampleCellWrap. A column dropped from the setting stays in the table and
            // is empty in new rows.
            foreach (var column in columns.Where(c => !SampleTable.Columns.Contains(c.Name)))
            {
                SampleTable.Columns.Add(column.Name, typeof(object));
            }
            foreach (var vm in Samples)
            {
                AddRow(vm);
            }
        }

        private void AddRow(SampleViewModel vm)
        {
            var row = SampleTable.NewRow();
            FillRow(row, vm.Sample);
            SampleTable.Rows.Add(row);
            // Keyed by wrapper, so two wrappers holding the same sample get separate rows.
            rows[vm] = row;
        }

        private void FillRow(DataRow row, Sample sample)
        {
            foreach (var column in experiment.ColumnSetting.GetSampleColumns())
            {
                // Each call makes fresh cell wrappers, so refilling a row replaces its cells
                // rather than updating them.
                var cell = new EditableSampleCellWrap(sample, column);
                cell.PropertyChanged += Cell_PropertyChanged;
                row[column.Name] = cell;
            }
        }

        private void Cell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any cell change refreshes the auto-complete lists once they exist.
            if (comboxItemDic != null)
            {
                ForceRefreshCmbItemsSource();
            }
        }

        private void Samples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset carries no OldItems, so the rows are rebuilt from the list as it now stands.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                LoadTable();
            }
            // Replace and Move fill both OldItems and NewItems. The old row is removed and a new
            // row is appended at the end of the table, so table order can differ from list order.
            foreach (SampleViewModel vm in e.OldItems ?? new SampleViewModel[0])
            {
                vm.PropertyChanged -= Sample_PropertyChanged;
                DataRow row;
                if (rows.TryGetValue(vm, out row))
                {
                    SampleTable.Rows.Remove(row);
                    rows.Remove(vm);
                }
            }
            foreach (SampleViewModel vm in e.NewItems ?? new SampleViewModel[0])
            {
                vm.PropertyChanged += Sample_PropertyChanged;
                AddRow(vm);
            }
            // Every change, Move included, rewrites the experiment's collection in list order.
            SaveViewDataToExperiment();
        }

        private void Sample_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataRow row;
            // Only a replaced sample matters here. The row is refilled in place and keeps its
            // position.
            if (e.PropertyName == nameof(SampleViewModel.Sample) && rows.TryGetValue((SampleViewModel)sender, out row))
            {
                FillRow(row, ((SampleViewModel)sender).Sample);
                SaveViewDataToExperiment();
            }
        }
    }
}
