/*
 * Offers the serial numbers that have a folder under the config directory, with the connected
 * instrument's serial put first when it has none. On each selection it loads that serial's
 * crosstalk, fluorescence proportion and base gain files into three grids. Every table is built by
 * Table: an unnamed first column for the row label, then one column per channel. A failure while
 * loading is logged and shown, and the tables loaded before it are kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Shows the calibration parameters kept in the config folder for an instrument's serial
    /// number (the connected instrument's first): the crosstalk matrix, the well proportions and
    /// the base gain. A file that is missing leaves its table empty.
    /// </summary>
    public partial class InstrumentCalibrationParameter_W : Window
    {
        public InstrumentCalibrationParameter_W()
        {
            InitializeComponent();
            string dir = AppHelper.Config.GetConfigDir();
            var serials = Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName).ToList() : new List<string>();
            var instrument = PcrInstrument.Current;
            // Converted with FileHelper.AsFileName so it can be compared with the folder names.
            string connected = instrument.IsConnected && !string.IsNullOrEmpty(instrument.SerialNo) ? FileHelper.AsFileName(instrument.SerialNo) : null;
            if (connected != null && !serials.Contains(connected))
            {
                serials.Insert(0, connected);
            }
            cboSerialNo.ItemsSource = serials;
            // Setting the selection fires cboSerialNo_SelectionChanged, which loads the tables.
            cboSerialNo.SelectedItem = connected ?? serials.FirstOrDefault();
        }

        private void cboSerialNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string serial = cboSerialNo.SelectedItem as string;
            // Cleared first, so a serial that lacks some files, or a failed load, does not show
            // the tables of the previous serial.
            dgCrosstalk.ItemsSource = dgProportion.ItemsSource = dgBaseGain.ItemsSource = null;
            if (serial == null)
            {
                return;
            }
            string folder = Path.Combine(AppHelper.Config.GetConfigDir(), serial);
            txtFolder.Text = folder;
            try
            {
                var crosstalk = AppHelper.ConfigFile.GetCrosstalkFile(serial);
                if (crosstalk.Exists())
                {
                    var coefficients = crosstalk.Load().Model.Coefficients ?? new double[0][];
                    // Rows are the coefficient rows F1, F2 and so on; the column count is the
                    // length of the longest row, and shorter rows are padded with empty cells
                    // through Value.
                    dgCrosstalk.ItemsSource = Table(coefficients.Length, coefficients.Select(r => r == null ? 0 : r.Length).DefaultIfEmpty(0).Max(), i => "F" + (i + 1), (i, j) => Value(coefficients[i], j, "0.0000")).DefaultView;
                }
                var proportion = AppHelper.ConfigFile.GetFlrProportionFile(serial);
                if (proportion.Exists())
                {
                    var proportions = proportion.Load().Model.Proportions ?? new double[0][];
                    // Each proportion row is one channel across the wells, so the table is
                    // transposed: rows are wells and columns are channels.
                    int wells = proportions.Select(r => r == null ? 0 : r.Length).DefaultIfEmpty(0).Max();
                    // A well count divisible by 12 is taken as a plate with 12 columns, so 96
                    // wells gives 8 rows by 12 with well names from the plate; otherwise wells are
                    // numbered from 1.
                    var plate = wells % 12 == 0 ? new PlateType(wells / 12, 12) : null;
                    dgProportion.ItemsSource = Table(wells, proportions.Length, w => plate != null ? plate.GetWellName(w) : (w + 1).ToString(), (w, ch) => Value(proportions[ch], w, "0.000")).DefaultView;
                }
                string baseGainFile = Path.Combine(folder, CalibrationParameterHelper.BaseGainFileName);
                if (File.Exists(baseGainFile))
                {
                    var gains = GainSettingConfig.ReadGainConfig(baseGainFile);
                    // One row, with one column per gain value.
                    dgBaseGain.ItemsSource = Table(1, gains.Length, i => I18nHelper.GetMessage("CalibrationParameter.BaseGain"), (i, ch) => gains[ch].ToString()).DefaultView;
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        private static string Value(double[] values, int index, string format)
        {
            // A missing row, or an index past the end of a short row, gives an empty cell.
            return values != null && index < values.Length ? values[index].ToString(format) : "";
        }

        /// <summary>A table of rows named by rowName and one column per channel (F1, F2...).</summary>
        private static DataTable Table(int rows, int channels, Func<int, string> rowName, Func<int, int, string> cell)
        {
            var table = new DataTable();
            // The label column is named with a single space so its header shows blank.
            table.Columns.Add(" ");
            for (int ch = 0; ch < channels; ch++)
            {
                table.Columns.Add("F" + (ch + 1));
            }
            for (int i = 0; i < rows; i++)
            {
                // Each row is its label followed by cell(i, ch) for every channel.
                table.Rows.Add(new object[] { rowName(i) }.Concat(Enumerable.Range(0, channels).Select(ch => cell(i, ch))).ToArray());
            }
            return table;
        }
    }
}
