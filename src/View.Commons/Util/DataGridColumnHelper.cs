using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Windows.Controls;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridTemplateColumn = Microsoft.Windows.Controls.DataGridTemplateColumn;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>
    /// Columns of the toolkit's DataGrid bound to a path of the row item. A path "Column.Value"
    /// (a sample table cell) sorts by "Column", the cell itself, which orders by its value.
    /// </summary>
    public static class DataGridColumnHelper
    {
        public static DataGridColumn CreateTextColumn(string path, string header)
        {
            return new DataGridTextColumn { Binding = new Binding(path), Header = header, SortMemberPath = SortPath(path) };
        }

        /// <summary>A text column for whole numbers (the cell reads the typed text).</summary>
        public static DataGridColumn CreateIntegerColumn(string path, string header)
        {
            return CreateTextColumn(path, header);
        }

        /// <summary>A date picker in each cell.</summary>
        public static DataGridColumn CreateDateColumn(string path, string header)
        {
            var picker = new FrameworkElementFactory(typeof(DatePicker));
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            picker.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            return new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = picker }, Header = header, SortMemberPath = SortPath(path) };
        }

        /// <summary>A combo box in each cell; init gets the column and the combo box factory to set header, items and bindings.</summary>
        public static DataGridColumn CreateComboBoxColumn(string path, Action<DataGridColumn, FrameworkElementFactory> init)
        {
            var combo = new FrameworkElementFactory(typeof(ComboBox));
            var column = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = combo }, SortMemberPath = SortPath(path) };
            init(column, combo);
            return column;
        }

        private static string SortPath(string path)
        {
            return path.Split('.')[0];
        }
    }

    /// <summary>A template column whose cells show the value at Binding (not the whole row) through CellTemplate.</summary>
    public class DataGridCustomTemplateColumn : DataGridTemplateColumn
    {
        public BindingBase Binding { get; set; }

        protected override FrameworkElement GenerateElement(System.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter { ContentTemplate = CellTemplate };
            presenter.SetBinding(ContentPresenter.ContentProperty, Binding ?? new Binding());
            return presenter;
        }
    }
}
