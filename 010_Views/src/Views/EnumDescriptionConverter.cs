/*
 * Converts enum values to their description text for display, and converts text back to enum
 * values when bound input is written back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Morph.CSContracts.Util;
namespace Views
{
	internal sealed class EnumDescriptionConverter : IValueConverter
	{
		public EnumDescriptionConverter()
		{
		}
		public object FormatValue(object value)
		{
			if (value is Enum)
			{
				return EnumUtil.GetEnumDescription((Enum)value);
			}
			// Non-enum values are shown through ToString, and null stays null.
			return value == null ? null : value.ToString();
		}
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return FormatValue(value);
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
				if (value == null)
				{
					return null;
				}
				String text = value.ToString();
				// Null, empty or whitespace-only input gives null rather than an enum value.
				if (text.Trim() == string.Empty)
				{
					return null;
				}
				Object enumValue = EnumUtil.GetEnumFromDescription(text, targetType);
				if (enumValue != null)
				{
					return enumValue;
				}
				// When no description matches, the text is read as an enum member name or number;
				// Enum.Parse throws if neither fits.
				return Enum.Parse(targetType, text);
		}
	}
}
