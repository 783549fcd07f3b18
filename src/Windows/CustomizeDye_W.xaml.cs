/*
 * Loads copies of the dyes into the grid when the window loads, so edits touch only the copies
 * until OK. OK trims the names, rejects any empty or repeated name, and then writes the names back
 * into DyeColumns by position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Renames the dye of each channel. OK writes the names into DyeColumns; the caller saves it.</summary>
    public partial class CustomizeDye_W : Window
    {
        private List<Dye> _rows;

        public CustomizeDye_W()
        {
            InitializeComponent();
        }

        public DyeCollection DyeColumns { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null DyeColumns gives an empty grid.
            _rows = (DyeColumns ?? new DyeCollection()).Select(d => new Dye(d.Name, d.Channel, d.IsEmpty)).ToList();
            dgDyes.ItemsSource = _rows;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            dgDyes.CommitEdit();
            var names = _rows.Select(d => (d.Name ?? "").Trim()).ToList();
            // Repeats are compared after trimming and with case: "FAM" and "FAM " clash, while
            // "FAM" and "fam" do not.
            if (names.Any(n => n.Length == 0) || names.Distinct().Count() != names.Count)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CustomizeDye.InvalidNames"));
                return;
            }
            for (int i = 0; i < _rows.Count; i++)
            {
                // Row i was built from item i of DyeColumns, so positions line up.
                DyeColumns[i].Name = names[i];
            }
            DialogResult = true;
        }
    }
}
