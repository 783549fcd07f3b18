/*
 * Saves an experiment as a template file with a chosen set of optional contents. The constructor
 * fixes the file filter and a default path built from the experiment's folder and name. Browse
 * opens a save dialog seeded with the typed path or that default. OK asks for a path through
 * Browse when none is typed, gathers the checked contents as flags and writes the file. If writing
 * fails, the window stays open.
 */
using System;
using System.IO;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Saves the experiment as a template (the program's own or an Android one) with the chosen contents.</summary>
    public partial class SaveTemplate_W : Window
    {
        /// <summary>
        /// The experiment being saved; nothing in this window changes it.
        /// </summary>
        private readonly Experiment _experiment;
        private readonly string _filter;
        private readonly string _defaultFileName;

        public SaveTemplate_W(Experiment exp, bool forAndroid)
        {
            InitializeComponent();
            _experiment = exp;
            // The Android choice selects both the filter text and the extension; the other kind
            // always ends in ".pcr".
            _filter = I18nHelper.GetMessage(forAndroid ? "PcrFileFilter.SaveAndroidTemplate" : "PcrFileFilter.SaveTemplate");
            string ext = forAndroid ? I18nHelper.GetMessage("PcrFileExt.AndroidTemplate") : ".pcr";
            // An experiment never saved to disk has no folder, so the default path is a bare file
            // name.
            string dir = string.IsNullOrEmpty(exp.FileName) ? "" : Path.GetDirectoryName(exp.FileName);
            // An unnamed experiment is saved as "Template", passed through FileHelper.AsFileName
            // before the extension is added.
            _defaultFileName = Path.Combine(dir, FileHelper.AsFileName(exp.Experiment_Property.Name ?? "Template") + ext);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string file = FileDlgHelper.Save(_filter, c => c.DefaultFileName = txtPath.Text.Length > 0 ? txtPath.Text : _defaultFileName).GetFilename();
            // An empty result leaves the typed path as it was.
            if (!string.IsNullOrEmpty(file))
            {
                txtPath.Text = file;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no path typed, OK opens the dialog first; if that still yields no path, the
            // window stays open and nothing is saved.
            if (txtPath.Text.Length == 0)
            {
                btnBrowse_Click(sender, e);
                if (txtPath.Text.Length == 0)
                {
                    return;
                }
            }
            // Each checked box adds one flag; with none checked, the contents stay None.
            var contents = ExperTemplateContents.None;
            if (chkAnalysisSettings.IsChecked == true) contents |= ExperTemplateContents.IncludeAnalysisSettings;
            if (chkGainSettings.IsChecked == true) contents |= ExperTemplateContents.IncludeGainSettings;
            if (chkYinYangWells.IsChecked == true) contents |= ExperTemplateContents.IncludeYinAndYangWells;
            try
            {
                ExperimentFileHelper.SaveTemplate(txtPath.Text, _experiment, contents);
            }
            catch (Exception ex)
            {
                // A failed write is logged and shown, and the window stays open so another path
                // can be tried.
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return;
            }
            DialogResult = true;
        }
    }
}
