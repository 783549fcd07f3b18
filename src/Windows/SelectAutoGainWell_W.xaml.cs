/*
 * Shows the experiment's plate as a grid of well names and lets the user pick one well for auto
 * gain, or choose automatic well selection instead. Exper and SelectedWellName must be set before
 * the window loads, because loading builds the grid from the plate's row and column counts and
 * preselects the current well. The chosen well name, or the localized auto-select text, is
 * returned in SelectedWellName together with a true DialogResult.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;
using DataGridCellInfo = Microsoft.Windows.Controls.DataGridCellInfo;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class SelectAutoGainWell_W : ISelectAutoGainWellWindow
    {
        public SelectAutoGainWell_W()
        {
            InitializeComponent();
        }

        public Experiment Exper { get; set; }
        public string SelectedWellName { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
            style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));

            var table = new DataTable();
            for (var col = 0; col < Exper.Plate.PlateType.ColumnCount; col++)
            {
                var colName = "c" + col;
                // Grid columns bind to table columns c0, c1 and so on, while their headers show
                // 1-based numbers; btnOk_Click maps a header back to its index.
                dgPlate.Columns.Add(new DataGridTextColumn
                {
                    Header = (col + 1).ToString(),
                    Width = 45,
                    ElementStyle = style,   // for center alignment
                    Binding = new Binding(colName),
                });
                table.Columns.Add(colName);
            }
            for (var row = 0; row < Exper.Plate.PlateType.RowCount; row++)
            {
                var dr = table.NewRow();
                for (var col = 0; col < Exper.Plate.PlateType.ColumnCount; col++)
                {
                    // Wells are numbered row by row: with 12 columns, row 1 column 2 is index
                    // 1*12+2 = 14.
                    dr[col] = Exper.Plate.GetWellName(row * Exper.Plate.PlateType.ColumnCount + col);
                }
                table.Rows.Add(dr);
            }
            dgPlate.ItemsSource = table.DefaultView;

            // A name like B3 preselects a cell at row 'B'-'A' = 1 and column 3-1 = 2; names longer
            // than three characters, or whose letter is past the plate's last row, select nothing.
            if (SelectedWellName.Length <= 3 &&
                SelectedWellName[0] >= 'A' && SelectedWellName[0] < 'A' + Exper.Plate.PlateType.RowCount)
            {
                var row = SelectedWellName[0] - 'A';
                var col = int.Parse(SelectedWellName.Substring(1)) - 1;
                dgPlate.SelectedCells.Add(new DataGridCellInfo(DataGridHelper.GetCell(dgPlate, row, col)));
            }
            btnOk.IsEnabled = false;    // 因为SelectedCells.Add不会产生DataGridCellInfo.IsSelected=true的事件
            // Auto-select is offered only when the current choice is not already automatic.
            btnAutoSelectWell.IsEnabled = SelectedWellName != I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell");

            // OK follows the selection: a click moves CurrentCell before it selects the cell, and
            // Ctrl+click deselects it without moving CurrentCell.
            dgPlate.CurrentCellChanged += dgPlate_CurrentCellChanged;
            dgPlate.SelectedCellsChanged += dgPlate_CurrentCellChanged;
        }

        private void dgPlate_CurrentCellChanged(object sender, EventArgs e)
        {
            btnOk.IsEnabled = dgPlate.SelectedCells.Count > 0;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected cell is used: header "3" gives ordinal 2, which reads column
            // c2 of that row.
            var cellInfo = dgPlate.SelectedCells[0];
            var dr = (DataRowView)cellInfo.Item;
            SelectedWellName = (string)dr[int.Parse(cellInfo.Column.Header.ToString()) - 1];
            this.DialogResult = true;
        }

        private void btnAutoSelectWell_Click(object sender, RoutedEventArgs e)
        {
            // The localized auto-select text is returned as the well name, the same text
            // Window_Loaded compares against.
            SelectedWellName = I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell");
            this.DialogResult = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
