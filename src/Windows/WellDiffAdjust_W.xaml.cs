/*
 * Has a connected, idle instrument measure its well difference behind a wait box, logs the
 * operation, and turns the returned factors into a table with one row per well and one column per
 * channel, which the grid shows. Measuring fills that table and enables saving. Saving writes the
 * same table as comma-separated text to a file the user picks.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.OperationLogSystem;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Has the instrument measure its well difference on the empty block (it keeps the factors itself),
    /// shows the factor per well and channel, and saves them as a CSV file on request.
    /// </summary>
    public partial class WellDiffAdjust_W : Window
    {
        private DataTable _factors;

        public WellDiffAdjust_W()
        {
            InitializeComponent();
        }

        private void btnMeasure_Click(object sender, RoutedEventArgs e)
        {
            var pcr = PcrInstrument.Current;
            if (!pcr.IsInstrumentConnected() || pcr.IsBusy)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("Instrument.NotReady"));
                return;
            }
            double[][] factors = null;
            try
            {
                WaitBoxHelper.WaitBox.Process(x => factors = pcr.AdjustWellDifference(), I18nHelper.GetMessage("WaitBox.WellDiffAdjust"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return;
            }
            OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.WellDiffMeasurement"));
            _factors = new DataTable();
            _factors.Columns.Add("Well");
            // The factors are indexed by channel first, then by well, so each outer array becomes
            // one column: F1, F2 and so on.
            for (int ch = 0; ch < factors.Length; ch++)
            {
                _factors.Columns.Add("F" + (ch + 1));
            }
            // Rows stop at the shortest channel so that f[w] stays in range. For example, channels
            // of 96 and 95 factors give 95 rows, and no channels give no rows.
            int wellCount = factors.Length == 0 ? 0 : factors.Min(f => f.Length);
            for (int w = 0; w < wellCount; w++)
            {
                // The invariant culture keeps a point as the decimal separator, so no value holds
                // a comma that would split a CSV field. For example, 1.5 is stored as "1.5000".
                _factors.Rows.Add(new object[] { PlateType.Pt96.GetWellName(w) }.Concat(factors.Select(f => f[w].ToString("0.0000", CultureInfo.InvariantCulture))).ToArray());
            }
            dgFactors.ItemsSource = _factors.DefaultView;
            btnSave.IsEnabled = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string file = FileDlgHelper.Save(I18nHelper.GetMessage("SampleCsvFileFilter"), c => c.DefaultFileName = "welldiff_" + FileHelper.AsFileName(PcrInstrument.Current.SerialNo ?? "") + ".csv").GetFilename();
            if (file == null) return;
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", _factors.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in _factors.Rows)
            {
                // Cells are joined as stored, with no quoting.
                csv.AppendLine(string.Join(",", row.ItemArray));
            }
            try
            {
                File.WriteAllText(file, csv.ToString());
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
