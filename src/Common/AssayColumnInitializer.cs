using System.Windows;
using System.Windows.Markup;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>The SNP allele column of the target table: each row's allele (AlleleDspName) before its assay name, read only.</summary>
    public static class AssayColumnInitializer
    {
        private const string AlleleTemplate =
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<DockPanel><TextBlock Text='{Binding AlleleDspName}' Margin='2,0,6,0' VerticalAlignment='Center'/>" +
            "<TextBox x:Name='txtAssayName' Text='{Binding AssayName}' IsReadOnly='True'/></DockPanel></DataTemplate>";

        /// <summary>The assay column (the third) of the grid shows the alleles.</summary>
        public static void Initialize(DataGrid grid)
        {
            ((DataGridTemplateColumn)grid.Columns[2]).CellTemplate = (DataTemplate)XamlReader.Parse(AlleleTemplate);
        }
    }
}
