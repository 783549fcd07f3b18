using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.Core
{
    /// <summary>
    /// A frame around a block of selected plate cells (rows x cols from row r0, column c0), grabbed
    /// to drag the block. It adds itself to the adorner layer over the grid. Each Set*Move shifts it
    /// one cell while the block stays on the grid; RowChange and ColChange tell how far it moved.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private static readonly Pen FramePen = CreatePen();
        private readonly DataGridRow row;
        private readonly int r0, c0, rows, cols, rowCount, colCount;

        public DragAdorner(DataGridRow row, DataGridCell cell, int r0, int c0, int rows, int cols)
            : base(cell)
        {
            this.row = row;
            this.r0 = r0;
            this.c0 = c0;
            this.rows = rows;
            this.cols = cols;
            var grid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            rowCount = grid != null ? grid.Items.Count : r0 + rows;
            colCount = grid != null ? grid.Columns.Count : c0 + cols;
            Cursor = Cursors.SizeAll;
            var layer = AdornerLayer.GetAdornerLayer(cell);
            if (layer != null)
            {
                layer.Add(this);
            }
        }

        public int RowChange { get; private set; }

        public int ColChange { get; private set; }

        public void SetLeftMove()
        {
            Move(0, -1);
        }

        public void SetRightMove()
        {
            Move(0, 1);
        }

        public void SetTopMove()
        {
            Move(-1, 0);
        }

        public void SetBottomMove()
        {
            Move(1, 0);
        }

        private void Move(int rowStep, int colStep)
        {
            int top = r0 + RowChange + rowStep;
            int left = c0 + ColChange + colStep;
            if (top < 0 || left < 0 || top + rows > rowCount || left + cols > colCount)
            {
                return;
            }
            RowChange += rowStep;
            ColChange += colStep;
            InvalidateVisual();
        }

        /// <summary>Only the frame is drawn and hit, so a click inside the block still reaches the cells.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ((FrameworkElement)AdornedElement).ActualWidth;
            double height = row.ActualHeight;
            drawingContext.DrawRectangle(null, FramePen, new Rect(ColChange * width, RowChange * height, cols * width, rows * height));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.RoyalBlue, 3);
            pen.Freeze();
            return pen;
        }
    }
}
