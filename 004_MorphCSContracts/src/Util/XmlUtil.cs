/*
 * Reads typed values from LINQ to XML elements and attributes, and writes them back. Each reader
 * looks up the named child element or attribute and returns a caller-given default, or null, when
 * it is absent. Otherwise the text is converted with Convert, Enum.Parse, Guid or DateTime
 * parsing: most readers throw on malformed text, while the TryParse-based ones return a fallback.
 * Most writers skip null, empty or default values, so reading such a value back yields the
 * reader's default. Protected variants pass text through StringProtector with a caller key (byte
 * arrays go through Base64 first), so a value must be read with the same key by the matching Get
 * method.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Morph.CSContracts.Logging;

namespace Morph.CSContracts.Util
{                                                               
    public static partial class XmlUtil
    {
        /// <summary>
        /// Every exception from parsing is caught, so any failure yields false with doc set to
        /// null, and the caller cannot tell why it failed.
        /// </summary>
        public static bool TryParse(string xml, out XDocument doc)
        {
            try
            {
                doc = XDocument.Parse(xml);
                return true;
            }
            catch (Exception) 
            {
                doc = null;
                return false;
            }
        }

        public static string GetXElementValue(XElement el, string elementName, string defaultValue = "")
        {
            // Only the first child with this name is read, and its Value joins all descendant
            // text. A present but empty element returns "" rather than the default.
            if (el.Element(elementName) == null) return defaultValue;
            return el.Element(elementName).Value;
        }

        public static int GetXElementIntValue(XElement el, string elementName, int defaultValue = 0)
        {
            if (el.Element(elementName) == null) return defaultValue;
            // Only absence yields the default. Present text that is empty or non-numeric throws
            // FormatException, and text beyond the int range throws OverflowException.
            return Convert.ToInt32(el.Element(elementName).Value);
        }

        public static long GetXElementLongValue(XElement el, string elementName, long defaultValue = 0)
        {
            if (el.Element(elementName) == null) return defaultValue;
            return Convert.ToInt64(el.Element(elementName).Value);
        }

        public static int? GetXElementNullableIntValue(XElement el, string elementName, int? defaultValue = null)
        {
            var xe = el.Element(elementName);
            if (xe == null) return defaultValue;
            // Unlike the plain int reader, a present but blank element such as "<n> </n>" also
            // yields the default instead of throwing.
            if (string.IsNullOrWhiteSpace(xe.Value)) return defaultValue;
            return Convert.ToInt32(xe.Value);
        }

        public static bool GetXElementBoolValue(XElement el, string elementName, bool defaultValue = false)
        {
            if (el.Element(elementName) == null) return defaultValue;
            // Convert.ToBoolean accepts only "true" or "false", ignoring case. Text such as "1" or
            // "yes" throws FormatException.
            return Convert.ToBoolean(el.Element(elementName).Value);
        }

        public static T GetXElementEnumValue<T>(XElement el, string elementName, T defaultValue = default(T))
        {
            if (el.Element(elementName) == null) return defaultValue;
            // There is no fallback around EnumUtil.GetEnumFromName, so whatever that call does
            // with an unknown name reaches the caller.
            return EnumUtil.GetEnumFromName<T>(el.Element(elementName).Value);
        }

        public static T SafeGetXElementEnumValue<T>(XElement el, string elementName, T defaultValue = default(T))
            where T : struct
        {
            if (el.Element(elementName) == null) return defaultValue;
            T? value = EnumUtil.SafeGetEnumFromName<T>(el.Element(elementName).Value);
            // A null from SafeGetEnumFromName becomes the caller's default, so an unrecognised
            // name and a missing element give the same result.
            return value.GetValueOrDefault(defaultValue);
        }

        public static Guid GetXElementGuidValue(XElement el, string elementName)
        {
            // An absent element gives Guid.Empty, but present text that is not a GUID throws
            // FormatException.
            if (el.Element(elementName) == null) return Guid.Empty;
            return Guid.Parse(el.Element(elementName).Value);
        }

        public static DateTime GetXElementDateTimeValue(XElement el, string elementName, DateTime defaultValue = default(DateTime))
        {
            if (el.Element(elementName) == null) return defaultValue;
            // Convert.ToDateTime uses the current culture, so a month/day string can be read as
            // day/month on another machine.
            return Convert.ToDateTime(el.Element(elementName).Value);
        }

        public static DateTime? GetXElementNullableDateTimeValue(XElement el, string elementName, DateTime? defaultValue = null)
        {
            if (el.Element(elementName) == null) return defaultValue;
            // The default covers only absence. An empty element throws FormatException rather than
            // returning null.
            return Convert.ToDateTime(el.Element(elementName).Value);
        }

        public static Guid? GetXElementNullableGuidValue(XElement el, string elementName)
        {
            var elemAsString = el.Element(elementName)?.Value;
            // An absent element gives a null string, which Guid.TryParse rejects. Absence and
            // malformed text therefore both return null without throwing.
            if (!Guid.TryParse(elemAsString, out Guid result)) return null;
            return result;
        }
        internal static string GetProtectedXElementValue(XElement el, string elementName, string key)
        {
            // An empty default is passed so that an absent element and an empty element both skip
            // decryption.
            string value=GetXElementValue(el, elementName, string.Empty);
            if (!string.IsNullOrEmpty(value))
            {
                return StringProtector.Decrypt(value, key);
            }

            return value;
        }

        /// <summary>
        /// With decode set, escapes made by XmlConvert.EncodeName are reversed, for example
        /// "a_x0020_b" back to "a b".
        /// With allowEmpty false, an empty value reads as null, like an absent one.
        /// </summary>
        public static string GetXAttributeValue(XElement el, string attributeName, bool returnEmptyStringIfNotFound = true, bool decode = false, bool allowEmpty = true)
        {
            // Recurses one level with returnEmptyStringIfNotFound false, then keeps only strings
            // of length above zero. Absent and empty attributes both become null, and
            // returnEmptyStringIfNotFound is ignored on this path.
            if (!allowEmpty) return GetXAttributeValue(el, attributeName, false, decode) is { Length: > 0 } value ? value : null;
            if (el.Attribute(attributeName) == null) return returnEmptyStringIfNotFound ? string.Empty : null;
            // Decoding is applied only when the attribute exists.
            if (decode) return XmlConvert.DecodeName(el.Attribute(attributeName).Value);         
            return el.Attribute(attributeName).Value;
        }

        public static string GetXAttributeValue(XElement el, string attributeName, string defaultValue)
        {
            // With a string third argument, this overload is chosen instead of the bool one. An
            // empty attribute returns "", not the default.
            if (el.Attribute(attributeName) == null) return defaultValue;
            return el.Attribute(attributeName).Value;
        }

        public static int GetXAttributeIntValue(XElement el, string attributeName, int defaultValue = 0)
        {
            if (el.Attribute(attributeName) == null) return defaultValue;
            return Convert.ToInt32(el.Attribute(attributeName).Value);
        }

        public static int? GetXAttributeNullableIntValue(XElement el, string attributeName)
        {
            if (el.Attribute(attributeName) == null) return null;
            // Unlike GetXAttributeNullableBoolValue, an empty attribute here throws
            // FormatException instead of returning null.
            return Convert.ToInt32(el.Attribute(attributeName).Value);
        }

        public static bool GetXAttributeBoolValue(XElement el, string attributeName, bool defaultValue = false)
        {
            if (el.Attribute(attributeName) == null) return defaultValue;
            return Convert.ToBoolean(el.Attribute(attributeName).Value);
        }

        public static bool? GetXAttributeNullableBoolValue(XElement el, string attributeName)
        {
            var val = el.Attribute(attributeName)?.Value;
            // Absent and empty attributes both give null. Any other text must be "true" or
            // "false", ignoring case, or Convert.ToBoolean throws.
            if (string.IsNullOrEmpty(val)) return null;
            return Convert.ToBoolean(val);
        }

        public static double GetXAttributeDoubleValue(XElement el, string attributeName, CultureInfo cultureInfo = null, double defaultValue = 0)
        {
            if (el.Attribute(attributeName) == null) return defaultValue;
            // Falls back to the invariant culture, so "1.5" reads as one and a half on every
            // machine. A culture that uses a comma as its decimal separator would change this.
            if (cultureInfo == null) cultureInfo = CultureInfo.InvariantCulture;
            return Convert.ToDouble(el.Attribute(attributeName).Value, cultureInfo);
        }

        public static double? GetXAttributeNullableDoubleValue(XElement el, string attributeName, CultureInfo cultureInfo = null)
        {
            if (el.Attribute(attributeName) == null) return null;
            if (cultureInfo == null) cultureInfo = CultureInfo.InvariantCulture;
            return Convert.ToDouble(el.Attribute(attributeName).Value, cultureInfo);
        }

        public static decimal GetXAttributeDecimalValue(XElement el, string attributeName, CultureInfo cultureInfo = null, decimal defaultValue = 0)
        {
            if (el.Attribute(attributeName) == null) return defaultValue;
            if (cultureInfo == null) cultureInfo = CultureInfo.InvariantCulture;
            // Uses the same invariant-culture fallback as the double reader. Text such as "2,50"
            // under the invariant culture does not mean two and a half.
            return Convert.ToDecimal(el.Attribute(attributeName).Value, cultureInfo);
        }

        public static T GetXAttributeEnumValue<T>(XElement el, string attributeName, T defaultValue = default(T))
        {
            if (el.Attribute(attributeName) == null) return defaultValue;
            // Enum.Parse is case-sensitive and also accepts numeric text and comma-separated flag
            // names. An unknown name throws ArgumentException, as does a T that is not an enum,
            // since T has no constraint.
            return (T) Enum.Parse(typeof(T),el.Attribute(attributeName).Value);
        }

        public static T? GetXAttributeNullableEnumValue<T>(XElement el, string attributeName)
            where T : struct
        {
            if (el.Attribute(attributeName) == null) return null;
            // Enum.Parse behaves as in GetXAttributeEnumValue: only absence gives null, and
            // unknown text throws.
            T value = (T)Enum.Parse(typeof(T), el.Attribute(attributeName).Value);
            return value;
        }

        public static Guid GetXAttributeGuidValue(XElement el, string attributeName)
        {
            if (el.Attribute(attributeName) == null) return Guid.Empty;
            return Guid.Parse(el.Attribute(attributeName).Value);
        }

        public static Guid? GetXAttributeNullableGuidValue(XElement el, string attributeName)
        {
            if (el.Attribute(attributeName) == null) return null;
            // Only absence gives null. Present text that is not a GUID, including empty text,
            // throws FormatException.
            return Guid.Parse(el.Attribute(attributeName).Value);
        }

        public static DateTime GetXAttributeDateTimeValue(XElement el, string attributeName)
        {
            // Parses with the current culture. Absence and parse failure both return new
            // DateTime(0), which equals DateTime.MinValue, so a caller cannot tell them apart from
            // a stored minimum.
            if (el.Attribute(attributeName) != null && DateTime.TryParse(el.Attribute(attributeName).Value, out DateTime result))
            {
                return result;
            }

            return new DateTime(0);
        }

        public static DateTime? GetXAttributeNullableDateTimeValue(XElement el, string attributeName)
        {
            if (el.Attribute(attributeName) == null) return null;
            // Parses with the invariant culture, so it reads the "M/d/yyyy" text that
            // AddDateAttribute writes. Unparsable text gives null instead of throwing.
            if (DateTime.TryParse(el.Attribute(attributeName).Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }

            return null;
        }

        public static DateTime? GetXAttributeRoundtripDateTimeValue(XElement el, string attributeName)
        {
            var val = el.Attribute(attributeName)?.Value;
            if (string.IsNullOrEmpty(val)) return null;
            // RoundtripKind preserves the Kind encoded by the "o" format. A trailing Z gives Utc,
            // an offset gives Local converted time, and no suffix gives Unspecified.
            if (!DateTime.TryParse(val, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var result))
            {
                return null;
            }

            return result;
        }

        public static DateTime? GetXElementRoundtripDateTimeValue(XElement el, string elementName,
            DateTime? defaultValue = null)
        {
            // The parameter is reassigned to the child element. The caller's default is returned
            // only for absence; unparsable text returns null, not the default.
            el = el.Element(elementName);
            if (el == null)
            {
                return defaultValue;
            }

            if (!DateTime.TryParse(el.Value, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var result))
            {
                return null;
            }

            return result;
        }

        #region Add XML Element and Attribute Helper Methods

        public static void AddRoundtripDateAttribute(XElement el, string attributeName, DateTime? date)
        {
            if (!date.HasValue) return;
            // The "o" format keeps full tick precision and the Kind suffix, which
            // GetXAttributeRoundtripDateTimeValue restores. A null date writes nothing.
            el.Add(new XAttribute(attributeName, date.Value.ToString("o", CultureInfo.InvariantCulture)));
        }

        public static void AddRoundtripDateTimeElement(XElement el, string attributeName, DateTime? dateTime)
        {
            if (!dateTime.HasValue) return;
            // Despite the parameter name, a child element is written. The "o" format is
            // culture-independent, so the missing culture argument does not change the output.
            // GetXElementRoundtripDateTimeValue reads it back.
            el.Add(new XElement(attributeName, dateTime.Value.ToString("o")));
        }

        public static void AddStringAttributeIfNotEmpty(XElement el, string attributeName, string value, bool encode = false)
        {
            if (string.IsNullOrEmpty(value)) return;
            // Null and empty values are skipped here, so GetXAttributeValue later returns its
            // not-found result instead of "".
            AddStringAttribute(el, attributeName, value, encode);
        }

        public static void AddStringAttribute(XElement el, string attributeName, string value, bool encode = false)
        {
            if (encode)
            {
                // EncodeName escapes characters not allowed in XML names as _xHHHH_ sequences.
                // GetXAttributeValue with decode true reverses them.
                el.Add(new XAttribute(attributeName, XmlConvert.EncodeName(value))); 
                return;
            }

            // A null value is not skipped here; the XAttribute constructor throws
            // ArgumentNullException for it.
            el.Add(new XAttribute(attributeName, value));
        }

        public static void AddStringElementIfNotNull(XElement el, string elementName, string value)
        {
            if (value == null) return;
            // An empty string is still written, as an empty element that GetXElementValue reads
            // back as "" rather than as the default.
            el.Add(new XElement(elementName, value));
        }

        public static void AddStringElementIfNotEmpty(XElement el, string elementName, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            el.Add(new XElement(elementName, value));
        }

        public static void AddCDataElementIfNotEmpty(XElement el, string elementName, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            // Wrapping the text in CDATA leaves the element's Value unchanged for readers; only
            // the serialized form differs.
            el.Add(new XElement(elementName, new XCData(value)));
        }

        internal static void AddProtectedStringElement(XElement el, string elementName, string value, string key)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Read back with GetProtectedXElementValue and the same key. Null or empty values
                // produce no element at all.
                el.Add(new XElement(elementName, StringProtector.Encrypt(value, key)));
            }
        }

        public static void AddEnumAttributeIfNotDefault<T>(XElement el, string attributeName, T value, T defaultValue)
        {
            // The object constructor of XAttribute stores the enum's name, which is what
            // Enum.Parse in the enum attribute readers expects.
            if (value.Equals(defaultValue)) return;
            el.Add(new XAttribute(attributeName, value));
        }

        public static void AddIntAttributeIfNotDefault(XElement el, string attributeName, int value, int defaultValue)
        {
            // The number is written in invariant form, and an omitted attribute reads back through
            // GetXAttributeIntValue only when that reader is given the same default.
            if (value == defaultValue) return;
            el.Add(new XAttribute(attributeName, value));
        }

        /// <summary>
        /// Written in the invariant culture (read back by GetXAttributeNullableDateTimeValue), and no time part
        /// is written.
        /// </summary>
        public static void AddDateAttribute(XElement el, string attributeName, DateTime value)
        {
            el.Add(new XAttribute(attributeName, value.ToString("M/d/yyyy", CultureInfo.InvariantCulture)));
        }

        public static void AddDateTimeAttribute(XElement el, string attributeName, DateTime value)
        {
            // No culture is given, so the ':' characters use the current culture's time separator.
            // zzz writes an offset such as +02:00, taken from the local zone unless Kind is Utc.
            el.Add(new XAttribute(attributeName, value.ToString("yyyy-MM-dd HH:mm:ss.fff zzz")));
        }



        public static void AddAttribute(XElement el, string attributeName, object value)
        {
            // Validation in CreateAttribute applies, so a null or reference-type value throws
            // before anything is added.
            el.Add(CreateAttribute(attributeName, value));
        }

        public static XAttribute CreateAttribute(string attributeName, object value)
        {
            // Enums are value types, so only strings and value types pass. A null value matches
            // none of the checks and throws the generic Exception.
            if (!(value is string) && 
                !(value is ValueType) &&
                !(value is Enum)) throw new Exception("Incompatible type supplied as XML attribute value"); 
            return new XAttribute(attributeName, value);
        }

        /// <summary>
        /// As an extension method it can be called on the element directly. A null name or value is
        /// skipped silently, while a non-null reference type other than string still throws.
        /// </summary>
        public static void AddNullableValueAttribute(this XElement el, string attributeName, object value)
        {
            if (attributeName == null || value == null) return;
            el.Add(CreateAttribute(attributeName, value));
        }

        #endregion

        #region Additional Helper Methods

        public static bool HasInvalidXmlChars(string text)
        {
            // IsXmlChar checks single UTF-16 units, so each half of a surrogate pair, for example
            // in an emoji, counts as invalid.
            return text.Any(c =>
                !XmlConvert.IsXmlChar(c)
            );
        }

        #endregion

        internal static string GetProtectedXAttributeValue(XElement el, string attributeName, string key)
        {
            // Uses the overload that returns "" when the attribute is absent, so absent and empty
            // attributes both return "" without decrypting.
            string value=GetXAttributeValue(el, attributeName);
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return StringProtector.Decrypt(value, key);
        }

        internal static void AddProtectedStringAttribute(XElement el, string attributeName, string value, string key)
        {
            if (!string.IsNullOrEmpty(value))
            {
                el.Add(new XAttribute(attributeName, StringProtector.Encrypt(value, key)));
            }
        }

        internal static byte[] GetProtectedXAttributeBytes(XElement el, string attributeName, string key)
        {
            // Decrypts first, then Base64-decodes, reversing AddProtectedBytesAttribute. An absent
            // or empty attribute gives null rather than an empty array.
            string value=GetProtectedXAttributeValue(el, attributeName, key);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			else 
			{
				return Convert.FromBase64String(value);
			}
        }

        internal static void AddProtectedBytesAttribute(XElement el, string attributeName, byte[] bytes, string key)
        {
            // Nothing is written when CollectionUtil.IsListNullOrEmpty returns true for the array.
            if (CollectionUtil.IsListNullOrEmpty(bytes)) return;
            string base64=Convert.ToBase64String(bytes);
            AddProtectedStringAttribute(el, attributeName, base64, key);
        }

        public static string GetParsedFieldName(string fieldName, string basePath, ParseXmlColumnNamesMode columnNamesMode)
        {
            // NameOnly keeps the last segment, so "a/b/c" becomes "c". When that segment is empty,
            // as for "" or "a/", the last segment of basePath is used instead.
            if (columnNamesMode == ParseXmlColumnNamesMode.NameOnly)
            {
                fieldName = GetLastPathSegment(fieldName);
                if (fieldName == string.Empty) fieldName = GetLastPathSegment(basePath);
            }
            else if (columnNamesMode == ParseXmlColumnNamesMode.FullPath)
            {
                // With an empty basePath, the field name is kept as given.
                if (basePath == string.Empty) 
                {
                    // do nothing
                }
                else 
                {
                    if (fieldName == string.Empty)
                    {
                        fieldName = basePath;
                    }
                    else if (fieldName.StartsWith("../") &&
                        basePath.EndsWith(fieldName.Substring(3)))
                    {
                        // A parent reference that names the base path's own last step, such as
                        // "../item" with basePath "root/item", resolves to basePath itself.
                        fieldName = basePath;
                    }
                    else
                    {
                        // A plain relative name is joined with a slash, so "price" under
                        // "root/item" becomes "root/item/price".
                        fieldName = basePath + "/" + fieldName;
                    }
                }
            }

            // replace bracket chars
            return fieldName.Replace('[', '{').Replace(']', '}');
        }

        internal static string GetLastPathSegment(string path)
        {
            // Examples: "a/b/c" gives "c", "abc" has no slash and is returned whole, and "a/"
            // gives "".
            int index=path.LastIndexOf('/');
			if (index < 0)
			{
				return path;
			}
			else 
			{
				return path = path.Substring(index + 1);
			}
        }
    }
}
