/*
 * Zooms one cell in each listed grid by rewriting row heights and column widths, then restores
 * them later. ZoomIn records each definition's size in the shared saved map the first time it
 * touches it, then sets the chosen row and column to 1* and every other one to 0. ZoomOut writes
 * the recorded sizes back and empties the map, so the next ZoomIn records afresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// Enlarges one cell of each given grid: ZoomIn gives its row and column all the room (the others
    /// 0), ZoomOut puts back the sizes they had before.
    /// </summary>
    public class GridCellZoomer
    {
        private readonly ZoomCellPosition[] cells;
        /// <summary>
        /// Keyed by the definition object, so a row touched by several ZoomIn calls keeps the size
        /// it had before the first one.
        /// </summary>
        private readonly Dictionary<DefinitionBase, GridLength> saved = new Dictionary<DefinitionBase, GridLength>();

        public GridCellZoomer(params ZoomCellPosition[] cells)
        {
            this.cells = cells;
        }

        public void ZoomIn()
        {
            foreach (var cell in cells)
            {
                var rows = cell.Grid.RowDefinitions;
                var columns = cell.Grid.ColumnDefinitions;
                for (int i = 0; i < rows.Count; i++)
                {
                    Save(rows[i], rows[i].Height);
                    // With 3 rows and Row = 1 the heights become 0, 1*, 0; a Row outside
                    // 0..Count-1 leaves every row at 0.
                    rows[i].Height = Size(i == cell.Row);
                }
                for (int i = 0; i < columns.Count; i++)
                {
                    Save(columns[i], columns[i].Width);
                    columns[i].Width = Size(i == cell.Column);
                }
            }
        }

        public void ZoomOut()
        {
            foreach (var pair in saved)
            {
                var row = pair.Key as RowDefinition;
                if (row != null)
                {
                    row.Height = pair.Value;
                }
                else
                {
                    ((ColumnDefinition)pair.Key).Width = pair.Value;
                }
            }
            saved.Clear();
        }

        private void Save(DefinitionBase definition, GridLength length)
        {
            // Without this check a second ZoomIn would record the 0 or 1* set by the first, and
            // ZoomOut could not bring back the earlier layout.
            if (!saved.ContainsKey(definition))
            {
                saved[definition] = length;
            }
        }

        private static GridLength Size(bool zoomed)
        {
            return zoomed ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        public class ZoomCellPosition
        {
            public ZoomCellPosition(Grid grid, int row, int column)
            {
                Grid = grid;
                Row = row;
                Column = column;
            }

            public Grid Grid { get; private set; }
            public int Row { get; private set; }
            public int Column { get; private set; }
        }
    }
}
