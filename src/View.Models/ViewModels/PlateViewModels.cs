/*
 * Builds the plate page's view models over the experiment's Plate and Wells. PlateSettingViewModel
 * owns a PlateViewModel, which slices the plate's flat well list into rows of WellViewModels and
 * gives each well the sample with its SampleId. A WellViewModel keeps its TargetSelectViewModels
 * in step with Well.Tasks. Any change to its target list, or to a target's task or quantity,
 * rewrites the tasks and reports a plate change to the experiment's AnalysisSettingInfoModel.
 * Sample and omit edits also write through to the Well and report a plate change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using MediaColor = System.Windows.Media.Color;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>The plate page's data.</summary>
    public class PlateSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so that Reload can build a fresh plate from the same experiment.
        /// </summary>
        private readonly ExperimentViewModel experimentViewModel;

        public PlateSettingViewModel(ExperimentViewModel experimentViewModel)
        {
            this.experimentViewModel = experimentViewModel;
            Wells = new PlateViewModel(experimentViewModel);
        }

        public event EventHandler OnSetupOptionsImported;

        public PlateViewModel Wells { get; private set; }

        internal void Reload()
        {
            // The whole plate is replaced rather than updated, so views must rebind to Wells
            // through the notification that follows.
            Wells = new PlateViewModel(experimentViewModel);
            OnPropertyChanged(nameof(Wells));
            OnSetupOptionsImported?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The plate's wells, row by row.</summary>
    public class PlateViewModel : ObservableCollection<RowWellViewModel>
    {
        public PlateViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
            var plateType = Experiment.Plate.PlateType;
            var samples = experimentViewModel.SampleInfoViewModel.Samples;
            // A well whose SampleId is null gets no sample, even if a sample also has a null id.
            var wells = Experiment.Plate.Wells.Select(w => new WellViewModel(w, experimentViewModel,
                samples.FirstOrDefault(s => w.SampleId != null && s.SampleId == w.SampleId))).ToList();
            // The wells are taken as stored in row-major order. On a 12-column plate, row 2 gets
            // list entries 24 to 35. A list shorter than RowCount × ColumnCount leaves the last
            // rows short or empty.
            for (int row = 0; row < plateType.RowCount; row++)
            {
                Add(new RowWellViewModel(row, wells.Skip(row * plateType.ColumnCount).Take(plateType.ColumnCount)));
            }
        }

        public ExperimentViewModel ExperimentViewModel { get; private set; }
        public Experiment Experiment => ExperimentViewModel.Experiment;
        public int RowCount => Experiment.Plate.PlateType.RowCount;
        public int ColumnCount => Experiment.Plate.PlateType.ColumnCount;

        public WellViewModel GetWellByIndex(int wellIndex)
        {
            // This is a linear search over every row. It returns null when no well has the index,
            // for example the index of a clone, which belongs to no row.
            return this.SelectMany(r => r.RowWells).FirstOrDefault(w => w.WellIndex == wellIndex);
        }
    }

    public class RowWellViewModel
    {
        public RowWellViewModel(int rowNumber, IEnumerable<WellViewModel> wells)
        {
            RowNumber = rowNumber;
            RowWells = wells.ToList();
        }

        /// <summary>0-based row.</summary>
        public int RowNumber { get; private set; }
        public List<WellViewModel> RowWells { get; private set; }
    }

    /// <summary>
    /// A well. Its targets and sample write through to the Well: any change of Targets, or of a
    /// target's task or quantity, rewrites Well.Tasks (one DetectorTask per target); the sample
    /// sets Well.SampleId. Each such edit counts as a plate change.
    /// </summary>
    public class WellViewModel : ViewModelBase
    {
        private readonly List<TargetSelectViewModel> tracked = new List<TargetSelectViewModel>();
        private SampleViewModel sample;
        private bool isInclude;

        public WellViewModel(Well well, ExperimentViewModel experimentViewModel, SampleViewModel sample)
        {
            Well = well;
            ExperimentViewModel = experimentViewModel;
            this.sample = sample;
            var rows = experimentViewModel?.BaseInfoViewModel.Detectors;
            var targets = well.Tasks.SelectMany(t => t.AssayTasks).Select(task =>
            {
                // An assay row is matched by reference first and by AreEqual only as a fallback. A
                // task whose assay matches no row is left out of Targets.
                var row = rows?.FirstOrDefault(r => r.Assay == task.Assay) ?? rows?.FirstOrDefault(r => r.Assay.AreEqual(task.Assay));
                return row == null ? null : new TargetSelectViewModel(row) { TaskType = task.TaskType, Quantity = task.KnownConcentration, IsChecked = true, Well = this };
            });
            // Targets is filled and tracked before CollectionChanged is hooked. Building a well
            // therefore neither rewrites its tasks nor reports a plate change.
            Targets = new ObservableCollection<TargetSelectViewModel>(targets.Where(t => t != null));
            Track();
            Targets.CollectionChanged += Targets_CollectionChanged;
        }

        public Well Well { get; private set; }
        public ExperimentViewModel ExperimentViewModel { get; private set; }
        public ObservableCollection<TargetSelectViewModel> Targets { get; private set; }

        public int WellIndex => Well.WellIndex;

        /// <summary>Writes through to Well.Name.</summary>
        public string WellName
        {
            get { return Well.Name; }
            set { Well.Name = value; OnPropertyChanged(nameof(WellName)); }
        }

        /// <summary>0-based row and column of the well.</summary>
        public int RowCount => WellIndex / ColumnCount;
        public int ColCount => WellIndex % ColumnCount;

        public SampleViewModel Sample
        {
            get { return sample; }
            set
            {
                sample = value;
                Well.SampleId = value?.SampleId;
                OnPropertyChanged(nameof(Sample));
                OnPropertyChanged(nameof(SampleId));
                OnPropertyChanged(nameof(SampleName));
                PlateChanged();
            }
        }

        /// <summary>
        /// Falls back to the stored id when no sample view model was matched, so an unmatched id
        /// still shows.
        /// </summary>
        public string SampleId => sample != null ? sample.SampleId : Well.SampleId;
        public string SampleName => sample?.Sample.Get(KnownColumns.SampleName);

        public bool IsOmit
        {
            get { return Well.Omit; }
            set
            {
                Well.Omit = value;
                OnPropertyChanged(nameof(IsOmit));
                PlateChanged();
            }
        }

        public bool IsInclude
        {
            get { return isInclude; }
            set { Set(ref isInclude, value); }
        }

        /// <summary>The well's own curve colour: the sample colour table, taken in well order.</summary>
        public MediaColor WellColor => ColorTables.SampleColors[WellIndex % ColorTables.SampleColors.Length].DrawingColor2MediaColor();

        /// <summary>The target on a 1-based channel; null when there is none.</summary>
        public TargetSelectViewModel GetTargetWithChannel(int channel)
        {
            return Targets.FirstOrDefault(t => t.Channel == channel);
        }

        /// <summary>A copy at another well index, with copies of the targets and the same sample; it belongs to no plate row.</summary>
        public WellViewModel Clone(int wellIndex)
        {
            var well = new Well(wellIndex) { Plate = Well.Plate, GroupIndex = Well.GroupIndex };
            // Outside the plate's range, the name is left as the Well constructor sets it.
            if (Well.Plate != null && wellIndex >= 0 && wellIndex < Well.Plate.PlateType.WellCount)
            {
                well.Name = Well.Plate.GetWellName(wellIndex);
            }
            var clone = new WellViewModel(well, ExperimentViewModel, sample);
            foreach (var target in Targets)
            {
                // The clone starts with no tasks, so each Add goes through
                // Targets_CollectionChanged. It rewrites the clone's tasks and reports a plate
                // change once per target.
                clone.Targets.Add(target.Clone(clone));
            }
            return clone;
        }

        /// <summary>Removes the targets and the sample.</summary>
        public void Clear()
        {
            // The Reset rewrites Well.Tasks to an empty list and reports a change. The Sample
            // setter below reports a second one.
            Targets.Clear();
            Well.GroupIndex = 0;
            Sample = null;
        }

        /// <summary>Rewrites Well.Tasks from Targets.</summary>
        internal void WriteTasks()
        {
            // Targets are grouped by the Detector object. For example, a target with FAM and VIC
            // assays plus a second target with one assay give two DetectorTasks, holding two and
            // one AssayTasks.
            Well.Tasks = Targets.GroupBy(t => t.DetectorViewModel.Detector).Select(g => new DetectorTask
            {
                DetectorName = g.Key.Name,
                AssayTasks = g.Select(t => new AssayTask { Assay = t.DetectorViewModel.Assay, TaskType = t.TaskType, KnownConcentration = t.Quantity }).ToList()
            }).ToList();
        }

        /// <summary>
        /// The column count comes from the experiment's plate type, then from the well's own plate,
        /// then defaults to 12. It needs no experiment, so clones and wells built without one still
        /// work.
        /// </summary>
        private int ColumnCount => ExperimentViewModel?.Experiment.Plate.PlateType?.ColumnCount ?? Well.Plate?.PlateType.ColumnCount ?? 12;

        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Tracking runs first, so added targets are hooked before the tasks are rewritten, and
            // removed ones no longer write to this well.
            Track();
            WriteTasks();
            OnPropertyChanged(nameof(Targets));
            PlateChanged();
        }

        private void Track()
        {
            // All old handlers are removed before the new set is hooked. This keeps a target from
            // being subscribed twice.
            foreach (var target in tracked)
            {
                target.PropertyChanged -= Target_PropertyChanged;
            }
            tracked.Clear();
            tracked.AddRange(Targets);
            foreach (var target in tracked)
            {
                target.PropertyChanged += Target_PropertyChanged;
            }
        }

        private void Target_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only task and quantity reach Well.Tasks. IsChecked and Visible changes are ignored
            // here.
            if (e.PropertyName == nameof(TargetSelectViewModel.TaskType) || e.PropertyName == nameof(TargetSelectViewModel.Quantity))
            {
                WriteTasks();
                PlateChanged();
            }
        }

        private void PlateChanged()
        {
            // A well without an experiment view model reports nothing.
            ExperimentViewModel?.AnalysisSettingInfoModel.PlateChanged();
        }
    }

    /// <summary>
    /// An assay offered for, or placed in, a well: the assay row (DetectorViewModel) with the
    /// well's task and quantity. Names and channel (1-based) come from the row.
    /// </summary>
    public class TargetSelectViewModel : ViewModelBase
    {
        private AssayTaskType taskType;
        private double quantity;
        /// <summary>
        /// A choice list entry starts unchecked. The wells' own targets are set checked when they
        /// are built.
        /// </summary>
        private bool? isChecked = false;
        private bool? visible;

        public TargetSelectViewModel(DetectorDisplayViewModels detectorViewModel)
        {
            DetectorViewModel = detectorViewModel;
            visible = detectorViewModel.Visible;
            // An empty property name tells bindings that every property may have changed. Any
            // change to the assay row therefore refreshes all of this target's derived text.
            detectorViewModel.PropertyChanged += (s, e) => OnPropertyChanged(string.Empty);
        }

        public DetectorDisplayViewModels DetectorViewModel { get; private set; }

        /// <summary>The well the target is placed in; null for a choice list entry.</summary>
        public WellViewModel Well { get; set; }

        public string TargetName => DetectorViewModel.TargetName;
        public string TubeName => DetectorViewModel.TubeName;
        public string AssayName => DetectorViewModel.AssayName;
        public string DyeName => DetectorViewModel.DyeName;
        public string AlleleDspName => DetectorViewModel.AlleleDspName;
        public string DisplayName => TargetName + "-" + DyeName;
        /// <summary>
        /// Assay.ChannelIndex is 0-based, so ChannelIndex 0 gives channel 1.
        /// </summary>
        public int Channel => DetectorViewModel.Assay.ChannelIndex + 1;
        public string TaskName => TaskType.GetEnumText();

        public AssayTaskType TaskType
        {
            get { return taskType; }
            set
            {
                // TaskName is raised only when the task actually changed, as reported by Set.
                if (Set(ref taskType, value))
                {
                    OnPropertyChanged(nameof(TaskName));
                }
            }
        }

        /// <summary>The known quantity of a standard.</summary>
        public double Quantity
        {
            get { return quantity; }
            set { Set(ref quantity, value); }
        }

        public bool? IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        /// <summary>Shown in a choice list; by default only a target's first assay row is.</summary>
        public bool? Visible
        {
            get { return visible; }
            set { Set(ref visible, value); }
        }

        /// <summary>A copy with the same assay, task, quantity and marks, for the given well.</summary>
        public TargetSelectViewModel Clone(WellViewModel well)
        {
            // The copy shares the same assay row object, so later row edits show in both copies.
            return new TargetSelectViewModel(DetectorViewModel)
            {
                TaskType = TaskType,
                Quantity = Quantity,
                IsChecked = IsChecked,
                Visible = Visible,
                Well = well
            };
        }
    }
}
