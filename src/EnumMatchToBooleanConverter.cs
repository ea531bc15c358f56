/*
 * Two-way converter for binding a group of toggles to one enum property. Convert returns true when
 * the value's text matches the converter parameter, ignoring case. ConvertBack turns a true toggle
 * back into the enum member named by the parameter and returns null for false. Both directions
 * return early when the value or parameter is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Converter that links enum text to boolean value.
    /// </summary>
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter counts as no match.
            if (value == null || parameter == null)
                return false;

            // get string representation
            string checkValue = value.ToString();
            // Both sides are compared as text, e.g. an enum value Red with the parameter "red"
            // gives true, because the comparison ignores case.
            string targetValue = parameter.ToString();

            // match is encoded as boolean
            return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack expects a bool value. For true, Enum.Parse ignores case as Convert does,
            // so the parameter "red" gives the member Red.
            if (value == null || parameter == null)
                return null;

            // check argument
            bool useValue = (bool)value;

            // check for "empty" string ~ empty enum
            string targetValue = parameter.ToString();

            // not using the value (false) ~ null thus calling method gets back empty enum and treats it accordingly as it comes in consistant "enum" form
            if (!useValue)
                return null;

            // using it ~ is true
            return Enum.Parse(targetType, targetValue, true);
        }
    }
}
