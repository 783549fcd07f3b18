/*
 * Offers two lists of export items and a path, switched by the merge checkbox. Without merging it
 * uses ExportItems and a single .xls file; with merging it uses NPOIExportItems and a folder. The
 * caller's values seed the controls on load. OK writes back only the list and path of the current
 * mode, so the other mode's list and path stay as the caller set them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Choices of the Excel export. The caller sets the items on offer (ExportItems for the one
    /// file, NPOIExportItems for the export stage by stage into a folder) and reads back the
    /// checked ones, with the path: ExportOldPath is the .xls file, ExportNewPath the folder.
    /// </summary>
    public partial class ExperExportExcel_W : Window
    {
        /// <summary>
        /// Built in Window_Loaded and null before that; chkMerge_Changed tests for null to skip
        /// events raised before loading.
        /// </summary>
        private List<ExportItemChoice> _fileChoices;
        private List<ExportItemChoice> _folderChoices;

        public ExperExportExcel_W()
        {
            InitializeComponent();
        }

        public Experiment Experiment { get; set; }
        public List<ExperExportItem> ExportItems { get; set; }
        public List<ExperExportItem> NPOIExportItems { get; set; }
        public ExperExportWellArrangeMethod WellArrangeMethod { get; set; }
        public bool IsNotExportEmptyWell { get; set; }
        public bool IsMergedIntoOneFolder { get; set; }
        public string ExportNewPath { get; set; }
        public string ExportOldPath { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _fileChoices = ExportItemChoice.Of(ExportItems);
            _folderChoices = ExportItemChoice.Of(NPOIExportItems);
            rbHorizontal.IsChecked = WellArrangeMethod == ExperExportWellArrangeMethod.Horizontal;
            rbVertical.IsChecked = WellArrangeMethod == ExperExportWellArrangeMethod.Vertical;
            chkNotExportEmptyWell.IsChecked = IsNotExportEmptyWell;
            chkMerge.IsChecked = IsMergedIntoOneFolder;
            // Setting IsChecked to the value it already has raises no event, so the list, label
            // and path of the first mode are set here directly.
            chkMerge_Changed(null, null);
        }

        private bool Merged
        {
            get { return chkMerge.IsChecked == true; }
        }

        private void chkMerge_Changed(object sender, RoutedEventArgs e)
        {
            if (_fileChoices == null)
            {
                return;
            }
            lstItems.ItemsSource = Merged ? _folderChoices : _fileChoices;
            lblPath.Text = I18nHelper.GetMessage(Merged ? "ExportExcel.Folder" : "ExportExcel.File");
            // The path is cleared on a mode switch because a file path does not fit as a folder,
            // and a folder path does not fit as a file.
            txtPath.Text = "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = ExportItemChoice.PickPath(Experiment, Merged, "XlsFileFilter", ".xls");
            if (!string.IsNullOrEmpty(path))
            {
                txtPath.Text = path;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var items = ExportItemChoice.Checked(Merged ? _folderChoices : _fileChoices);
            if (items.Count == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("Export.SelectItem"));
                return;
            }
            // An empty path opens the browse dialog once; cancelling it leaves the path empty and
            // the window open.
            if (txtPath.Text.Length == 0)
            {
                btnBrowse_Click(sender, e);
                if (txtPath.Text.Length == 0)
                {
                    return;
                }
            }
            IsMergedIntoOneFolder = Merged;
            // Only the current mode's list and path are overwritten.
            if (Merged)
            {
                NPOIExportItems = items;
                ExportNewPath = txtPath.Text;
            }
            else
            {
                ExportItems = items;
                ExportOldPath = txtPath.Text;
            }
            // Anything but the Horizontal button being checked gives Vertical.
            WellArrangeMethod = rbHorizontal.IsChecked == true ? ExperExportWellArrangeMethod.Horizontal : ExperExportWellArrangeMethod.Vertical;
            IsNotExportEmptyWell = chkNotExportEmptyWell.IsChecked == true;
            DialogResult = true;
        }
    }
}
