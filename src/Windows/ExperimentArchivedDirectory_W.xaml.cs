/*
 * Shows the stored archive folder and lets the user browse for another with the Windows Forms
 * folder dialog. On OK it creates the folder if needed and stores its full path in the user
 * settings.
 */
using System;
using System.IO;
using System.Windows;
using PellaRa.BridaRa.Services;
using Forms = System.Windows.Forms;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Chooses the folder archived experiments go to (user setting); it is created when missing.</summary>
    public partial class ExperimentArchivedDirectory_W : Window
    {
        public ExperimentArchivedDirectory_W()
        {
            InitializeComponent();
            txtDirectory.Text = AppHelper.UserConfig.ExperimentArchivedDirectory ?? "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the Windows Forms dialog once it closes.
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = txtDirectory.Text })
            {
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    txtDirectory.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string directory = txtDirectory.Text.Trim();
            if (directory.Length == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ExperimentArchivedDirectory.Empty"));
                return;
            }
            try
            {
                // CreateDirectory leaves an existing folder as it is and returns its info.
                // FullName turns a relative entry into an absolute path, resolved against the
                // current directory, before it is stored.
                AppHelper.UserConfig.ExperimentArchivedDirectory = Directory.CreateDirectory(directory).FullName;
                DialogResult = true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
