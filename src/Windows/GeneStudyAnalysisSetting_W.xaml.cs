/*
 * Fills a multi-select list with the target names and a combo with the sample ids of the study's
 * experiments, preselecting the stored RQ setting. On OK the choice is stored as a new
 * RqAnalysisSetting. The StudyInfoViewModel setter does all the loading, so it must be set after
 * construction and before the window is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The gene study's RQ settings: its endogenous control targets (at least one, not all) and the
    /// reference sample; OK writes them to the study.
    /// </summary>
    public partial class GeneStudyAnalysisSetting_W : Window
    {
        private GeneStudyInfoViewModel studyInfoViewModel;

        public GeneStudyAnalysisSetting_W()
        {
            InitializeComponent();
        }

        public GeneStudyInfoViewModel StudyInfoViewModel
        {
            get { return studyInfoViewModel; }
            set
            {
                studyInfoViewModel = value;
                var study = value.StudyInfo;
                var setting = GeneStudyAnalyzer.GetSetting(study);
                lstControls.ItemsSource = GeneStudyAnalyzer.GetTargetNames(study.Experiments.Select(x => x.Experiment));
                // Only stored controls that are still among the current targets are preselected;
                // names no longer present are dropped.
                foreach (string control in setting.EndogenousControlDetectors.Where(c => lstControls.Items.Contains(c)))
                {
                    lstControls.SelectedItems.Add(control);
                }
                List<string> samples = GeneStudyAnalyzer.GetSampleIds(study.Experiments.Select(x => x.Experiment));
                cmbReferenceSample.ItemsSource = samples;
                // A reference sample no longer in the study falls back to the first sample, or to
                // null when there are no samples.
                cmbReferenceSample.SelectedItem = samples.Contains(setting.ReferenceSampleId) ? setting.ReferenceSampleId : samples.FirstOrDefault();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var controls = lstControls.SelectedItems.Cast<string>().ToList();
            // Both no control and every target as a control are refused, which leaves at least one
            // target that is not a control.
            if (controls.Count == 0 || controls.Count == lstControls.Items.Count)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("GeneStudy.Setting.ChooseControls"));
                return;
            }
            // A fresh setting replaces the study's, so nothing of the old one is kept.
            studyInfoViewModel.StudyInfo.RqSetting = new RqAnalysisSetting
            {
                EndogenousControlDetectors = controls,
                ReferenceSampleId = cmbReferenceSample.SelectedItem as string,
            };
            DialogResult = true;
        }
    }
}
