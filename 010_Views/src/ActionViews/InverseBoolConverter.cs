/*
 * A binding converter that negates a bool in both directions; null, UnsetValue or any non-bool
 * value returns Binding.DoNothing, leaving the target unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ActionViews
{
    internal sealed class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            if (value is bool)
            {
                var b = (bool) value;
                return !b;
            }

            return Binding.DoNothing;
        }

        /// <summary>
        /// Negation is its own inverse, so converting back applies the same rule as Convert.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            if (value is bool)
            {
                var b = (bool) value;
                return !b;
            }

            return Binding.DoNothing;
        }
    }
}
