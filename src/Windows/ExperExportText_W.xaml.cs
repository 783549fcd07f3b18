/*
 * Offers as choices the export items the experiment has data for, the same list the Excel export
 * uses, and lets the user pick a text file or, with the folder box checked, a folder. The caller's
 * ExportItems is not read on load. OK needs at least one checked item and a path, and opens the
 * browse dialog once when the path is empty. It then sets ExportItems and ExportPath.
 */
using System.Collections.Generic;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Choices of the text export: the items the experiment has data for, and one text file or
    /// a folder (one file per item) as ExportPath.
    /// </summary>
    public partial class ExperExportText_W : Window
    {
        private List<ExportItemChoice> _choices;

        public ExperExportText_W()
        {
            InitializeComponent();
        }

        public Experiment Experiment { get; set; }
        public List<ExperExportItem> ExportItems { get; set; }
        public string ExportPath { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an Experiment, ExportItemChoice.Of is given null.
            _choices = ExportItemChoice.Of(Experiment == null ? null : ExperExportHelper.GetAvailableExportExcelItems(Experiment));
            lstItems.ItemsSource = _choices;
            chkFolder_Changed(null, null);
        }

        private void chkFolder_Changed(object sender, RoutedEventArgs e)
        {
            lblPath.Text = I18nHelper.GetMessage(chkFolder.IsChecked == true ? "ExportText.Folder" : "ExportText.File");
            // Switching between file and folder clears the path, since a file path does not fit as
            // a folder.
            txtPath.Text = "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = ExportItemChoice.PickPath(Experiment, chkFolder.IsChecked == true, "TextFileFilter", ".txt");
            if (!string.IsNullOrEmpty(path))
            {
                txtPath.Text = path;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var items = ExportItemChoice.Checked(_choices);
            if (items.Count == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("Export.SelectItem"));
                return;
            }
            if (txtPath.Text.Length == 0)
            {
                // Cancelling the browse dialog leaves the path empty and the window open.
                btnBrowse_Click(sender, e);
                if (txtPath.Text.Length == 0)
                {
                    return;
                }
            }
            ExportItems = items;
            ExportPath = txtPath.Text;
            DialogResult = true;
        }
    }
}
