/*
 * Presents an experiment's targets and assays as flat table rows, one row per assay. Rows of the
 * same detector share one DetectorViewModel. Row edits write straight to the Detector and Assay,
 * filtered by delegates the page injects. Each change to the row collection writes row order back
 * into the experiment's Detector_Collection and recomputes Index and IndexTube, which decide
 * whether a row shows the target name and the tube name. BaseInfoViewModel exposes the
 * experiment's header fields and builds a new row collection on Reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using MediaColor = System.Windows.Media.Color;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>A target (detector) of the experiment; the rows of its assays share it.</summary>
    public class DetectorViewModel : ViewModelBase
    {
        public DetectorViewModel(Detector detector, Experiment experiment)
        {
            Detector = detector;
            Experiment = experiment;
        }

        public Detector Detector { get; private set; }
        public Experiment Experiment { get; private set; }
    }

    /// <summary>
    /// One assay (dye) of a target, as a row of the target table. Edits write to the Detector and
    /// Assay: a name is set only when the validator the page injects accepts it, a rename calls
    /// UpdateDetectorName(old, new), and a new dye moves the assay to the dye's channel and calls
    /// UpdateAssayInfo(assay as it was, assay).
    /// </summary>
    public class DetectorDisplayViewModels : ViewModelBase
    {
        private int index;
        private int indexTube;
        private string alleleDspName;

        public DetectorDisplayViewModels(DetectorViewModel detectorViewModel, Assay assay)
        {
            DetectorViewModel = detectorViewModel;
            Assay = assay;
            // Links the assay to this row's detector, so an assay built elsewhere belongs to the
            // target whose row holds it.
            assay.Detector = detectorViewModel.Detector;
        }

        public DetectorViewModel DetectorViewModel { get; private set; }
        public Detector Detector => DetectorViewModel.Detector;
        public Assay Assay { get; private set; }

        public Func<DetectorDisplayViewModels, string, bool> CheckCanSetTargetName { get; set; }
        public Func<DetectorDisplayViewModels, string, bool> CheckCanSetAssayName { get; set; }
        public Func<DetectorDisplayViewModels, string, bool> CheckCanSetTubeName { get; set; }
        public Action<string, string> UpdateDetectorName { get; set; }
        public Action<Assay, Assay> UpdateAssayInfo { get; set; }

        public string TargetName
        {
            get { return Detector.Name; }
            set
            {
                // An unchanged value returns before the validator runs and raises nothing. A
                // refused value is re-raised inside Accept.
                if (value == Detector.Name || !Accept(CheckCanSetTargetName, value, nameof(TargetName)))
                {
                    return;
                }
                // The old name is read before the assignment so UpdateDetectorName gets both
                // names. Other rows share this Detector but raise no change themselves;
                // FireTargetNameChangedEvent raises it on a given row.
                var old = Detector.Name;
                Detector.Name = value;
                UpdateDetectorName?.Invoke(old, value);
                OnPropertyChanged(nameof(TargetName));
            }
        }

        public string AssayName
        {
            get { return Assay.Name; }
            set
            {
                if (value == Assay.Name || !Accept(CheckCanSetAssayName, value, nameof(AssayName)))
                {
                    return;
                }
                // The copy is taken before the name changes, so UpdateAssayInfo can compare the
                // assay before and after the edit.
                var old = CopyAssay();
                Assay.Name = value;
                UpdateAssayInfo?.Invoke(old, Assay);
                OnPropertyChanged(nameof(AssayName));
            }
        }

        public string TubeName
        {
            get { return Assay.TubeName; }
            set
            {
                if (value == Assay.TubeName || !Accept(CheckCanSetTubeName, value, nameof(TubeName)))
                {
                    return;
                }
                // No update callback runs for a tube change. The PropertyChanged raised next is
                // what makes DetectorViewModels recompute IndexTube.
                Assay.TubeName = value;
                OnPropertyChanged(nameof(TubeName));
            }
        }

        /// <summary>Setting a dye of the experiment's dye table moves the assay to that dye's channel.</summary>
        public string DyeName
        {
            get { return Assay.DyeName; }
            set
            {
                // The dye is looked up by name in the experiment's dye table. An unknown name, or
                // the dye the assay already has, returns without raising a change.
                var dye = DetectorViewModel.Experiment.Dye_Collection.FirstOrDefault(d => d.Name == value);
                if (dye == null || dye.Equals(Assay.Dye))
                {
                    return;
                }
                var old = CopyAssay();
                Assay.Dye = dye;
                UpdateAssayInfo?.Invoke(old, Assay);
                OnPropertyChanged(nameof(DyeName));
            }
        }

        public string Remark
        {
            get { return Detector.Remark; }
            // Remark is stored on the Detector, so it is shared by every row of the target. No
            // validator applies.
            set { Detector.Remark = value; OnPropertyChanged(nameof(Remark)); }
        }

        public MediaColor Color
        {
            get { return Assay.RenderSetting.BackColor.DrawingColor2MediaColor(); }
            set
            {
                // Converts the WPF colour to a System.Drawing colour, keeping alpha, because the
                // assay's RenderSetting stores the drawing type.
                Assay.RenderSetting.BackColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>Position among the target's assays (0 is the row that shows the target name).</summary>
        public int Index
        {
            get { return index; }
            // Visible is computed from Index, so it is raised only when Index actually changes.
            set { if (Set(ref index, value)) OnPropertyChanged(nameof(Visible)); }
        }

        /// <summary>Position among the target's assays in the same tube (0 is the row that shows the tube name).</summary>
        public int IndexTube
        {
            get { return indexTube; }
            set { if (Set(ref indexTube, value)) OnPropertyChanged(nameof(VisibleTube)); }
        }

        public bool Visible => Index == 0;
        public bool VisibleTube => IndexTube == 0;

        /// <summary>The name the assay is shown by (SNP: the allele); the assay name until set.</summary>
        public string AlleleDspName
        {
            // A null field means the name was never set, so the getter falls back to the assay
            // name.
            get { return alleleDspName ?? AssayName; }
            set { Set(ref alleleDspName, value); }
        }

        public void FireTargetNameChangedEvent()
        {
            OnPropertyChanged(nameof(TargetName));
        }

        /// <summary>A refused value raises the property again so the editor shows the old one.</summary>
        private bool Accept(Func<DetectorDisplayViewModels, string, bool> check, string value, string propertyName)
        {
            if (check == null || check(this, value))
            {
                return true;
            }
            OnPropertyChanged(propertyName);
            return false;
        }

        private Assay CopyAssay()
        {
            // The copy shares the Dye and RenderSetting objects with the live assay. Only Name and
            // TubeName are fixed copies.
            return new Assay { Name = Assay.Name, TubeName = Assay.TubeName, Dye = Assay.Dye, Detector = Detector, RenderSetting = Assay.RenderSetting };
        }
    }

    /// <summary>
    /// The experiment's targets as assay rows, target by target. Adding or removing rows rewrites
    /// the experiment's Detector_Collection (targets in row order, each with its rows' assays) and
    /// renumbers Index and IndexTube.
    /// </summary>
    public class DetectorViewModels : ObservableCollection<DetectorDisplayViewModels>
    {
        public DetectorViewModels(Experiment experiment)
        {
            Experiment = experiment;
            // Rows follow the detector order and each detector's assay order. Items.Add skips
            // OnCollectionChanged, so the model is not rewritten here and the handlers are
            // attached in the next loop.
            foreach (var detector in experiment.Detector_Collection)
            {
                var detectorViewModel = new DetectorViewModel(detector, experiment);
                foreach (var assay in detector.Assays)
                {
                    Items.Add(new DetectorDisplayViewModels(detectorViewModel, assay));
                }
            }
            foreach (var row in Items)
            {
                row.PropertyChanged += Row_PropertyChanged;
            }
            Renumber();
        }

        public Experiment Experiment { get; private set; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems may be null, for example on a reset. An empty array then keeps
            // the loops harmless.
            foreach (DetectorDisplayViewModels row in e.OldItems ?? new DetectorDisplayViewModels[0])
            {
                row.PropertyChanged -= Row_PropertyChanged;
            }
            foreach (DetectorDisplayViewModels row in e.NewItems ?? new DetectorDisplayViewModels[0])
            {
                row.PropertyChanged += Row_PropertyChanged;
            }
            // Distinct keeps the order of first appearance, so targets are ordered by their first
            // row. For rows A1, B1, A2, the detectors are [A, B] and A.Assays becomes [A1, A2]. A
            // detector whose last row is gone is not in the list, so it leaves
            // Detector_Collection.
            var detectors = Items.Select(r => r.Detector).Distinct().ToList();
            foreach (var detector in detectors)
            {
                detector.Assays = Items.Where(r => r.Detector == detector).Select(r => r.Assay).ToList();
            }
            Experiment.Detector_Collection.Clear();
            Experiment.Detector_Collection.AddRange(detectors);
            Renumber();
            // The base event is raised last, so its listeners see the model and the indexes
            // already updated.
            base.OnCollectionChanged(e);
        }

        private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a tube change moves a row into another tube group. Other edits leave Index and
            // IndexTube as they are.
            if (e.PropertyName == nameof(DetectorDisplayViewModels.TubeName))
            {
                Renumber();
            }
        }

        private void Renumber()
        {
            foreach (var row in Items)
            {
                // Worked example: rows A/Tube1, A/Tube2, A/Tube1 give Index 0, 1, 2 and IndexTube
                // 0, 0, 1. The second row shows its tube name, and the third row does not.
                var sameTarget = Items.Where(r => r.Detector == row.Detector).ToList();
                row.Index = sameTarget.IndexOf(row);
                row.IndexTube = sameTarget.Where(r => r.TubeName == row.TubeName).ToList().IndexOf(row);
            }
        }
    }

    /// <summary>The experiment's name, user, comment and targets.</summary>
    public class BaseInfoViewModel : ViewModelBase
    {
        private readonly Experiment experiment;

        public BaseInfoViewModel(Experiment experiment)
        {
            this.experiment = experiment;
            Detectors = new DetectorViewModels(experiment);
        }

        public event EventHandler OnSetupOptionsImported;

        public DetectorViewModels Detectors { get; private set; }

        public string ExperimentName
        {
            get { return experiment.Experiment_Property.Name; }
            set { experiment.Experiment_Property.Name = value; OnPropertyChanged(nameof(ExperimentName)); }
        }

        public string UserName
        {
            get { return experiment.Experiment_Property.UserName; }
            set { experiment.Experiment_Property.UserName = value; OnPropertyChanged(nameof(UserName)); }
        }

        public string Comment
        {
            get { return experiment.Experiment_Property.Comment; }
            set { experiment.Experiment_Property.Comment = value; OnPropertyChanged(nameof(Comment)); }
        }

        internal void Reload()
        {
            // A new collection replaces the old one rather than refreshing it. Code still holding
            // the previous instance keeps its old rows, and the Detectors notification tells
            // bindings to read the property again.
            Detectors = new DetectorViewModels(experiment);
            OnPropertyChanged(nameof(Detectors));
            OnSetupOptionsImported?.Invoke(this, EventArgs.Empty);
        }
    }
}
