using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// ContractsUtil's, StringUtil's, EnumUtil's and Localizer's helpers in the form most callers write them, as extension
    /// methods ("Amount".ColumnName(), aggregation.GetEnumDescription()); each one calls the method of the same
    /// name there. Those classes keep plain static methods, which files importing them with "using static" call
    /// by their simple names.
    /// </summary>
    public static class ContractsExtensions
    {
        /// <summary>
        /// The text with its placeholders ({0}, {1}, ...) filled with the values, as string.Format does.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The text with a backslash put before each character Markdown would read as markup (emphasis, code,
        /// links, headings, table cells), so a documentation table shows it as written; line breaks become
        /// spaces, so a table row stays on one line. A null text gives an empty one.
        /// </summary>
        public static string EscapeForMarkdown(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var result = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                    case '`':
                    case '*':
                    case '_':
                    case '[':
                    case ']':
                    case '<':
                    case '>':
                    case '#':
                    case '|':
                        result.Append('\\').Append(c);
                        break;
                    case '\r':
                        break;
                    case '\n':
                        result.Append(' ');
                        break;
                    default:
                        result.Append(c);
                        break;
                }
            }
            return result.ToString();
        }

        public static string ColumnName(this string name)
        {
            return ContractsUtil.ColumnName(name);
        }

        public static string ParameterName(this string name)
        {
            return ContractsUtil.ParameterName(name);
        }

        public static string TableName(this string name)
        {
            return ContractsUtil.TableName(name);
        }

        public static DateTime? CellToDateTime(this Morph.FSContracts.Cell cell)
        {
            return ContractsUtil.CellToDateTime(cell);
        }

        public static string GetDisplayName(this Type type)
        {
            return ContractsUtil.GetDisplayName(type);
        }

        public static string InCurlyBraces(this string str)
        {
            return StringUtil.InCurlyBraces(str);
        }

        public static string LowercaseFirst(this string s)
        {
            return StringUtil.LowercaseFirst(s);
        }

        public static string UppercaseFirst(this string s)
        {
            return StringUtil.UppercaseFirst(s);
        }

        public static string AbbreviateWithEllipsis(this string str, int maxLength)
        {
            return StringUtil.AbbreviateWithEllipsis(str, maxLength);
        }

        /// <summary>
        /// AddDocumentationTextBlockPreformatted under the name the steps call for their (parameterized) texts.
        /// </summary>
        public static void AddToDocumentation(this string text, Step step, Appendices appendices, int threshold)
        {
            text.AddDocumentationTextBlockPreformatted(step, appendices, threshold);
        }

        /// <summary>
        /// string.Format with the text as the format (", {0}".formatWith(value)).
        /// </summary>
        public static string formatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string ToOrdinal(this int number)
        {
            return ContractsUtil.ToOrdinal(number);
        }

        /// <summary>
        /// The same as GetEnumDescription.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            return EnumUtil.GetEnumDescription(value);
        }

        /// <summary>
        /// The same as GetEnumDescription.
        /// </summary>
        public static string ToDisplayName(this Enum value)
        {
            return EnumUtil.GetEnumDescription(value);
        }

        /// <summary>
        /// The thousand separator as DocumentationUtil.GetThousandSeparatorDescription names it.
        /// </summary>
        public static string ToDisplayName(this ThousandSeparator thousandSeparator, DecimalSeparator decimalSeparator, bool capitalize)
        {
            return DocumentationUtil.GetThousandSeparatorDescription(thousandSeparator, decimalSeparator, capitalize);
        }

        public static string GetEnumDescription(this Enum value)
        {
            return EnumUtil.GetEnumDescription(value);
        }

        /// <summary>
        /// The same as GetEnumDescription (the value's Description attribute, else its name).
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return EnumUtil.GetEnumDescription(value);
        }

        /// <summary>
        /// The items' texts joined by ", " (for example "Sum of [A], Count of [B]"); an empty or null sequence
        /// gives an empty text.
        /// </summary>
        public static string ToCommaDelimitedString(this IEnumerable items)
        {
            return items == null ? string.Empty : string.Join(", ", items.Cast<object>().Select(i => i?.ToString() ?? string.Empty));
        }

        /// <summary>
        /// True when value equals one of the choices (enum members, strings: ordinal).
        /// </summary>
        public static bool IsOneOf<T>(this T value, params T[] choices)
        {
            return choices != null && choices.Contains(value);
        }

        /// <summary>
        /// True for a path that is not rooted (relative to the project file's folder); an empty path counts as relative.
        /// </summary>
        public static bool IsRelativePath(this string path)
        {
            return string.IsNullOrEmpty(path) || !System.IO.Path.IsPathRooted(path);
        }

        public static string InQuotes(this string str) => StringUtil.InQuotes(str);

        public static string InQuotes(this IEnumerable<string> strings) => StringUtil.InQuotes(strings);

        public static string InDoubleQuotes(this string str) => StringUtil.InDoubleQuotes(str);

        public static string FormatAsMissing(this string name, bool isMissing) => ContractsUtil.FormatAsMissing(name, isMissing);

        public static string Localize(this string text) => Localization.Localizer.Localize(text);

        public static string InDoubleQuotes(this IEnumerable<string> strings) => StringUtil.InDoubleQuotes(strings);

        public static string InParentheses(this string str) => StringUtil.InParentheses(str);

        public static string InAngleBrackets(this string str) => StringUtil.InAngleBrackets(str);

        public static string PrependIfNotStartsWith(this string str, string prepend) => StringUtil.PrependIfNotStartsWith(str, prepend);

        public static string RemoveLeft(this string str, int length) => StringUtil.RemoveLeft(str, length);

        public static string Left(this string str, int length) => StringUtil.Left(str, length);

        public static string RemoveIfStartsWith(this string str, string remove) => StringUtil.RemoveIfStartsWith(str, remove);

        public static string RemoveIfEndsWith(this string str, string remove) => StringUtil.RemoveIfEndsWith(str, remove);

        public static bool AreStringsEqualCaseInsensitive(this string str1, string str2) => StringUtil.AreStringsEqualCaseInsensitive(str1, str2);

        public static bool StringContainsCaseInsensitive(this string str1, string str2) => StringUtil.StringContainsCaseInsensitive(str1, str2);

        public static void EnsureNonEmptyStringArgument(this string value, string argumentName) => StringUtil.EnsureNonEmptyStringArgument(value, argumentName);

        /// <summary>
        /// The names of the parameters a text refers to as {Name} (the form ParameterCollection.InsertInText
        /// replaces), each once, in order of their first use.
        /// </summary>
        public static List<string> CollectParamNames(this string text)
        {
            List<string> names = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return names;
            }

            foreach (Match m in Regex.Matches(text, @"\{([^{}\r\n]+)\}"))
            {
                string name = m.Groups[1].Value;
                if (!names.Contains(name))
                {
                    names.Add(name);
                }
            }
            return names;
        }

        /// <summary>
        /// Adds a text whose line breaks and spacing are kept: in the step while it has at most threshold lines
        /// (or the threshold is 0, the documentation dialog's "No appendices"), else as an appendix that the step refers to.
        /// </summary>
        public static void AddDocumentationTextBlockPreformatted(this string text, Step step, Appendices appendices, int threshold)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            int lines = text.Split('\n').Length;
            if (threshold <= 0 || lines <= threshold || appendices == null)
            {
                step.AddParagraph(text);
                return;
            }

            Appendix appendix = new Appendix(new Paragraph(text));
            appendices.Add(appendix);
            step.AddParagraph(new AppendixRef(appendix));
        }

        /// <summary>
        /// The name the query and custom SQL documentation call <see cref="AddDocumentationTextBlockPreformatted"/> by.
        /// </summary>
        public static void AddLimitedSizeStringToDocumentationStep(this string text, Step step, Appendices appendices, int threshold)
        {
            text.AddDocumentationTextBlockPreformatted(step, appendices, threshold);
        }
    }
}
