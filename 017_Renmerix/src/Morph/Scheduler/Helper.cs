using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// Text and XML helpers of the scheduler's files.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Removes every character of the list from the text.
        /// </summary>
        public static string stripv2(FSharpList<char> chars, string text)
            => text == null ? null : new string(text.Where(c => !chars.Contains(c)).ToArray());

        /// <summary>
        /// The first maxLength characters of the text; a shorter text is returned as it is.
        /// </summary>
        public static string truncate(int maxLength, string text)
            => text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);

        /// <summary>
        /// The element's value; empty when the element is missing.
        /// </summary>
        public static string xValueOrEmptyString(XElement element) => element == null ? string.Empty : element.Value;

        /// <summary>
        /// The element's value read as an XML boolean ("true", "1"); false when the element is
        /// missing.
        /// </summary>
        public static bool xValueOrFalse(XElement element) => element != null && XmlConvert.ToBoolean(element.Value.Trim().ToLowerInvariant());

        /// <summary>
        /// Adds a child element holding the value (written the XML way: "true", round-trip dates)
        /// and returns the parent.
        /// </summary>
        public static XElement xadd<T>(string name, T value, XElement element)
        {
            element.Add(new XElement(XName.Get(name), value));
            return element;
        }

        /// <summary>
        /// Matches the text against the pattern: Some with the values of the pattern's groups (the
        /// whole match left out) when it matches, None when it does not.
        /// </summary>
        public static FSharpOption<FSharpList<string>> regexTest(string pattern, string text)
        {
            var match = Regex.Match(text, pattern);
            return match.Success
                ? FSharpOption<FSharpList<string>>.Some(ListModule.OfSeq(match.Groups.Cast<Group>().Skip(1).Select(g => g.Value)))
                : null;
        }
    }
}
