/*
 * Turns a bound message key into its localized text for one-way bindings; writing back is not
 * supported and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>Shows a message key's text in XAML: {Binding Source=Key, Converter={StaticResource Message}}.</summary>
    public class MessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Because of this cast, a bound value that isn't a string throws InvalidCastException
            // instead of showing anything.
            return I18nHelper.GetMessage((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
