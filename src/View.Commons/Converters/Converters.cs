using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.Commons.Converters
{
    /// <summary>A colour (WPF or System.Drawing) to a brush of it; a brush back to its colour.</summary>
    public class MyColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color)
            {
                var c = (System.Drawing.Color)value;
                value = Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            return brush == null ? Binding.DoNothing : brush.Color;
        }
    }

    /// <summary>A number to another number type (int? to double? and back); null stays null.</summary>
    public class NullableNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : System.Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    /// <summary>Seconds (int) to a time of day shown as minutes and seconds, and back.</summary>
    public class SecondsToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int ? (object)DateTime.Today.AddSeconds((int)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime ? (int)((DateTime)value).TimeOfDay.TotalSeconds : Binding.DoNothing;
        }
    }

    /// <summary>
    /// A step's temperature to the top of its box in the method editor, one pixel a degree below
    /// 100 °C; a box dragged to a top gives the temperature there (4 to 100 °C, to 0.1).
    /// </summary>
    public class TempToTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 100 - System.Convert.ToDouble(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Round(Math.Min(100, Math.Max(4, 100 - System.Convert.ToDouble(value, culture))), 1);
        }
    }
}
