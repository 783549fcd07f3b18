/*
 * Builds the well table's rows from a plate and keeps them in step with each well's target list,
 * and defines the row and plate-cell view models that bind to it. The constructor walks the
 * plate's rows well by well and adds each well's rows in target order. It then subscribes to that
 * well's Targets, so a later change updates only that well's rows, near where they already sit. A
 * row with a target refills its Quantity text from the target's own changes. A plate cell
 * re-raises any change of its well as a change of its WellViewModel property until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// The well table: one row per well and target, and one row without target for a well that
    /// has none (unless empty wells are filtered out). It follows the wells' Targets and raises
    /// OnTargetAddedOrDelete after it changed rows for them.
    /// </summary>
    public class WellInfos : ObservableCollection<WellInfoViewModel>
    {
        /// <summary>
        /// When true, a well without targets has no row at all, both when the table is built and
        /// after its last target is removed.
        /// </summary>
        private readonly bool filterEmptyWell;

        public WellInfos(PlateViewModel plate, bool filterEmptyWell)
        {
            this.filterEmptyWell = filterEmptyWell;
            // Rows are added in plate order, so each well's rows start out as one block;
            // Targets_CollectionChanged uses that block's first index as its insertion point.
            foreach (var well in plate.SelectMany(r => r.RowWells))
            {
                foreach (var row in RowsOf(well))
                {
                    Add(row);
                }
                // The lambda captures the well, so the handler knows whose rows to update
                // whichever well raised the change.
                well.Targets.CollectionChanged += (s, e) => Targets_CollectionChanged(well, e);
            }
        }

        public event EventHandler OnTargetAddedOrDelete;

        private IEnumerable<WellInfoViewModel> RowsOf(WellViewModel well)
        {
            if (well.Targets.Count > 0)
            {
                // Lazy: the rows are created when the caller enumerates the result.
                return well.Targets.Select(t => new WellInfoViewModel(well, t));
            }
            return filterEmptyWell ? new WellInfoViewModel[0] : new[] { new WellInfoViewModel(well, null) };
        }

        private void Targets_CollectionChanged(WellViewModel well, NotifyCollectionChangedEventArgs e)
        {
            // Snapshot taken before any removal, so both the block start and the targets that
            // already have rows come from the state before the change.
            var old = this.Where(r => r.Well == well).ToList();
            // A well with no rows yet, such as a filtered empty well, gets its new rows appended
            // at the end.
            int at = old.Count > 0 ? IndexOf(old[0]) : Count;
            // Removes the target-less row and any row whose target has left the list; rows of
            // targets still present are kept with their filled result texts.
            foreach (var row in old.Where(r => r.Target == null || !well.Targets.Contains(r.Target)))
            {
                Remove(row);
            }
            foreach (var target in well.Targets.Where(t => !old.Any(r => r.Target == t)))
            {
                // A new target goes to its index in the well's list, offset from the block start,
                // and Math.Min keeps that inside the shrunk table. Example: at = 3, targets [T1,
                // T2, T3], T1 and T2 kept, T3 new → inserted at 3 + 2 = 5.
                Insert(Math.Min(at + well.Targets.IndexOf(target), Count), new WellInfoViewModel(well, target));
            }
            // After the last target goes, an unfiltered well gets its target-less row back at its
            // old position, so it stays in the table.
            if (well.Targets.Count == 0 && !filterEmptyWell && !this.Any(r => r.Well == well))
            {
                Insert(Math.Min(at, Count), new WellInfoViewModel(well, null));
            }
            // Raised once per Targets change, after all rows are updated.
            OnTargetAddedOrDelete?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A row of the well table: a well and one of its targets (or none), with the result texts the pages fill.</summary>
    public class WellInfoViewModel : ViewModelBase
    {
        private TargetSelectViewModel target;
        private int wellNum;
        private string ctValue, quantity, quantityAnalysis, conclusion;
        private double ctMean, ctSD, concentrationMean, concentrationSD;

        public WellInfoViewModel(WellViewModel well, TargetSelectViewModel target)
        {
            Well = well;
            this.target = target;
            // WellIndex is 0-based: WellIndex 0 shows as 1.
            wellNum = well.WellIndex + 1;
            if (target != null)
            {
                // Shows the formatted known quantity only while the target's task type is
                // Standard, otherwise null; it is re-evaluated on every property change of the
                // target, whichever property changed.
                PropertyChangedEventHandler show = (s, e) => Quantity = target.TaskType == AssayTaskType.Standard ? ConcentrationHelper.Format(target.Quantity) : null;
                // Fills Quantity once before any change arrives; the handler ignores both
                // arguments, so null args are fine.
                show(target, null);
                target.PropertyChanged += show;
            }
        }

        public WellViewModel Well { get; private set; }

        public TargetSelectViewModel Target
        {
            get { return target; }
            set { Set(ref target, value); }
        }

        /// <summary>The number shown; the 1-based well number until the table renumbers it.</summary>
        public int WellNum { get { return wellNum; } set { Set(ref wellNum, value); } }

        public string CtValue { get { return ctValue; } set { Set(ref ctValue, value); } }
        public double CtMean { get { return ctMean; } set { Set(ref ctMean, value); } }
        public double CtSD { get { return ctSD; } set { Set(ref ctSD, value); } }

        /// <summary>The known quantity of a standard.</summary>
        public string Quantity { get { return quantity; } set { Set(ref quantity, value); } }

        /// <summary>The computed concentration.</summary>
        public string QuantityAnalysis { get { return quantityAnalysis; } set { Set(ref quantityAnalysis, value); } }
        public double ConcentrationMean { get { return concentrationMean; } set { Set(ref concentrationMean, value); } }
        public double ConcentrationSD { get { return concentrationSD; } set { Set(ref concentrationSD, value); } }
        public string Conclusion { get { return conclusion; } set { Set(ref conclusion, value); } }

        /// <summary>Melt peaks: temperature and derivative texts, peak by peak.</summary>
        public List<string> TemperatureList { get; } = new List<string>();
        public List<string> DerivativeList { get; } = new List<string>();
        /// <summary>
        /// Counts temperatures only; the length of DerivativeList does not enter it.
        /// </summary>
        public int ValidPeakCount => TemperatureList.Count;

        /// <summary>
        /// The lists are filled in place and raise nothing themselves; call this after filling them
        /// so bindings re-read both lists and the count.
        /// </summary>
        public void FireValidPeakCountChanged()
        {
            OnPropertyChanged(nameof(TemperatureList));
            OnPropertyChanged(nameof(DerivativeList));
            OnPropertyChanged(nameof(ValidPeakCount));
        }
    }

    /// <summary>A well as a cell of the plate: the well, what the plate shows it for, and its table rows.</summary>
    public class AnalysisResultWellViewModel : ViewModelBase, IDisposable
    {
        private bool isForAnalysis, isForMelt;
        private List<WellInfoViewModel> wellInfoViewModelList;

        public AnalysisResultWellViewModel(WellViewModel wellViewModel)
        {
            WellViewModel = wellViewModel;
            wellViewModel.PropertyChanged += WellViewModel_PropertyChanged;
        }

        public WellViewModel WellViewModel { get; private set; }

        public bool IsForAnalysis { get { return isForAnalysis; } set { Set(ref isForAnalysis, value); } }
        public bool IsForMelt { get { return isForMelt; } set { Set(ref isForMelt, value); } }

        public List<WellInfoViewModel> WellInfoViewModelList
        {
            get { return wellInfoViewModelList; }
            set { Set(ref wellInfoViewModelList, value); }
        }

        /// <summary>
        /// Removes the constructor's subscription; until then the well's PropertyChanged keeps this
        /// cell reachable.
        /// </summary>
        public void Dispose()
        {
            WellViewModel.PropertyChanged -= WellViewModel_PropertyChanged;
        }

        private void WellViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change of the well, whatever its name, is re-raised as a change of
            // WellViewModel, so bindings through that property refresh.
            OnPropertyChanged(nameof(WellViewModel));
        }
    }
}
