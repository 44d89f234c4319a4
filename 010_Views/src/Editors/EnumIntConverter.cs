/*
 * Converts an enum value to its int form for bindings, and turns an int back into the binding's
 * target enum type with Enum.ToObject.
 */
using System.Globalization;
using System.Windows.Data;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// EnumIntConverter
    /// </summary>
    public sealed class EnumIntConverter : IValueConverter
    {
        public object ToIntValue(object value)
        {
            // Unboxing fails with InvalidCastException unless the value is a boxed int or an
            // int-based enum.
            return (int)value;
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return this.ToIntValue(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return System.Enum.ToObject(targetType, value);
        }
    }
}

#pragma warning restore 1591
