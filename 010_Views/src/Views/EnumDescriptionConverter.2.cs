/*
 * Lets WPF bindings show enum values as their description text and turn that text back into enum
 * values, using ToString for values that are not enums.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed class EnumDescriptionConverter : IValueConverter
  {
    public object ConvertToString(object value)
    {
      if (value is Enum)
      {
        return EnumUtil.GetEnumDescription((Enum)value);
      }
      return value == null ? null : value.ToString();
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return ConvertToString(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return null;
      }

      string text = value.ToString();
      // Empty or whitespace-only text converts back to null rather than to an enum value.
      if (text.Trim() == string.Empty)
      {
        return null;
      }

      // The description is tried first and the member name second, so "Red" still converts when no
      // description equals it; text matching neither makes Enum.Parse throw.
      object enumValue = EnumUtil.GetEnumFromDescription(text, targetType);
      if (enumValue != null)
      {
        return enumValue;
      }

      return Enum.Parse(targetType, text);
    }
  }
}
