// Stand-in for the outside library WPFToolkit, written from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Wpf = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public class DataGridRow : Wpf.DataGridRow
    {
        public DataGridRow()
        {
            // Unlike the toolkit's row, which takes its look from its default theme style, this
            // stub fixes its template in the constructor from the DataGridTemplates resources of
            // the current thread.
            Template = DataGridTemplates.Instance.Row;
        }
    }

    public class DataGridCell : Wpf.DataGridCell
    {
    }

    /// <summary>The border around a column header's content.</summary>
    public class DataGridHeaderBorder : Border
    {
    }

    /// <summary>One cell of the grid (row item and column); converts both ways with WPF's.</summary>
    public struct DataGridCellInfo
    {
        private readonly Wpf.DataGridCellInfo info;

        public DataGridCellInfo(Wpf.DataGridCell cell)
        {
            info = new Wpf.DataGridCellInfo(cell);
        }

        public DataGridCellInfo(object item, Wpf.DataGridColumn column)
        {
            info = new Wpf.DataGridCellInfo(item, column);
        }

        private DataGridCellInfo(Wpf.DataGridCellInfo info)
        {
            this.info = info;
        }

        public object Item => info.Item;

        public DataGridColumn Column => info.Column as DataGridColumn;

        public static implicit operator Wpf.DataGridCellInfo(DataGridCellInfo cell) => cell.info;

        public static implicit operator DataGridCellInfo(Wpf.DataGridCellInfo cell) => new DataGridCellInfo(cell);

        public override bool Equals(object obj) => obj is DataGridCellInfo && info.Equals(((DataGridCellInfo)obj).info);

        public override int GetHashCode() => info.GetHashCode();
    }

    public enum DataGridLengthUnitType
    {
        Auto = Wpf.DataGridLengthUnitType.Auto,
        Pixel = Wpf.DataGridLengthUnitType.Pixel,
        SizeToCells = Wpf.DataGridLengthUnitType.SizeToCells,
        SizeToHeader = Wpf.DataGridLengthUnitType.SizeToHeader,
        Star = Wpf.DataGridLengthUnitType.Star,
    }

    /// <summary>A column width; converts both ways with WPF's, and from a width in pixels.</summary>
    public struct DataGridLength
    {
        private readonly Wpf.DataGridLength length;

        public DataGridLength(double pixels)
        {
            length = new Wpf.DataGridLength(pixels);
        }

        public DataGridLength(double value, DataGridLengthUnitType type)
        {
            length = new Wpf.DataGridLength(value, (Wpf.DataGridLengthUnitType)type);
        }

        private DataGridLength(Wpf.DataGridLength length)
        {
            this.length = length;
        }

        public static implicit operator Wpf.DataGridLength(DataGridLength length) => length.length;

        public static implicit operator DataGridLength(Wpf.DataGridLength length) => new DataGridLength(length);

        public static implicit operator DataGridLength(double pixels) => new DataGridLength(pixels);
    }

    public enum DataGridSelectionUnit
    {
        Cell = Wpf.DataGridSelectionUnit.Cell,
        FullRow = Wpf.DataGridSelectionUnit.FullRow,
        CellOrRowHeader = Wpf.DataGridSelectionUnit.CellOrRowHeader,
    }

    public class DataGridSortingEventArgs : Wpf.DataGridSortingEventArgs
    {
        public DataGridSortingEventArgs(Wpf.DataGridColumn column)
            : base(column)
        {
        }
    }

    public class DataGridBeginningEditEventArgs : Wpf.DataGridBeginningEditEventArgs
    {
        public DataGridBeginningEditEventArgs(Wpf.DataGridColumn column, Wpf.DataGridRow row, RoutedEventArgs editingEventArgs)
            : base(column, row, editingEventArgs)
        {
        }
    }

    public class SelectedCellsChangedEventArgs : EventArgs
    {
        internal SelectedCellsChangedEventArgs(Wpf.SelectedCellsChangedEventArgs e)
        {
            AddedCells = e.AddedCells.Select(c => (DataGridCellInfo)c).ToList();
            RemovedCells = e.RemovedCells.Select(c => (DataGridCellInfo)c).ToList();
        }

        public IList<DataGridCellInfo> AddedCells { get; }

        public IList<DataGridCellInfo> RemovedCells { get; }
    }
}
