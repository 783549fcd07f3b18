using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// One well cell of the plate: the well name, each target as a square of its dye colour
    /// holding its task letter, the sample colour and name; an omitted well is faded and crossed.
    /// </summary>
    public partial class WellNew : UserControl
    {
        /// <summary>The well shown (an AnalysisResultWellViewModel, a plate row's RowWells[i]).</summary>
        public static readonly DependencyProperty WellDependency = DependencyProperty.Register(
            "Well", typeof(AnalysisResultWellViewModel), typeof(WellNew),
            new PropertyMetadata(null, (d, e) => ((WellNew)d).gridWell.DataContext = e.NewValue));

        public WellNew()
        {
            InitializeComponent();
            gridWell.DataContext = null;
        }
    }

    /// <summary>The letter a target's task shows in a well: U, S, N, NC, PC; none for no task.</summary>
    public class WellTaskLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value is AssayTaskType ? (AssayTaskType)value : AssayTaskType.None)
            {
                case AssayTaskType.UnKnown: return "U";
                case AssayTaskType.Standard: return "S";
                case AssayTaskType.NTC: return "N";
                case AssayTaskType.NegativeControl: return "NC";
                case AssayTaskType.PositiveControl: return "PC";
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The brush of a sample's Color column; transparent for no sample or no colour.</summary>
    public class WellSampleBrushConverter : IValueConverter
    {
        private static readonly ColumnDef ColorColumn = new ColumnDef { Name = KnownColumns.Color, DataType = ColumnDataType.Color };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = ColorColumn.Parse((value as Sample)?.Get(KnownColumns.Color));
            return color == null ? Brushes.Transparent : new SolidColorBrush(((System.Drawing.Color)color).DrawingColor2MediaColor());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
