/*
 * Lets the user pick a firmware file and send it to PcrInstrument.Current, showing upload progress
 * and the version before and after. The upload runs on a worker task. _uploading is set before the
 * upload and cleared in finally, and it blocks closing the window while the buttons stay disabled,
 * so the window cannot be closed and a second upload cannot be started midway.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Uploads a firmware file to the connected instrument, showing the progress; the window stays open until the upload ends.</summary>
    public partial class FirmwareUpgrade_W : Window
    {
        private bool _uploading;

        public FirmwareUpgrade_W()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtVersion.Text = PcrInstrument.Current.FirmwareVersion;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string[] files = FileDlgHelper.Open(I18nHelper.GetMessage("FirmwareFileFilter")).GetFilenames();
            // Only the first chosen file is used; an empty result leaves the current path.
            if (files.Length > 0) txtFile.Text = files[0];
        }

        private async void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            var pcr = PcrInstrument.Current;
            // Checked before the file is read, so nothing starts on a disconnected or busy
            // instrument.
            if (!pcr.IsInstrumentConnected() || pcr.IsBusy)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("Instrument.NotReady"));
                return;
            }
            if (!File.Exists(txtFile.Text))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("FirmwareUpgrade.SelectFile"));
                return;
            }
            _uploading = true;
            btnUpgrade.IsEnabled = btnBrowse.IsEnabled = btnClose.IsEnabled = false;
            pbUpload.Value = 0;
            try
            {
                byte[] image = File.ReadAllBytes(txtFile.Text);
                // UpgradeFirmware runs off the UI thread and its progress callback comes from that
                // worker, so each percent is posted to the dispatcher before it touches the
                // progress bar.
                await Task.Run(() => pcr.UpgradeFirmware(image, percent => Dispatcher.BeginInvoke(new Action(() => pbUpload.Value = percent))));
                txtVersion.Text = pcr.FirmwareVersion;
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("FirmwareUpgrade.SuccessA", pcr.FirmwareVersion));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
            finally
            {
                // Cleared in finally so that a failed upload still lets the window close.
                _uploading = false;
                btnUpgrade.IsEnabled = btnBrowse.IsEnabled = btnClose.IsEnabled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _uploading;
        }
    }
}
