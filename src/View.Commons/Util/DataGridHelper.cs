using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Windows.Controls;
using ContentPresenter = System.Windows.Controls.ContentPresenter;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>Reaches the rows, cells and cell elements of a grid by index.</summary>
    public static class DataGridHelper
    {
        /// <summary>The row container of the item at the index, scrolled into view if need be.</summary>
        public static DataGridRow GetRow(DataGrid grid, int row)
        {
            var container = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (container == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[row]);
                container = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            }
            return container;
        }

        /// <summary>The cell at the row and column index, or null when it cannot be made.</summary>
        public static DataGridCell GetCell(DataGrid grid, int row, int col)
        {
            DataGridRow container = GetRow(grid, row);
            if (container == null)
            {
                return null;
            }
            container.ApplyTemplate();
            var presenter = Helpers.GetVisualChild<DataGridCellsPresenter>(container);
            if (presenter == null)
            {
                return null;
            }
            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
            if (cell == null)
            {
                grid.ScrollIntoView(container.Item, grid.Columns[col]);
                cell = presenter.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
            }
            return cell;
        }

        /// <summary>The element of the name in a template column's cell (column first, then row).</summary>
        public static object FindName(DataGrid grid, int col, int row, string name)
        {
            DataGridCell cell = GetCell(grid, row, col);
            var presenter = cell == null ? null : cell.Content as ContentPresenter;
            if (presenter == null || presenter.ContentTemplate == null)
            {
                return null;
            }
            presenter.ApplyTemplate();
            return presenter.ContentTemplate.FindName(name, presenter);
        }

        /// <summary>The element of the name anywhere in the cell's visual tree (column first, then row).</summary>
        public static object FindNameCustom(DataGrid grid, int col, int row, string name)
        {
            DataGridCell cell = GetCell(grid, row, col);
            return cell == null ? null : Helpers.FindVisualChildByName<FrameworkElement>(cell, name);
        }
    }
}
