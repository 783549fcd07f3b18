using System.Windows;
using Microsoft.Win32;

namespace PellaRa.BridaRa.CustomizedView.FileDlg.FileNameOperations
{
    /// <summary>A file dialog that asks for its file names when they are read.</summary>
    public class FileNameOperation
    {
        private readonly FileDialog dialog;

        public FileNameOperation(FileDialog dialog)
        {
            this.dialog = dialog;
        }

        /// <summary>The chosen file, or null when the dialog was cancelled.</summary>
        public string GetFilename()
        {
            return Show() ? dialog.FileName : null;
        }

        /// <summary>The chosen files (several where the dialog allows it), or none when cancelled.</summary>
        public string[] GetFilenames()
        {
            var open = dialog as OpenFileDialog;
            if (open != null)
            {
                open.Multiselect = true;
            }
            return Show() ? dialog.FileNames : new string[0];
        }

        private bool Show()
        {
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            bool? result = owner != null && owner.IsVisible ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            return result == true;
        }
    }
}
