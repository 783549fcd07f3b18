using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Above a curve graph: which target's curves show (all, a target, an assay) and how the curves
    /// are coloured (by well or by target; for other than run pages also by sample).
    /// </summary>
    public partial class TargetAndCurveColorSelectControl : UserControl
    {
        private Experiment experiment;
        private DetectorViewModels detectors;
        private bool isForRun;

        public TargetAndCurveColorSelectControl()
        {
            InitializeComponent();
            ctrlTarget.OnTargetSelectChanged += item => OnTargetSelectChanged?.Invoke(item);
            FillColorTypes();
        }

        public event Action<TargetSelectItem> OnTargetSelectChanged;

        public event Action<GraphColorDisplayType> OnGraphColorDisplayChanged;

        public TargetSelectItem SelectedItem
        {
            get { return ctrlTarget.SelectedItem; }
        }

        public GraphColorDisplayType SelectedType
        {
            get { return cmbColor.SelectedValue is GraphColorDisplayType ? (GraphColorDisplayType)cmbColor.SelectedValue : GraphColorDisplayType.ByWell; }
            set { cmbColor.SelectedValue = value; }
        }

        /// <summary>A run page colours by well or target only.</summary>
        public bool IsForRun
        {
            get { return isForRun; }
            set
            {
                isForRun = value;
                FillColorTypes();
            }
        }

        public Experiment Experiment
        {
            get { return experiment; }
            set
            {
                experiment = value;
                ReloadTargets();
            }
        }

        /// <summary>The target rows of the setup: when rows come or go, the target list follows.</summary>
        public DetectorViewModels Detectors
        {
            get { return detectors; }
            set
            {
                if (detectors != null)
                {
                    detectors.CollectionChanged -= Detectors_CollectionChanged;
                }
                detectors = value;
                if (detectors != null)
                {
                    detectors.CollectionChanged += Detectors_CollectionChanged;
                }
                ReloadTargets();
            }
        }

        /// <summary>Back to all targets and the first colouring; the changes are raised as by the user.</summary>
        public void InitComboSelectValue()
        {
            ctrlTarget.cmbTarget.SelectedIndex = 0;
            cmbColor.SelectedIndex = 0;
        }

        private void FillColorTypes()
        {
            GraphColorDisplayType selected = SelectedType;
            var types = new List<KeyValuePair<GraphColorDisplayType, string>>
            {
                new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ByWell, I18nHelper.GetMessage("Analysis.Plot.Well")),
                new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.PerTarget, I18nHelper.GetMessage("Analysis.Plot.Target")),
            };
            if (!isForRun)
            {
                types.Add(new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.PerSample, I18nHelper.GetMessage("Analysis.Plot.Sample")));
            }
            cmbColor.ItemsSource = types;
            cmbColor.SelectedValue = selected;
            if (cmbColor.SelectedIndex < 0)
            {
                cmbColor.SelectedIndex = 0;
            }
        }

        /// <summary>Lists the experiment's targets again; a choice that is gone falls back to all targets, which is raised.</summary>
        private void ReloadTargets()
        {
            string before = SelectedItem?.Text;
            ctrlTarget.Experiment = experiment;
            if (before != null && SelectedItem?.Text != before)
            {
                OnTargetSelectChanged?.Invoke(SelectedItem);
            }
        }

        private void Detectors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadTargets();
        }

        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbColor.SelectedIndex >= 0)
            {
                OnGraphColorDisplayChanged?.Invoke(SelectedType);
            }
        }
    }
}
