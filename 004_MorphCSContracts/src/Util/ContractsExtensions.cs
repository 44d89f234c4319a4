using System;
using System.Collections;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// ContractsUtil's, StringUtil's and EnumUtil's helpers in the form most callers write them, as extension
    /// methods ("Amount".ColumnName(), aggregation.GetEnumDescription()); each one calls the method of the same
    /// name there. Those classes keep plain static methods, which files importing them with "using static" call
    /// by their simple names.
    /// </summary>
    public static class ContractsExtensions
    {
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

        public static string GetEnumDescription(this Enum value)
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
    }
}
