/*
 * Fills read-only boxes from the InstrumentInfo set by the caller, or from an empty one.
 */
using System.Windows;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Shows what the connected instrument reports about itself.</summary>
    public partial class InstrumentInformation_W : Window
    {
        public InstrumentInformation_W()
        {
            InitializeComponent();
        }

        public InstrumentInfo InstrumentInfo { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var info = InstrumentInfo ?? new InstrumentInfo();
            txtSerialNo.Text = info.SerialNo;
            txtFirmwareVersion.Text = info.FirmwareVersion;
            txtPortName.Text = info.PortName;
            // Run minutes are shown as hours:minutes, so 125 gives 2:05.
            txtRunTime.Text = string.Format("{0}:{1:00}", info.RunMinutes / 60, info.RunMinutes % 60);
            txtIsRunning.Text = I18nHelper.GetMessage(info.IsRunning ? "Yes" : "No");
        }
    }
}
