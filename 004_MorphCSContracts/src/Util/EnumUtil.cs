using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Morph.CSContracts.Util;

public static class EnumUtil
{
    public static string GetEnumDescription(Enum value) {
            // No field holds a combined flags value or an undefined number, so the call fails for
            // such values. A value named more than once (an alias) is described by its first name.
            FieldInfo field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value));
            DescriptionAttribute[] CustomAttributes = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first DescriptionAttribute is used; without one the member name is
            // returned.
            return CustomAttributes.Length == 0 ? field.Name : CustomAttributes[0].Description;
        }

        /// <summary>
        /// Throws InvalidCastException when the value is not an enum.
        /// </summary>
        public static string GetEnumDescription(object value) {
            return EnumUtil.GetEnumDescription((Enum) value);
        }

        public static string[] GetEnumDescriptions<T>() {
            // A value the enum names more than once (an alias) is listed once.
            Array values = Enum.GetValues(typeof (T)).Cast<object>().Distinct().ToArray();
            string[] descriptions = new string[values.Length];
            // Descriptions come back in the order returned by Enum.GetValues, one per value.
            for (int idx = 0; idx <= values.Length - 1; ++idx)
                descriptions[idx] = EnumUtil.GetEnumDescription((Enum) values.GetValue(idx));
            return descriptions;
        }

        public static object GetEnumFromDescription(string description, Type enumType) {
            // With no DescriptionAttribute the member name is matched instead, so either form
            // finds the field.
            foreach (FieldInfo field in enumType.GetFields()) {
                DescriptionAttribute[] CustomAttributes = (DescriptionAttribute[]) field.GetCustomAttributes(typeof (DescriptionAttribute), false);
                if (CollectionUtil.IsListNullOrEmpty<DescriptionAttribute>(CustomAttributes)) {
                    if (field.Name == description)
                        return field.GetValue(null);
                }
                else if (CustomAttributes[0].Description == description)
                    return field.GetValue(null);
            }
            // No match gives null, never an exception.
            return null;
        }

        public static T GetEnumFromName<T>(string name) {
            return (T) Enum.Parse(typeof (T), name);
        }

        public static T GetEnumFromName<T>(string name, T defaultValue) {
            // Only null or empty falls back to the default; any other unknown name still throws
            // from Enum.Parse.
            return !string.IsNullOrEmpty(name) ? EnumUtil.GetEnumFromName<T>(name) : defaultValue;
        }

        public static T? SafeGetEnumFromName<T>(string name) where T : struct {
            T enumFromName;
            // Failure gives an empty nullable rather than the enum's zero value.
            return Enum.TryParse<T>(name, out enumFromName) ? new T?(enumFromName) : new T?();
        }
}
