/*
 * Lists one checkbox per valid channel, all checked at first, and on OK gathers the checked ones
 * into SelectedChannels. The dialog closes with true only when at least one channel is chosen, so
 * a caller that reads SelectedChannels after a true result never gets an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Chooses the channels whose light path the X-axis adjustment finds.</summary>
    public partial class AdjustXAxis_W : Window
    {
        public AdjustXAxis_W()
        {
            InitializeComponent();
            for (int f = 0; f < AppHelper.Config.GetValidChannelCount(); f++)
            {
                // Tag keeps the zero-based channel that btnOk_Click reads back, while the label
                // counts from 1: channel 0 shows as F1.
                lstChannels.Items.Add(new CheckBox { Content = "F" + (f + 1), Tag = f, IsChecked = true, Margin = new Thickness(0, 3, 0, 3) });
            }
        }

        /// <summary>The chosen channels, zero-based.</summary>
        public List<int> SelectedChannels { get; private set; }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedChannels = lstChannels.Items.Cast<CheckBox>().Where(c => c.IsChecked == true).Select(c => (int)c.Tag).ToList();
            // With nothing checked, the warning is shown and DialogResult stays unset, so the
            // window stays open and SelectedChannels holds the empty list.
            if (SelectedChannels.Count == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("AdjustXAxis.SelectChannel"));
                return;
            }
            DialogResult = true;
        }
    }
}
