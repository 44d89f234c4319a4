using System;
using System.ComponentModel;
using System.Linq;
using Morph.CSContracts.Localization;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Label lookups go through Localizer, so results depend on the current localization; a value
    /// with no DescriptionAttribute falls back to its own name.
    /// </summary>
    public static class LocalizedEnumUtil
    {
        public static string GetEnumDescription(Enum value)
        {
            // Only the first DescriptionAttribute is used, and the field is the first that holds the
            // value (a value named more than once, an alias, is described by its first name), so a
            // combined flags value or an undefined number finds no field here.
            System.Reflection.FieldInfo field = value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value));
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return field.Name;
            else
                return Localizer.Localize(attributes[0].Description);
        }

        public static string GetEnumDescription(object value)
        {
            return LocalizedEnumUtil.GetEnumDescription((Enum)value);
        }

        public static string[] GetEnumDescriptions<T>()
        {
            // A value the enum names more than once (an alias) is listed once.
            var values = Enum.GetValues(typeof(T)).Cast<object>().Distinct().ToArray();
            var strDescriptions = new string[values.Length];
            for (int i = 0; i <= values.Length - 1; i++)
            {
                strDescriptions[i] = GetEnumDescription((System.Enum)values.GetValue(i));
            }
            return strDescriptions;
        }

        /// <summary>
        ///  Used for looking up the underlying enum value of a localized string
        /// </summary>
        public static object GetEnumFromDescription(string description, Type enumType)
        {
            // GetFields also returns the instance field holding the underlying value, so a label
            // equal to that field's name matches it too.
            foreach (var field in enumType.GetFields())
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (CollectionUtil.IsListNullOrEmpty(attributes))
                {
                    if (field.Name == description)
                        return field.GetValue(null);
                }
                else if (Localizer.Localize(attributes[0].Description) == description)
                {
                    return field.GetValue(null);
                }
            }

            // Returns null when no name or translated label matches.
            return null;
        }
    }
}
