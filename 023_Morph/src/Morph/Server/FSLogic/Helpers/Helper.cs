using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// XML reading and writing shorthands of the server's configuration files: child elements and
    /// attributes by name, optional and boolean values, and builders that add to an element and
    /// return it.
    /// </summary>
    public static class Helper
    {
        /// <summary>The value of the named attribute; throws when the attribute is missing.</summary>
        public static string xattr(XElement x, string name) =>
            (x.Attribute(XName.Get(name)) ?? throw new InvalidOperationException($"Attribute '{name}' is missing in element '{x.Name}'.")).Value;

        /// <summary>The value of the named attribute, None when it is missing.</summary>
        public static FSharpOption<string> xattropt(XElement x, string name)
        {
            var attribute = x.Attribute(XName.Get(name));
            return attribute == null ? FSharpOption<string>.None : FSharpOption<string>.Some(attribute.Value);
        }

        /// <summary>The named attribute read as an XML boolean; throws when it is missing.</summary>
        public static bool xattrbool(XElement x, string name) => XmlConvert.ToBoolean(xattr(x, name).Trim().ToLowerInvariant());

        /// <summary>The value of the named child element; throws when the element is missing.</summary>
        public static string xstr(XElement x, string name) =>
            (x.Element(XName.Get(name)) ?? throw new InvalidOperationException($"Element '{name}' is missing in element '{x.Name}'.")).Value;

        /// <summary>The value of the named child element, None when it is missing.</summary>
        public static FSharpOption<string> xstropt(XElement x, string name)
        {
            var element = x.Element(XName.Get(name));
            return element == null ? FSharpOption<string>.None : FSharpOption<string>.Some(element.Value);
        }

        /// <summary>The named child element read as an XML boolean; throws when it is missing.</summary>
        public static bool xbool(XElement x, string name) => XmlConvert.ToBoolean(xstr(x, name).Trim().ToLowerInvariant());

        /// <summary>The element's value, or an empty string for a missing element.</summary>
        public static string xValueOrEmptyString(XElement element) => element == null ? string.Empty : element.Value;

        /// <summary>The element read as an XML boolean, or false for a missing element.</summary>
        public static bool xValueOrFalse(XElement element) => element != null && XmlConvert.ToBoolean(element.Value.Trim().ToLowerInvariant());

        /// <summary>The item elements inside the named list element; none when the list element is missing.</summary>
        public static IEnumerable<XElement> xlistx(XElement x, string listName, string itemName)
        {
            var list = x.Element(XName.Get(listName));
            return list == null ? Enumerable.Empty<XElement>() : list.Elements(XName.Get(itemName));
        }

        /// <summary>Adds an attribute to the element and returns the element.</summary>
        public static XElement xaddattr<T>(string name, T value, XElement x)
        {
            x.Add(new XAttribute(XName.Get(name), value));
            return x;
        }

        /// <summary>Adds a child element holding the value and returns the parent.</summary>
        public static XElement xadd<T>(string name, T value, XElement x)
        {
            x.Add(new XElement(XName.Get(name), value));
            return x;
        }

        /// <summary>
        /// Adds a child element holding the text, with every character XML can't hold replaced by
        /// U+FFFD, and returns the parent.
        /// </summary>
        public static XElement xadd_sanitization_replace(string name, string value, XElement x)
        {
            x.Add(new XElement(XName.Get(name), value == null ? null : ReplaceInvalidXmlChars(value)));
            return x;
        }

        private static string ReplaceInvalidXmlChars(string value)
        {
            StringBuilder sb = null;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                bool valid;
                if (char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    if (sb != null) sb.Append(c).Append(value[i + 1]);
                    i++;
                    continue;
                }

                valid = XmlConvert.IsXmlChar(c);
                if (!valid && sb == null)
                {
                    sb = new StringBuilder(value.Length);
                    sb.Append(value, 0, i);
                }

                if (sb != null) sb.Append(valid ? c : '\uFFFD');
            }

            return sb == null ? value : sb.ToString();
        }
    }
}
