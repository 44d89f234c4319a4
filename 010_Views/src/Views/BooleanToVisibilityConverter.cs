/*
 * Maps a boolean binding value to a WPF Visibility for one-way bindings. True gives Visible, while
 * false or null gives Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Morph;

namespace Views
{
	/// <summary>
	/// Only when XAML support a 'nullable bool'
	/// </summary>
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public sealed class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(Visibility))
			{
				throw new InvalidOperationException(Localization.ThrowCap(Strings.ID_ThatConversionCannotBePerformed));
			}
			// Unboxing a null value to a nullable bool yields an empty value. A non-bool value
			// throws InvalidCastException.
			Nullable<bool> r = (Nullable<bool>)value;
			return r.HasValue && r.Value ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Conversion back is refused, so this converter only supports one-way bindings.
			throw new NotSupportedException();
		}

		#endregion
	}
}
