using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// XmlUtil's element helpers in the form most callers write them, as extension methods
    /// (data.GetXAttributeIntValue("Left", 0)); each one calls the XmlUtil method of the same name.
    /// XmlUtil itself keeps plain static methods, which files importing it with "using static" call by
    /// their simple names.
    /// </summary>
    public static class XmlUtilExtensions
    {
        public static string GetXElementValue(this XElement el, string elementName, string defaultValue = "")
        {
            return XmlUtil.GetXElementValue(el, elementName, defaultValue);
        }

        public static int GetXElementIntValue(this XElement el, string elementName, int defaultValue = 0)
        {
            return XmlUtil.GetXElementIntValue(el, elementName, defaultValue);
        }

        public static long GetXElementLongValue(this XElement el, string elementName, long defaultValue = 0)
        {
            return XmlUtil.GetXElementLongValue(el, elementName, defaultValue);
        }

        public static int? GetXElementNullableIntValue(this XElement el, string elementName, int? defaultValue = null)
        {
            return XmlUtil.GetXElementNullableIntValue(el, elementName, defaultValue);
        }

        public static bool GetXElementBoolValue(this XElement el, string elementName, bool defaultValue = false)
        {
            return XmlUtil.GetXElementBoolValue(el, elementName, defaultValue);
        }

        public static T GetXElementEnumValue<T>(this XElement el, string elementName, T defaultValue = default(T))
        {
            return XmlUtil.GetXElementEnumValue<T>(el, elementName, defaultValue);
        }

        public static T SafeGetXElementEnumValue<T>(this XElement el, string elementName, T defaultValue = default(T)) where T : struct
        {
            return XmlUtil.SafeGetXElementEnumValue<T>(el, elementName, defaultValue);
        }

        public static Guid GetXElementGuidValue(this XElement el, string elementName)
        {
            return XmlUtil.GetXElementGuidValue(el, elementName);
        }

        public static DateTime GetXElementDateTimeValue(this XElement el, string elementName, DateTime defaultValue = default(DateTime))
        {
            return XmlUtil.GetXElementDateTimeValue(el, elementName, defaultValue);
        }

        public static DateTime? GetXElementNullableDateTimeValue(this XElement el, string elementName, DateTime? defaultValue = null)
        {
            return XmlUtil.GetXElementNullableDateTimeValue(el, elementName, defaultValue);
        }

        public static Guid? GetXElementNullableGuidValue(this XElement el, string elementName)
        {
            return XmlUtil.GetXElementNullableGuidValue(el, elementName);
        }

        /// <summary>
        /// With makeTrim set, the value is returned without leading and trailing white space.
        /// With sourceCaseCanVary set, the attribute is found by its name ignoring case ("type" for "Type").
        /// With allowEmptyStrings false, an empty value reads as null, like an absent one.
        /// </summary>
        public static string GetXAttributeValue(this XElement el, string attributeName, bool returnEmptyStringIfNotFound = true, bool decode = false, bool makeTrim = false, bool sourceCaseCanVary = false, bool allowEmptyStrings = true)
        {
            if (sourceCaseCanVary && el.Attribute(attributeName) == null)
            {
                var attribute = el.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, attributeName, StringComparison.OrdinalIgnoreCase));
                if (attribute != null)
                    attributeName = attribute.Name.LocalName;
            }
            string value = XmlUtil.GetXAttributeValue(el, attributeName, returnEmptyStringIfNotFound, decode);
            value = makeTrim ? value?.Trim() : value;
            return allowEmptyStrings || !string.IsNullOrEmpty(value) ? value : null;
        }

        public static string GetXAttributeValue(this XElement el, string attributeName, string defaultValue)
        {
            return XmlUtil.GetXAttributeValue(el, attributeName, defaultValue);
        }

        public static int GetXAttributeIntValue(this XElement el, string attributeName, int defaultValue = 0)
        {
            return XmlUtil.GetXAttributeIntValue(el, attributeName, defaultValue);
        }

        public static int? GetXAttributeNullableIntValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeNullableIntValue(el, attributeName);
        }

        public static bool GetXAttributeBoolValue(this XElement el, string attributeName, bool defaultValue = false)
        {
            return XmlUtil.GetXAttributeBoolValue(el, attributeName, defaultValue);
        }

        public static bool? GetXAttributeNullableBoolValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeNullableBoolValue(el, attributeName);
        }

        public static double GetXAttributeDoubleValue(this XElement el, string attributeName, CultureInfo cultureInfo = null, double defaultValue = 0)
        {
            return XmlUtil.GetXAttributeDoubleValue(el, attributeName, cultureInfo, defaultValue);
        }

        public static double? GetXAttributeNullableDoubleValue(this XElement el, string attributeName, CultureInfo cultureInfo = null)
        {
            return XmlUtil.GetXAttributeNullableDoubleValue(el, attributeName, cultureInfo);
        }

        public static decimal GetXAttributeDecimalValue(this XElement el, string attributeName, CultureInfo cultureInfo = null, decimal defaultValue = 0)
        {
            return XmlUtil.GetXAttributeDecimalValue(el, attributeName, cultureInfo, defaultValue);
        }

        public static T GetXAttributeEnumValue<T>(this XElement el, string attributeName, T defaultValue = default(T))
        {
            return XmlUtil.GetXAttributeEnumValue<T>(el, attributeName, defaultValue);
        }

        public static T? GetXAttributeNullableEnumValue<T>(this XElement el, string attributeName) where T : struct
        {
            return XmlUtil.GetXAttributeNullableEnumValue<T>(el, attributeName);
        }

        public static Guid GetXAttributeGuidValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeGuidValue(el, attributeName);
        }

        public static Guid? GetXAttributeNullableGuidValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeNullableGuidValue(el, attributeName);
        }

        public static DateTime GetXAttributeDateTimeValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeDateTimeValue(el, attributeName);
        }

        public static DateTime? GetXAttributeNullableDateTimeValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeNullableDateTimeValue(el, attributeName);
        }

        public static DateTime? GetXAttributeRoundtripDateTimeValue(this XElement el, string attributeName)
        {
            return XmlUtil.GetXAttributeRoundtripDateTimeValue(el, attributeName);
        }

        public static DateTime? GetXElementRoundtripDateTimeValue(this XElement el, string elementName,
            DateTime? defaultValue = null)
        {
            return XmlUtil.GetXElementRoundtripDateTimeValue(el, elementName, defaultValue);
        }

        public static void AddRoundtripDateAttribute(this XElement el, string attributeName, DateTime? date)
        {
            XmlUtil.AddRoundtripDateAttribute(el, attributeName, date);
        }

        public static void AddRoundtripDateTimeElement(this XElement el, string attributeName, DateTime? dateTime)
        {
            XmlUtil.AddRoundtripDateTimeElement(el, attributeName, dateTime);
        }

        public static void AddStringAttributeIfNotEmpty(this XElement el, string attributeName, string value, bool encode = false)
        {
            XmlUtil.AddStringAttributeIfNotEmpty(el, attributeName, value, encode);
        }

        public static void AddStringAttribute(this XElement el, string attributeName, string value, bool encode = false)
        {
            XmlUtil.AddStringAttribute(el, attributeName, value, encode);
        }

        public static void AddStringElementIfNotNull(this XElement el, string elementName, string value)
        {
            XmlUtil.AddStringElementIfNotNull(el, elementName, value);
        }

        public static void AddStringElementIfNotEmpty(this XElement el, string elementName, string value)
        {
            XmlUtil.AddStringElementIfNotEmpty(el, elementName, value);
        }

        public static void AddCDataElementIfNotEmpty(this XElement el, string elementName, string value)
        {
            XmlUtil.AddCDataElementIfNotEmpty(el, elementName, value);
        }

        public static void AddEnumAttributeIfNotDefault<T>(this XElement el, string attributeName, T value, T defaultValue = default)
        {
            XmlUtil.AddEnumAttributeIfNotDefault<T>(el, attributeName, value, defaultValue);
        }

        public static void AddIntAttributeIfNotDefault(this XElement el, string attributeName, int value, int defaultValue)
        {
            XmlUtil.AddIntAttributeIfNotDefault(el, attributeName, value, defaultValue);
        }

        public static void AddDateAttribute(this XElement el, string attributeName, DateTime value)
        {
            XmlUtil.AddDateAttribute(el, attributeName, value);
        }

        public static void AddDateTimeAttribute(this XElement el, string attributeName, DateTime value)
        {
            XmlUtil.AddDateTimeAttribute(el, attributeName, value);
        }

        public static void AddAttribute(this XElement el, string attributeName, object value)
        {
            XmlUtil.AddAttribute(el, attributeName, value);
        }

        /// <summary>
        /// XmlUtil.lsd as an extension (data.lsd("password", key)): a secret attribute encrypted under key.
        /// </summary>
        public static string lsd(this XElement el, string attributeName, string key)
        {
            return XmlUtil.lsd(el, attributeName, key);
        }

        public static void lsd(this XElement el, string attributeName, string value, string key)
        {
            XmlUtil.lsd(el, attributeName, value, key);
        }

        public static string lsc(this XElement el, string attributeName, string key)
        {
            return XmlUtil.lsc(el, attributeName, key);
        }

        public static void lsc(this XElement el, string attributeName, string value, string key)
        {
            XmlUtil.lsc(el, attributeName, value, key);
        }

        /// <summary>
        /// The same pair under the names the ServiceNow connector calls.
        /// </summary>
        public static string GetXAttributeValueAndDecryptIt(this XElement el, string attributeName, string key)
        {
            return XmlUtil.lsd(el, attributeName, key);
        }

        public static void AddStringAttributeIfNotEmpty_EncryptIt(this XElement el, string attributeName, string value, string key)
        {
            XmlUtil.lsd(el, attributeName, value, key);
        }

        /// <summary>
        /// The same pair under the names AnonymizeHashAction calls (data.SecretValue("Salt", key) reads,
        /// data.SecretValue("Salt", salt, key) writes).
        /// </summary>
        public static string SecretValue(this XElement el, string attributeName, string key)
        {
            return XmlUtil.lsd(el, attributeName, key);
        }

        public static void SecretValue(this XElement el, string attributeName, string value, string key)
        {
            XmlUtil.lsd(el, attributeName, value, key);
        }

        /// <summary>
        /// The value as an attribute of the given name (Value.CreateAttribute("value")).
        /// </summary>
        public static XAttribute CreateAttribute(this object value, string attributeName)
        {
            return XmlUtil.CreateAttribute(attributeName, value);
        }
    }
}
