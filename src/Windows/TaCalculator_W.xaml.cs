/*
 * Recomputes both primer Tm values and the annealing temperature on every text change in either
 * primer box. Each is shown to one decimal place with the unit text.
 */
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Algorithms.Core;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Shows the Tm of each primer and the pair's annealing temperature as the sequences are typed.</summary>
    public partial class TaCalculator_W : Window
    {
        public TaCalculator_W()
        {
            InitializeComponent();
        }

        private void Primer_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips events raised before txtTa is assigned, as can happen while
            // InitializeComponent is still running.
            if (txtTa == null) return;
            txtTmForward.Text = Format(TaCalculator.PrimerTm(txtForward.Text));
            txtTmReverse.Text = Format(TaCalculator.PrimerTm(txtReverse.Text));
            txtTa.Text = Format(TaCalculator.Ta(txtForward.Text, txtReverse.Text));
        }

        private static string Format(double temperature)
        {
            // A NaN result shows as "-". Otherwise 61.27 becomes "61.3" followed by the unit text.
            return double.IsNaN(temperature) ? "-" : temperature.ToString("0.0") + I18nHelper.GetMessage("TempUnit");
        }
    }
}
