/*
 * Lists the port names from ConnectInstrumentHelper and refreshes the list on demand. On OK, the
 * chosen name is returned in SelectedPortName.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Lists the ports an instrument may be on; the one chosen is connected by the caller.</summary>
    public partial class SearchInstrument_W : Window
    {
        public SearchInstrument_W()
        {
            InitializeComponent();
            lstPorts.ItemsSource = ConnectInstrumentHelper.GetPortNames();
        }

        /// <summary>
        /// Null until OK succeeds with a port selected.
        /// </summary>
        public string SelectedPortName { get; private set; }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            lstPorts.ItemsSource = ConnectInstrumentHelper.GetPortNames();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the value is null and the window stays open after the
            // warning.
            SelectedPortName = lstPorts.SelectedItem as string;
            if (SelectedPortName == null)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SearchInstrument.SelectPort"));
                return;
            }
            DialogResult = true;
        }
    }
}
