using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The target choice above a graph: all targets, then per target its assays (a target with
    /// several assays also as a whole). A choice by the user raises OnTargetSelectChanged, then
    /// OnTargetItemChanged with the chosen target (null for all) and assay's dye name (null for a
    /// whole target).
    /// </summary>
    public partial class GraphPageTargetSelectControl : UserControl
    {
        private Experiment experiment;
        private bool reloading;

        public GraphPageTargetSelectControl()
        {
            InitializeComponent();
            txtTarget.Text = I18nHelper.GetMessage("Graph.TargetLabel");
        }

        public event Action<TargetSelectItem> OnTargetSelectChanged;

        public event Action<DetectorViewModel, string> OnTargetItemChanged;

        /// <summary>
        /// Setting it lists the experiment's targets and keeps the choice of the same text (else
        /// all targets); it raises no event, the caller redraws.
        /// </summary>
        public Experiment Experiment
        {
            get { return experiment; }
            set
            {
                experiment = value;
                Reload();
            }
        }

        public TargetSelectItem SelectedItem
        {
            get { return cmbTarget.SelectedItem as TargetSelectItem; }
        }

        private void Reload()
        {
            string previous = SelectedItem?.Text;
            var items = new List<TargetSelectItem>();
            if (experiment != null)
            {
                items.Add(new TargetSelectItem(experiment.Detector_Collection));
                foreach (Detector detector in experiment.Detector_Collection)
                {
                    if (detector.Assays.Count > 1)
                    {
                        items.Add(new TargetSelectItem(detector));
                    }
                    items.AddRange(detector.Assays.Select(a => new TargetSelectItem(a)));
                }
            }
            reloading = true;
            try
            {
                cmbTarget.ItemsSource = items;
                cmbTarget.SelectedItem = items.FirstOrDefault(i => i.Text == previous) ?? items.FirstOrDefault();
            }
            finally
            {
                reloading = false;
            }
        }

        private void cmbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (reloading)
            {
                return;
            }
            TargetSelectItem item = SelectedItem;
            OnTargetSelectChanged?.Invoke(item);
            Detector detector = item?.Detector ?? item?.Assay?.Detector;
            DetectorViewModel target = detector == null ? null : new DetectorViewModel(detector, experiment);
            OnTargetItemChanged?.Invoke(target, item?.Assay?.DyeName);
        }
    }
}
