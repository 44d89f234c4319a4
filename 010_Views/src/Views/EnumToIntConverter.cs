/*
 * Converts an enum to its int value for a WPF binding, and back again using the binding's target
 * enum type.
 */
using System.Windows.Data;

namespace Views
{
    public sealed class EnumToIntConverter : IValueConverter
    {
        public object ToInt(object value)
        {
            // The unboxing cast works only for enums whose underlying type is int; any other value
            // throws InvalidCastException.
            return (int)value;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToInt(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Enum.ToObject(targetType, value);
        }
    }
}
