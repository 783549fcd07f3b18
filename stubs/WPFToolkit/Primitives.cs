// Stand-in for the outside library WPFToolkit, written from the program's calls.
using System.Windows;
using Wpf = System.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls.Primitives
{
    public class DataGridColumnHeader : Wpf.DataGridColumnHeader
    {
        public DataGridColumnHeader()
        {
            Template = DataGridTemplates.Instance.ColumnHeader;
        }
    }

    /// <summary>Makes the toolkit's column headers.</summary>
    public class DataGridColumnHeadersPresenter : Wpf.DataGridColumnHeadersPresenter
    {
        public DataGridColumnHeadersPresenter()
        {
            Template = DataGridTemplates.Instance.ColumnHeadersPresenter;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridColumnHeader();
        }
    }

    /// <summary>Makes the toolkit's cells within a row.</summary>
    public class DataGridCellsPresenter : Wpf.DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCell();
        }
    }
}
