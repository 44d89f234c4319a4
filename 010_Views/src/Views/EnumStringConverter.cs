/*
 * Converts values to display text for WPF bindings and back. Convert uses ToString, with null
 * shown as an empty string. ConvertBack first looks the text up as an enum description through
 * EnumUtil, then falls back to Enum.Parse on the target type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class EnumStringConverter : IValueConverter
    {
        public object ConvertToString(object value)
        {
            if (value == null)
                return string.Empty;

            return value.ToString();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToString(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var valueString = value.ToString();

            // Blank or whitespace-only text becomes null instead of being parsed.
            if (valueString.Trim() == String.Empty)
                return null;

            var result = EnumUtil.GetEnumFromDescription(valueString, targetType);

            if (result != null)
                return result;

            // Enum.Parse accepts a member name or numeric text and throws for anything else.
            return Enum.Parse(targetType, valueString);
        }
    }
}
