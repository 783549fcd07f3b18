using System;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Windows;
using PellaRa.BridaRa.WaitBoxHelper;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class UIAnalysisHelper
    {
        /// <summary>
        /// Analyses the document's experiment under a wait box, then tells its pages
        /// (FireAnalysisSuccessEvent) and calls analyzed. Nothing happens without run data or while it
        /// runs, nor, with onlyIfSettingChanged, when settings and plate are as at the last analysis. A
        /// failure is logged and shown.
        /// </summary>
        public static void Analyze(PcrDocument doc, Action analyzed = null, bool onlyIfSettingChanged = false)
        {
            var exp = doc == null ? null : doc.Experiment;
            if (exp == null || !exp.HasResult() || exp.RunState == RunStatus.RUNNING)
            {
                return;
            }
            var viewModel = doc.ExperimentViewModel;
            if (onlyIfSettingChanged && !viewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                return;
            }
            viewModel.OnContentChanged();
            try
            {
                WaitBox.Process(x => ServiceHelper.GetAnalysisService().Analyze(exp), I18nHelper.GetMessage("WaitBox.Analyze"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
                return;
            }
            viewModel.FireAnalysisSuccessEvent();
            analyzed?.Invoke();
        }

        /// <summary>Edits the experiment's analysis settings; after OK an experiment with run data is analysed again.</summary>
        public static void ShowAnalysisSettings(PcrDocument doc)
        {
            var exp = doc == null ? null : doc.Experiment;
            if (exp == null)
            {
                return;
            }
            var window = new AnalysisSetting_W(exp) { Owner = Application.Current.MainWindow };
            if (window.ShowDialog() != true)
            {
                return;
            }
            doc.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
            Analyze(doc);
        }
    }
}
