// Stand-in for the outside library WPFToolkit, written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Wpf = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// The toolkit's DataGrid, handed on to WPF's own: rows, cells and column headers are the
    /// toolkit's types, and columns, selected cells and events are seen through the toolkit's types.
    /// </summary>
    public class DataGrid : Wpf.DataGrid
    {
        /// <summary>
        /// The WPFToolkit DataGrid is its own control built on MultiSelector. This stub derives
        /// from WPF's DataGrid instead, so it passes type checks for that class and gets its
        /// behaviour.
        /// </summary>
        public DataGrid()
        {
            Template = DataGridTemplates.Instance.Grid;
            Columns = new Collection<DataGridColumn>(new ConvertingList<DataGridColumn, Wpf.DataGridColumn>(base.Columns, c => (DataGridColumn)c, c => c));
            SelectedCells = new ConvertingList<DataGridCellInfo, Wpf.DataGridCellInfo>(base.SelectedCells, c => c, c => c);
        }

        /// <summary>
        /// The toolkit's Columns is an ObservableCollection. This stub's Columns is a plain
        /// Collection over the base grid's columns, so it raises no change events of its own, while
        /// items added or removed through it still reach the base columns.
        /// </summary>
        public new Collection<DataGridColumn> Columns { get; }

        public new IList<DataGridCellInfo> SelectedCells { get; }

        public new DataGridSelectionUnit SelectionUnit
        {
            get { return (DataGridSelectionUnit)base.SelectionUnit; }
            set { base.SelectionUnit = (Wpf.DataGridSelectionUnit)value; }
        }

        public new event EventHandler<SelectedCellsChangedEventArgs> SelectedCellsChanged;

        public new event EventHandler<DataGridSortingEventArgs> Sorting;

        public new event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }

        protected override void OnSelectedCellsChanged(Wpf.SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            SelectedCellsChanged?.Invoke(this, new SelectedCellsChangedEventArgs(e));
        }

        /// <summary>A handler that sets Handled keeps the grid from sorting on its own.</summary>
        protected override void OnSorting(Wpf.DataGridSortingEventArgs eventArgs)
        {
            var args = new DataGridSortingEventArgs(eventArgs.Column);
            Sorting?.Invoke(this, args);
            if (!args.Handled)
            {
                base.OnSorting(eventArgs);
            }
        }

        protected override void OnBeginningEdit(Wpf.DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            var args = new DataGridBeginningEditEventArgs(e.Column, e.Row, e.EditingEventArgs) { Cancel = e.Cancel };
            BeginningEdit?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        /// <summary>Generated columns become the toolkit's, so every column is one of its types.</summary>
        protected override void OnAutoGeneratingColumn(Wpf.DataGridAutoGeneratingColumnEventArgs e)
        {
            if (!(e.Column is DataGridColumn))
            {
                var column = e.Column is Wpf.DataGridCheckBoxColumn ? (DataGridBoundColumn)new DataGridCheckBoxColumn() : new DataGridTextColumn();
                column.Binding = (e.Column as Wpf.DataGridBoundColumn)?.Binding ?? new Binding(e.PropertyName);
                column.Header = e.Column.Header;
                column.SortMemberPath = e.Column.SortMemberPath;
                column.IsReadOnly = e.Column.IsReadOnly;
                e.Column = column;
            }
            base.OnAutoGeneratingColumn(e);
        }
    }

    /// <summary>A list seen through a conversion of its items.</summary>
    internal class ConvertingList<TOuter, TInner> : IList<TOuter>
    {
        private readonly IList<TInner> inner;
        private readonly Func<TInner, TOuter> toOuter;
        private readonly Func<TOuter, TInner> toInner;

        public ConvertingList(IList<TInner> inner, Func<TInner, TOuter> toOuter, Func<TOuter, TInner> toInner)
        {
            this.inner = inner;
            this.toOuter = toOuter;
            this.toInner = toInner;
        }

        public TOuter this[int index]
        {
            get { return toOuter(inner[index]); }
            set { inner[index] = toInner(value); }
        }

        public int Count => inner.Count;

        public bool IsReadOnly => inner.IsReadOnly;

        public void Add(TOuter item) => inner.Add(toInner(item));

        public void Clear() => inner.Clear();

        public bool Contains(TOuter item) => inner.Contains(toInner(item));

        public void CopyTo(TOuter[] array, int arrayIndex)
        {
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public IEnumerator<TOuter> GetEnumerator() => inner.Select(toOuter).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int IndexOf(TOuter item) => inner.IndexOf(toInner(item));

        public void Insert(int index, TOuter item) => inner.Insert(index, toInner(item));

        public bool Remove(TOuter item) => inner.Remove(toInner(item));

        public void RemoveAt(int index) => inner.RemoveAt(index);
    }
}
