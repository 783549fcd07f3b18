/*
 * Edits the scan direction and the serpentine flag. Window_Loaded shows the given ScanMethod, and
 * OK replaces ScanMethod with a new object built from the controls.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits how the optical head passes over the plate; read-only while the instrument is busy.</summary>
    public partial class ScanMethod_W : Window
    {
        public ScanMethod_W()
        {
            InitializeComponent();
        }

        public ScanMethod ScanMethod { get; set; }

        /// <summary>
        /// Window_Loaded reads this, so it must be set before the window is shown.
        /// </summary>
        public bool IsCanEdit { get; set; } = true;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no ScanMethod set, the controls show the defaults of a new ScanMethod.
            var method = ScanMethod ?? new ScanMethod();
            rdoByRow.IsChecked = method.Direction == ScanDirection.ByRow;
            rdoByColumn.IsChecked = method.Direction == ScanDirection.ByColumn;
            chkSerpentine.IsChecked = method.Serpentine;
            // When editing is off, the controls and OK are disabled, so ScanMethod keeps the
            // object it was given.
            pnlEdit.IsEnabled = btnOk.IsEnabled = IsCanEdit;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than by column checked is saved as by row.
            ScanMethod = new ScanMethod
            {
                Direction = rdoByColumn.IsChecked == true ? ScanDirection.ByColumn : ScanDirection.ByRow,
                Serpentine = chkSerpentine.IsChecked == true
            };
            DialogResult = true;
        }
    }
}
