/*
 * Edits a serial number: it shows SerialNo on load and, on OK, stores the trimmed text back into
 * it.
 */
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits the instrument's serial number; the caller writes it after OK.</summary>
    public partial class SerialNo_W : Window
    {
        public SerialNo_W()
        {
            InitializeComponent();
        }

        public string SerialNo { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SerialNo must be set before loading for the current number to appear.
            txtSerialNo.Text = SerialNo;
            txtSerialNo.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only input is refused and SerialNo keeps its old value.
            string serialNo = txtSerialNo.Text.Trim();
            if (serialNo.Length == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SerialNo.Invalid"));
                return;
            }
            SerialNo = serialNo;
            DialogResult = true;
        }
    }
}
