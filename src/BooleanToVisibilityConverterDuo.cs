/*
 * Converts a bool binding value to Visible or Collapsed. The converter parameter, read as "Normal"
 * or "Inverted", decides whether true or false gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RendaTro.Excel.DbfMate.UI
{
    public sealed class BooleanToVisibilityConverterDuo : IValueConverter
    {
        private enum Parameters
        {
            Normal,
            Inverted
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool boolValue = (bool)value;
            // Enum.Parse is case-sensitive here, so the parameter must be exactly "Normal" or
            // "Inverted". A null parameter or any other text throws, and so does a non-bool value
            // in the cast above.
            Parameters direction = (Parameters)Enum.Parse(typeof(Parameters),
                                                          (string)parameter);

            if (direction == Parameters.Inverted)
                return !boolValue ? Visibility.Visible : Visibility.Collapsed;

            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
