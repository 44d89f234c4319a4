using System.Windows.Data;
using Morph.CSContracts.Util;
using System;
using System.Globalization;

namespace Editors
{
   #region class EnumDescriptionConverter

   /// <summary>
   /// Generic enum to string converter for binding enums to comboboxes.
   /// </summary>
   internal sealed class EnumDescriptionConverter : IValueConverter
   {
      public EnumDescriptionConverter()
      {
      }

      /// <summary>
      /// Convert gives the enum description when the member has one, otherwise ToString on the value;
      /// a null value gives null.
      /// </summary>
      public object ToDisplayText(object aValue)
      {
         if (aValue is Enum)
            return EnumUtil.GetEnumDescription((Enum)aValue);
         return aValue == null ? null : aValue.ToString();
      }


      // IValueConverter members

      public object Convert(object aValue, Type aType, object aParameter, CultureInfo aCulture)
      {
         return ToDisplayText(aValue);
      }

      public object ConvertBack(object aValue, Type aType, object aParameter, CultureInfo aCulture)
      {
         // Null, empty or whitespace input converts back to null instead of an enum value.
         if (aValue == null)
            return null;

         string s = aValue.ToString();

         if (s.Trim() == string.Empty)
            return null;

         // enum through description

         object result = EnumUtil.GetEnumFromDescription(s, aType);

         if (result != null)
            return result;

         // enum through name

         result = Enum.Parse(aType, s);

         return result;
      }
   }

   #endregion
}
