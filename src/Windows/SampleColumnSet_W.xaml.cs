using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Chooses the sample columns whose cells offer earlier entries (SelectableColumnHelper). Colour, sex and
    /// age have their own editors and are not offered. OK saves the choice.
    /// </summary>
    public partial class SampleColumnSet_W : Window
    {
        public SampleColumnSet_W()
        {
            InitializeComponent();
            var selected = SelectableColumnHelper.Load().Select(c => c.ColumnName).ToList();
            foreach (var cd in ColumnSetting.CreateDefault().GetSampleColumns())
            {
                if (cd.Name == KnownColumns.Color || cd.Name == KnownColumns.Sex || cd.Name == KnownColumns.Age) continue;
                lstColumns.Items.Add(new CheckBox { Content = cd.GetLocalizedName(), Tag = cd.Name, IsChecked = selected.Contains(cd.Name) });
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectableColumnHelper.Save(lstColumns.Items.Cast<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Tag));
            DialogResult = true;
        }
    }
}
