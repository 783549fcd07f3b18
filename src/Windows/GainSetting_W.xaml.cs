/*
 * Shows one row per valid channel, labelled F1, F2 and so on with the dyes on that channel,
 * holding the values from Gain, and a combo with the gain types. OK checks every row, then writes
 * the type and, unless Auto_Gain is chosen, the values into the same Gain object the caller passed
 * in. The grid is read-only when editing is not allowed or when auto gain is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Edits the experiment's gain: its type and, unless the run sets it (auto gain), the gain of
    /// each channel; an empty value leaves the instrument's own gain. Read-only unless CanEditGain.
    /// </summary>
    public partial class GainSetting_W : Window
    {
        /// <summary>
        /// The grid's rows in channel order; row i is channel i+1.
        /// </summary>
        private List<GainRow> _rows;

        public GainSetting_W()
        {
            InitializeComponent();
        }

        /// <summary>The gain edited in place (the experiment's Calibration.Gain).</summary>
        public Gain Gain { get; set; }

        public Experiment exper { get; set; }

        public bool CanEditGain { get; set; }

        public int ValidChannelCount { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var gain = Gain ?? new Gain();
            foreach (GainType type in Enum.GetValues(typeof(GainType)))
            {
                cboGainType.Items.Add(new ComboBoxItem { Content = type.GetEnumText(), Tag = type });
            }
            // Selecting by the enum's numeric value relies on the items having been added in
            // declaration order from index 0.
            cboGainType.SelectedIndex = (int)gain.GainType;
            cboGainType.IsEnabled = CanEditGain;
            // A stored value of 0 or less, or a channel beyond the stored array, shows as empty;
            // for example, Values {1200, 0} with 3 channels gives 1200, empty, empty.
            _rows = Enumerable.Range(0, ValidChannelCount).Select(ch => new GainRow
            {
                Channel = ChannelName(ch),
                Value = gain.Values != null && ch < gain.Values.Length && gain.Values[ch] > 0 ? gain.Values[ch].ToString() : ""
            }).ToList();
            dgGains.ItemsSource = _rows;
        }

        private string ChannelName(int channelIndex)
        {
            // Dyes are matched by their 1-based channel number, so channel index 0 lists the dyes
            // with Channel 1.
            var dyes = exper == null ? new string[0] : exper.Dye_Collection.Where(d => d.Channel == channelIndex + 1).Select(d => d.Name).ToArray();
            return "F" + (channelIndex + 1) + (dyes.Length > 0 ? " (" + string.Join(", ", dyes) + ")" : "");
        }

        private GainType SelectedType
        {
            get { return (GainType)((ComboBoxItem)cboGainType.SelectedItem).Tag; }
        }

        private void cboGainType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs when Window_Loaded sets the first selection, which gives the grid its
            // starting read-only state.
            dgGains.IsReadOnly = !CanEditGain || SelectedType == GainType.Auto_Gain;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!CanEditGain || Gain == null)
            {
                DialogResult = false;
                return;
            }
            // Commits a cell still being edited so its text reaches the row before the values are
            // read.
            dgGains.CommitEdit(DataGridEditingUnit.Row, true);
            var values = new int[_rows.Count];
            for (int i = 0; i < _rows.Count; i++)
            {
                string text = (_rows[i].Value ?? "").Trim();
                // Empty text keeps 0 in values; anything else must parse to a number from 1 to
                // MaxGain, and the first bad row stops OK with nothing written.
                if (text.Length > 0 && (!int.TryParse(text, out values[i]) || values[i] < 1 || values[i] > GainSettingConfig.MaxGain))
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("GainSetting.InvalidGainA", GainSettingConfig.MaxGain));
                    return;
                }
            }
            Gain.GainType = SelectedType;
            if (SelectedType != GainType.Auto_Gain)
            {
                // If every row is empty, null is stored rather than an array of zeros; with
                // Auto_Gain the old values are kept.
                Gain.Values = values.Any(v => v > 0) ? values : null;
            }
            DialogResult = true;
        }

        public class GainRow
        {
            public string Channel { get; set; }
            public string Value { get; set; }
        }
    }
}
