/*
 * Lists the files of a folder, as returned by ExperimentFileManager.List, in the dgFiles grid, and
 * lets the user rename, delete or open them. Derived windows supply the XAML holding dgFiles and
 * txtFolder and override Open. Every change of folder, rename and delete ends in Reload, which
 * rebuilds all rows from the folder, so the grid shows the state of the last read. The shown
 * folder lives in _folder. A folder chosen with Browse is written to the user settings only when a
 * setting key was given.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ConfigStorage;
using Forms = System.Windows.Forms;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The base of the experiment and template management windows: the files of a folder
    /// (ExperimentFileManager.List) in a grid named dgFiles whose first column, the file name,
    /// renames the file when edited; the folder in txtFolder, chosen with a folder picker and,
    /// when a setting key is given, kept in the user settings.
    /// </summary>
    public class FileManagementWindow : Window
    {
        /// <summary>
        /// Passed to ExperimentFileManager.List on every reload.
        /// </summary>
        private readonly bool _templates;
        private readonly string _folderKey;
        private string _folder;

        /// <param name="folderKey">The user setting that keeps the folder; null when a chosen folder is not kept.</param>
        /// <param name="folder">The folder shown first; null for the kept one, else the user's documents.</param>
        protected FileManagementWindow(bool templates, string folderKey, string folder)
        {
            _templates = templates;
            _folderKey = folderKey;
            // A folder passed in wins over the kept one; with neither, or an empty setting, the
            // next lines fall back to My Documents.
            _folder = folder ?? (folderKey == null ? null : AppHelper.UserConfig.GetValue(folderKey));
            if (string.IsNullOrEmpty(_folder))
            {
                _folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            // The base constructor runs before the derived window's InitializeComponent, so the
            // grid and the text box can only be found once the window has loaded.
            Loaded += (s, e) => Reload();
        }

        /// <summary>One row of the grid; Name is the file name without its extension.</summary>
        public class FileRow
        {
            public ExperimentFileEntry Entry { get; set; }
            public string Name { get; set; }
            public string Extension { get; set; }
            public string ExperimentName { get; set; }
            public string Type { get; set; }
            public string State { get; set; }
            public DateTime Modified { get; set; }
        }

        private DataGrid Files
        {
            // Looked up by name because the grid is declared in the derived window's XAML, not in
            // this class.
            get { return (DataGrid)FindName("dgFiles"); }
        }

        private FileRow Selected
        {
            get { return Files.SelectedItem as FileRow; }
        }

        protected void Reload()
        {
            ((TextBox)FindName("txtFolder")).Text = _folder;
            // Starts empty, so a folder that cannot be read shows an empty grid after the error
            // rather than the old rows.
            var entries = new System.Collections.Generic.List<ExperimentFileEntry>();
            try
            {
                entries = ExperimentFileManager.List(_folder, _templates);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
            // Entries without an experiment type are shown as a gene study, with an empty run
            // state.
            Files.ItemsSource = entries.Select(e => new FileRow
            {
                Entry = e,
                Name = Path.GetFileNameWithoutExtension(e.FilePath),
                Extension = Path.GetExtension(e.FilePath),
                ExperimentName = e.Name,
                Type = e.ExperimentType.HasValue ? e.ExperimentType.Value.GetTypeText() : I18nHelper.GetMessage("FileManagement.GeneStudy"),
                State = e.ExperimentType.HasValue ? e.RunState.GetEnumText() : "",
                Modified = e.Modified
            }).ToList();
        }

        protected void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the folder, the setting and the grid unchanged.
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = _folder })
            {
                if (dialog.ShowDialog() != Forms.DialogResult.OK)
                {
                    return;
                }
                _folder = dialog.SelectedPath;
            }
            // Saving the folder under the key makes the next window opened without a folder start
            // here.
            if (_folderKey != null)
            {
                ((GenericUserConfig)AppHelper.UserConfig).Set(_folderKey, _folder);
            }
            Reload();
        }

        protected void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        protected void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null)
            {
                // Moves the current cell to the name column of the selected row so that BeginEdit
                // opens the name for editing; the result is handled in dgFiles_CellEditEnding.
                Files.CurrentCell = new DataGridCellInfo(Selected, Files.Columns[0]);
                Files.BeginEdit();
            }
        }

        protected void dgFiles_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var row = (FileRow)e.Row.Item;
            var box = e.EditingElement as TextBox;
            // Cancelled edits, non-text editors and names unchanged after trimming do nothing; for
            // example, typing " Run1 " over Run1 renames nothing.
            if (e.EditAction != DataGridEditAction.Commit || box == null || box.Text.Trim() == row.Name)
            {
                return;
            }
            try
            {
                // The entry takes the path that Rename returns, so Open or Delete uses the new
                // file even before the reload.
                row.Entry.FilePath = ExperimentFileManager.Rename(row.Entry.FilePath, box.Text);
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                MsgBoxHelper.MsgBox.ShowWarning(ex.Message);
                e.Cancel = true;
                // The edit is cancelled and the box reset, so the cell keeps the old name.
                box.Text = row.Name;
                return;
            }
            // The reload is queued on the dispatcher so the rows are rebuilt only after the grid
            // has finished committing this edit, not from inside its edit-ending event.
            Dispatcher.BeginInvoke(new Action(Reload));
        }

        protected void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var row = Selected;
            // The confirmation shows the name together with the extension, since Name holds the
            // file name without it.
            if (row == null || MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("FileManagement.ConfirmDeleteA", row.Name + row.Extension)) != MsgBoxResult.Yes)
            {
                return;
            }
            try
            {
                File.Delete(row.Entry.FilePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
            // Reloads even after a failed delete, so the grid shows what the folder holds.
            Reload();
        }

        protected void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null)
            {
                Open(Selected.Entry.FilePath);
            }
        }

        protected void dgFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click on the name column is left to name editing instead of opening the
            // file.
            if (Selected != null && Files.CurrentColumn != Files.Columns[0])
            {
                Open(Selected.Entry.FilePath);
            }
        }

        protected void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Opens the file as a document; nothing by default.</summary>
        protected virtual void Open(string path)
        {
        }
    }
}
