/*
 * Coordinates a mode combo, a value combo and a nested target choice, and mirrors the per-assay
 * thresholds of an AnalysisSetting into holder view models that a text box binds to. Changes made
 * in code go through Silently, which sets the silent flag: the selection handlers still update the
 * UI but raise no events, so only user choices are reported. BindAnalysisSetting must run before
 * any holder exists. UpdateHolder then picks the holder of the single assay the chosen target
 * comes down to, and edits to that holder are written back into the matching assay setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// What the amplification plot shows: a mode (target, sample, task or well; a change raises
    /// OnWellSelectChanged with the mode, its Text being the message Analysis.Plot.&lt;mode&gt;),
    /// then in target mode the target (OnTargetSelectChanged) and its threshold, in sample or task
    /// mode one of sampleIds or tasks (OnSampleSelectChanged / OnTaskSelectChanged, Value being
    /// the text). A threshold typed here, or set on CurrentThresholdHolder, goes into the bound
    /// analysis setting as a manual one and raises OnThresholdChanged and OnAnalysisSettingChanged.
    /// </summary>
    public partial class GraphTargetSelectControl : UserControl
    {
        /// <summary>
        /// The handlers compare modes by reference, so these four instances must be the ones placed
        /// in the combo.
        /// </summary>
        private readonly TargetSelectItem targetMode = Mode("Analysis.Plot.Target");
        private readonly TargetSelectItem sampleMode = Mode("Analysis.Plot.Sample");
        private readonly TargetSelectItem taskMode = Mode("Analysis.Plot.Task");
        private readonly TargetSelectItem wellMode = Mode("Analysis.Plot.Well");
        private ExperimentViewModel experimentViewModel;
        private AnalysisSetting analysisSetting;
        /// <summary>
        /// One holder per assay setting, rebuilt on each bind; the list starts empty, so
        /// UpdateHolder finds no holder before the first bind.
        /// </summary>
        private List<DetectorCtAnalysisSettingViewModel> holders = new List<DetectorCtAnalysisSettingViewModel>();
        /// <summary>
        /// While set, the selection handlers raise no outgoing events.
        /// </summary>
        private bool silent;

        public GraphTargetSelectControl()
        {
            InitializeComponent();
            ctrlTarget.OnTargetSelectChanged += ctrlTarget_OnTargetSelectChanged;
            // Filled silently so construction raises no events; cmbMode_SelectionChanged still
            // runs and sets the visibilities.
            Silently(() => cmbMode.ItemsSource = new[] { targetMode, sampleMode, taskMode, wellMode });
            Silently(() => cmbMode.SelectedItem = targetMode);
            UpdateHolder();
        }

        public event Action<TargetSelectItem> OnTargetSelectChanged;
        public event Action<TargetSelectItem> OnWellSelectChanged;
        public event Action<TargetSelectItem> OnSampleSelectChanged;
        public event Action<TargetSelectItem> OnTaskSelectChanged;
        public event EventHandler<ChangedEventArgs<CtAnalysisSetting>> OnAnalysisSettingChanged;
        public event EventHandler<ChangedEventArgs<double>> OnThresholdChanged;

        /// <summary>The task texts offered in task mode.</summary>
        public List<string> tasks { get; set; } = new List<string>();

        /// <summary>The sample IDs offered in sample mode.</summary>
        public List<string> sampleIds { get; set; } = new List<string>();

        public ExperimentViewModel ExperimentViewModel
        {
            get { return experimentViewModel; }
            set
            {
                experimentViewModel = value;
                // The inner control reloads without raising events, so the holder is updated here
                // by hand.
                ctrlTarget.Experiment = value?.Experiment;
                UpdateHolder();
            }
        }

        /// <summary>The chosen target (the last one chosen in target mode).</summary>
        public TargetSelectItem SelectedItem
        {
            get { return ctrlTarget.SelectedItem; }
        }

        /// <summary>The threshold of the chosen target when it comes down to one assay; else null.</summary>
        public DetectorCtAnalysisSettingViewModel CurrentThresholdHolder { get; private set; }

        /// <summary>Takes the per-assay thresholds of the setting (after each analysis).</summary>
        public void BindAnalysisSetting(AnalysisSetting setting)
        {
            analysisSetting = setting;
            // Handlers are detached before the list is replaced so discarded holders no longer
            // write back.
            holders.ForEach(h => h.PropertyChanged -= Holder_PropertyChanged);
            // The values are copied into new holders; Holder_PropertyChanged writes a changed
            // Threshold back into the matching setting.
            holders = setting.CtSetting.AssaySettings.Select(s => new DetectorCtAnalysisSettingViewModel
            {
                DetectorName = s.DetectorName,
                ChannelIndex = s.ChannelIndex,
                Threshold = s.Threshold,
                AutomaticThreshold = s.AutomaticThreshold,
            }).ToList();
            holders.ForEach(h => h.PropertyChanged += Holder_PropertyChanged);
            // The previous holder is gone, so the current one is chosen again from the new list.
            UpdateHolder();
        }

        /// <summary>The plate selection was changed by hand: a chosen sample or task no longer describes it.</summary>
        public void setComboxSelect()
        {
            if (cmbMode.SelectedItem == sampleMode || cmbMode.SelectedItem == taskMode)
            {
                // Cleared silently so that no sample or task event fires.
                Silently(() => cmbValue.SelectedItem = null);
            }
        }

        public void setSampleSelect()
        {
            // The mode handler still runs, showing and refilling cmbValue, but raises no
            // OnWellSelectChanged.
            Silently(() => cmbMode.SelectedItem = sampleMode);
        }

        public void setTaskSelect()
        {
            Silently(() => cmbMode.SelectedItem = taskMode);
        }

        /// <summary>Offers the current sampleIds or tasks again (after they were replaced).</summary>
        public void addSampleAndWell()
        {
            string chosen = (cmbValue.SelectedItem as TargetSelectItem)?.Text;
            // In target or well mode nothing is offered.
            var texts = cmbMode.SelectedItem == sampleMode ? sampleIds : cmbMode.SelectedItem == taskMode ? tasks : new List<string>();
            var items = texts.Select(t => new TargetSelectItem { Text = t, Value = t }).ToList();
            Silently(() =>
            {
                cmbValue.ItemsSource = items;
                // The previous choice is kept only if the same text is still offered; otherwise
                // the selection is empty.
                cmbValue.SelectedItem = items.FirstOrDefault(i => i.Text == chosen);
            });
        }

        private static TargetSelectItem Mode(string key)
        {
            return new TargetSelectItem { Text = I18nHelper.GetMessage(key), Value = key };
        }

        private void cmbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool target = cmbMode.SelectedItem == targetMode;
            ctrlTarget.Visibility = pnlThreshold.Visibility = target ? Visibility.Visible : Visibility.Collapsed;
            cmbValue.Visibility = cmbMode.SelectedItem == sampleMode || cmbMode.SelectedItem == taskMode ? Visibility.Visible : Visibility.Collapsed;
            // Clearing before addSampleAndWell means it reads no chosen text, so a value never
            // carries over from the previous mode.
            Silently(() => cmbValue.SelectedItem = null);
            addSampleAndWell();
            // Only a change made by the user is reported.
            if (!silent)
            {
                OnWellSelectChanged?.Invoke(cmbMode.SelectedItem as TargetSelectItem);
            }
        }

        private void cmbValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = cmbValue.SelectedItem as TargetSelectItem;
            // Clearing the value (a null item) raises nothing.
            if (silent || item == null)
            {
                return;
            }
            (cmbMode.SelectedItem == sampleMode ? OnSampleSelectChanged : OnTaskSelectChanged)?.Invoke(item);
        }

        private void ctrlTarget_OnTargetSelectChanged(TargetSelectItem item)
        {
            // The holder is updated before the event, so listeners that read
            // CurrentThresholdHolder see the new one.
            UpdateHolder();
            OnTargetSelectChanged?.Invoke(item);
        }

        private void UpdateHolder()
        {
            Assay assay = CurveAnalysisControl.ThresholdAssay(SelectedItem);
            // Holders are matched by detector name and channel index; a target with several assays
            // gets none, and the text box is disabled.
            CurrentThresholdHolder = assay == null ? null : holders.FirstOrDefault(h => h.DetectorName == assay.Detector?.Name && h.ChannelIndex == assay.ChannelIndex);
            txtThreshold.DataContext = CurrentThresholdHolder;
            txtThreshold.IsEnabled = CurrentThresholdHolder != null;
        }

        private void Holder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var holder = (DetectorCtAnalysisSettingViewModel)sender;
            var setting = analysisSetting?.CtSetting.AssaySettings.FirstOrDefault(s => s.DetectorName == holder.DetectorName && s.ChannelIndex == holder.ChannelIndex);
            // Only Threshold changes are written back; any other property, including the
            // AutomaticThreshold set below, is ignored here.
            if (e.PropertyName != nameof(DetectorCtAnalysisSettingViewModel.Threshold) || setting == null)
            {
                return;
            }
            double old = setting.Threshold;
            setting.Threshold = holder.Threshold;
            // A threshold set here turns the assay to manual in both the setting and the holder.
            setting.AutomaticThreshold = false;
            holder.AutomaticThreshold = false;
            OnThresholdChanged?.Invoke(this, new ChangedEventArgs<double>(old, holder.Threshold));
            // Old and new are the same CtSetting object, now holding the new threshold.
            OnAnalysisSettingChanged?.Invoke(this, new ChangedEventArgs<CtAnalysisSetting>(analysisSetting.CtSetting, analysisSetting.CtSetting));
        }

        private void txtThreshold_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter pushes the typed text into the holder at once, which starts the
                // write-back.
                txtThreshold.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        private void Silently(Action action)
        {
            // The earlier value is restored afterwards, so a nested Silently call does not end the
            // silence too early.
            bool was = silent;
            silent = true;
            try
            {
                action();
            }
            finally
            {
                silent = was;
            }
        }
    }
}
