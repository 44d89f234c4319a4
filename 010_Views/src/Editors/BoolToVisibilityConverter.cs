/*
 * One-way binding converter that shows an element for a true boolean and collapses it for false or
 * null. It refuses any target type other than Visibility, and converting back is not supported.
 */
namespace Editors
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    [ValueConversion(typeof(bool), typeof (Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof (Visibility))
            {
                throw new InvalidOperationException("The target must be a Visibility value");
            }

            // A null value gives Collapsed. A value that is not a boolean makes this cast throw.
            bool? x = (bool?)value;

            return (x != null && x.Value == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
