using System;
using System.Text;
using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Values that may be long or hold any character (passwords, key files): each is kept in a child element of
    /// its own, in one attribute of that element, as Base64 (strings as their UTF-16 bytes).
    /// </summary>
    public static partial class XmlUtil
    {
        /// <summary>
        /// Adds the element elementName with the text in attributeName; a null or empty text adds nothing.
        /// </summary>
        public static void WriteLargeUnicodeString(XElement el, string attributeName, string value, string elementName)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            WriteByteArray(el, attributeName, Encoding.Unicode.GetBytes(value), elementName);
        }

        /// <summary>
        /// The text WriteLargeUnicodeString wrote; empty when the element or its attribute is missing.
        /// </summary>
        public static string ReadLargeUnicodeString(XElement el, string attributeName, string elementName)
        {
            byte[] bytes = ReadByteArray(el, attributeName, elementName);
            return bytes == null ? string.Empty : Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Adds the element elementName with the bytes in attributeName; null adds nothing.
        /// </summary>
        public static void WriteByteArray(XElement el, string attributeName, byte[] value, string elementName)
        {
            if (value == null)
            {
                return;
            }
            el.Add(new XElement(elementName, new XAttribute(attributeName, Convert.ToBase64String(value))));
        }

        /// <summary>
        /// The bytes WriteByteArray wrote; null when the element or its attribute is missing.
        /// </summary>
        public static byte[] ReadByteArray(XElement el, string attributeName, string elementName)
        {
            string text = el.Element(elementName)?.Attribute(attributeName)?.Value;
            return text == null ? null : Convert.FromBase64String(text);
        }
    }
}
