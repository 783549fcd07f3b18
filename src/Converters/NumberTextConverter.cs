/*
 * Formats a double binding value as text, using the format string given as the converter
 * parameter; other values pass through unchanged, and converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.UI.Converters
{
    /// <summary>A number as text in the format the parameter gives ("0.00" by default); not-a-number shows nothing.</summary>
    public class NumberTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
            {
                return value;
            }
            double number = (double)value;
            // Example: 3.14159 with no parameter gives "3.14"; NaN or infinity gives an empty
            // string.
            return double.IsNaN(number) || double.IsInfinity(number) ? "" : number.ToString(parameter as string ?? "0.00", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
