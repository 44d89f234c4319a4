using System;
using System.Globalization;
using System.Xml.Linq;

namespace Morph.FSContracts
{
    /// <summary>
    /// Small helpers shared by the F# contracts: the failure for a case that cannot happen, number
    /// tests, and reading and writing XML settings.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>
        /// Stops with "System error. " and the message, for a case the program never expects; the
        /// return type only lets it stand where a value is needed.
        /// </summary>
        public static T systemfail<T>(string message) => throw new Exception("System error. " + message);

        /// <summary>Disposes x when it is disposable; anything else (null too) is left alone.</summary>
        public static void disposer(object x)
        {
            if (x is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        /// <summary>True when x has no fractional part: 3.0 is integral, 2.5 is not.</summary>
        public static bool isIntegral(decimal x) => decimal.Truncate(x) == x;

        /// <summary>The value of the attribute; a missing attribute throws.</summary>
        public static string xattr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(XName.Get(name));
            if (attribute == null)
            {
                throw new FormatException(string.Format("Attribute '{0}' is missing on element '{1}'", name, element.Name));
            }
            return attribute.Value;
        }

        /// <summary>The text of the child element; a missing element throws.</summary>
        public static string xstr(XElement element, string name)
        {
            XElement child = element.Element(XName.Get(name));
            if (child == null)
            {
                throw new FormatException(string.Format("Element '{0}' is missing in element '{1}'", name, element.Name));
            }
            return child.Value;
        }

        /// <summary>Adds an attribute (the value written invariantly) and returns the element.</summary>
        public static XElement xaddattr<T>(string name, T value, XElement element)
        {
            element.Add(new XAttribute(XName.Get(name), ToXmlText(value)));
            return element;
        }

        /// <summary>Adds a child element holding the value and returns the parent.</summary>
        public static XElement xadd<T>(string name, T value, XElement element)
        {
            element.Add(new XElement(XName.Get(name), ToXmlText(value)));
            return element;
        }

        /// <summary>The element's text, or "" when there is no element.</summary>
        public static string xValueOrEmptyString(XElement element) => element == null ? string.Empty : element.Value;

        /// <summary>The element's text read as a boolean, or false when there is no element.</summary>
        public static bool xValueOrFalse(XElement element) => element != null && System.Xml.XmlConvert.ToBoolean(element.Value.Trim().ToLowerInvariant());

        private static object ToXmlText<T>(T value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value;
            }
        }
    }
}
