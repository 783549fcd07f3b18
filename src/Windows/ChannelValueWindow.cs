using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The base of the windows that edit one value the instrument keeps per channel (proportion, PMT, LED
    /// current): a grid named dgValues, one row per channel, and an OK button. The window edits copies, so
    /// Cancel leaves the caller's list as it was; the caller writes the values back after OK when CanEdit.
    /// </summary>
    public class ChannelValueWindow : Window
    {
        private List<ChannelValue> _values = new List<ChannelValue>();

        public bool CanEdit { get; set; } = true;

        protected List<ChannelValue> Values
        {
            get { return _values; }
            set { _values = (value ?? new List<ChannelValue>()).OrderBy(v => v.Channel).Select(v => new ChannelValue { Channel = v.Channel, Value = v.Value }).ToList(); }
        }

        private DataGrid ValuesGrid
        {
            get { return (DataGrid)FindName("dgValues"); }
        }

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ValuesGrid.LoadingRow += (s, a) => a.Row.Header = "F" + (((ChannelValue)a.Row.Item).Channel + 1);
            ValuesGrid.ItemsSource = _values;
            ValuesGrid.IsReadOnly = !CanEdit;
        }

        protected void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ValuesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            if (CanEdit && _values.Any(v => !(v.Value > 0)))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ChannelValue.MustBePositive"));
                return;
            }
            DialogResult = true;
        }
    }
}
