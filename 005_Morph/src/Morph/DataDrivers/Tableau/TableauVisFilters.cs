/*
 * Turns Tableau view filters into text that Tableau accepts. Filters are keyed by name, overrides
 * replace the values of names that already exist, and each value is rewritten by a converter
 * chosen from the filter's type hint. The values of one filter are joined with '_' and filters are
 * joined with '&' for a query string, or kept as unescaped key/value pairs for embedding. Because
 * '_' separates values, literal underscores and '#' characters are escaped in Tableau's style
 * before any URL escaping.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.FSContracts;

namespace Morph.DataDrivers.Tableau
{
    public static class TableauVisFilters
    {
        /// <summary>
        /// Duplicate filter names throw, and so do overrides that name an unknown filter. An
        /// override swaps in its values through WithValues: Region=[East] overridden with [West]
        /// yields Region=[West].
        /// </summary>
        private static Dictionary<string, AppliedFilter> _ApplyFilterOverride(ICollection<TableauAssetFilter> viewFilters, ICollection<TableauAssetFilterOverride> viewFiltersOverride)
        {
            var filters = new Dictionary<string, AppliedFilter>();
            foreach (var filter in viewFilters)
            {
                if (filters.ContainsKey(filter.Name))
                    throw new Exception($"Filter '{filter.Name}' is defined multiple times");

                filters.Add(filter.Name, AppliedFilter.Create(filter));
            }

            foreach (var filter in viewFiltersOverride)
            {
                if (!filters.TryGetValue(filter.Name, out var existingFilter))
                    throw new Exception($"Filter '{filter.Name}' is not defined in the target view");

                filters[filter.Name] = existingFilter.WithValues(filter.Values);
            }

            return filters;
        }

        private static string _ApplyUrlEscape(string str)
        {
            return Uri.EscapeDataString(str);
        }

        private static string _PerformTableauValueReplacements(string str, bool escapeForUrl)
        {
            // Tableau translates underscore to space when interpreting query parameters,
            // So underscores are escaped with '#' and '#' symbols are escaped with "##"

            // First, replace literal '#' characters with "##";
            str = str.Replace("#", "##");

            // Then, escape all the underscores
            str = str.Replace("_", "#_");

            // The '#' doubling must come first, or the '#' added before each '_' would itself be
            // doubled. For example, 'a_b#c' becomes 'a_b##c', then 'a#_b##c', and with URL
            // escaping 'a%23_b%23%23c'.
            if (escapeForUrl)
                return Uri.EscapeDataString(str);
            return str;
        }

        /// <summary>
        /// Detects a format from this single value, then parses it exactly with the invariant
        /// culture. Any failure leaves result as default and returns false.
        /// </summary>
        private static bool _ParseDateTime(string str, out DateTime result)
        {
            if (DateTimeFormatDetector.DetectFormat(new[] { str }, true, out var format) == FormatDetectionResult.Success)
                if (DateTime.TryParseExact(str, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    return true;
            result = default;
            return false;
        }

        private static string _ConvertSingleStringFilterValue(string filterValue, bool escapeForUrl)
        {
            return _PerformTableauValueReplacements(Cell.New(filterValue).Content, escapeForUrl);
        }
        private static string _ConvertSingeDateTimeFilterValue(string filterValue, bool escapeForUrl)
        {
            // Text the format detector cannot parse is tried with DateTimeUtil.TryParseOADate. If
            // both fail, the original text is passed on with only the Tableau replacements
            // applied.
            if (_ParseDateTime(filterValue, out var dt) || DateTimeUtil.TryParseOADate(filterValue, ref dt))
            {
                // Midnight values keep only the date, whole-second values drop the fraction, and
                // all other values keep milliseconds. The space in the time forms becomes %20 only
                // when escaping.
                var dtStr = dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("yyyy-MM-dd") : dt.Millisecond == 0 ? dt.ToString("yyyy-MM-dd HH:mm:ss") : dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
                return _PerformTableauValueReplacements(dtStr, escapeForUrl);
            }
            else
            {
                return _PerformTableauValueReplacements(filterValue, escapeForUrl);
            }
        }

        private static string _ConvertSingleBooleanFilterValue(string filterValue, bool escapeForUrl)
        {
            static bool _CompareEquals(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

            // Matching ignores case for 'true' and 'false' and also accepts '1', '1.0', '0' and
            // '0.0'. These recognised cases emit lowercase 'true' or 'false', which need no
            // escaping.
            if (_CompareEquals(filterValue, bool.TrueString) || _CompareEquals(filterValue, "1") || filterValue == "1.0")
                return bool.TrueString.ToLowerInvariant();
            if (_CompareEquals(filterValue, bool.FalseString) || _CompareEquals(filterValue, "0") || filterValue == "0.0")
                return bool.FalseString.ToLowerInvariant();

            // The value is not convertible to a boolean, so just forward it as-is.
            // Tableau will probably throw an exception but there may be some edge cases
            // that we are not aware of so let the service do its own formatting and validation
            return _PerformTableauValueReplacements(filterValue, escapeForUrl);
        }

        private static Func<string, bool, string> _GetValueConverter(TableauFilterTypeHint typeHint)
        {
            // Any hint other than the three handled here throws UnsupportedEnumValueException when
            // the converter is requested, before any value is converted.
            return typeHint switch
            {
                TableauFilterTypeHint.TextOrNumber => _ConvertSingleStringFilterValue,
                TableauFilterTypeHint.Boolean => _ConvertSingleBooleanFilterValue,
                TableauFilterTypeHint.DateOrTime => _ConvertSingeDateTimeFilterValue,
                _ => throw new UnsupportedEnumValueException(typeHint)
            };
        }

        public static string ConvertFilterValue(string filterValue, TableauFilterTypeHint filterTypeHint, bool escapeForUrl)
        {
            var conv = _GetValueConverter(filterTypeHint);
            return conv(filterValue, escapeForUrl);
        }

        public static string ConvertFilterValues(string[] filterValues, TableauFilterTypeHint filterTypeHint, bool escapeForUrl)
        {
            var conv = _GetValueConverter(filterTypeHint);
            // '_' separates values for Tableau, so ['a_b', 'c'] becomes 'a#_b_c', and an empty
            // array gives an empty string.
            return string.Join("_", filterValues.Select(a => conv(a, escapeForUrl)));
        }

        private static string _ConvertFilterValue(AppliedFilter filter, bool escapeForUrl)
        {
            return ConvertFilterValues(filter.Values, filter.TypeHint, escapeForUrl);
        }

        public static string GetFiltersAsQueryString(ICollection<TableauAssetFilter> viewFilters, ICollection<TableauAssetFilterOverride> viewFiltersOverride)
        {
            var filters = _ApplyFilterOverride(viewFilters, viewFiltersOverride);
            // Names are only URL-escaped, while values also get the Tableau '#' and '_'
            // replacements. Each pair is written as name=values.
            return string.Join("&", filters.Select(a =>_ApplyUrlEscape(a.Key) + "=" + _ConvertFilterValue(a.Value, escapeForUrl: true)));
        }

        public static (string key, string value)[] GetFiltersForEmbedding(ICollection<TableauAssetFilter> viewFilters)
        {
            // No overrides are passed, so this only checks for duplicate names and converts values
            // without URL escaping.
            var filters = _ApplyFilterOverride(viewFilters, Array.Empty<TableauAssetFilterOverride>()); 
            return filters.Select(a => (a.Key, _ConvertFilterValue(a.Value, escapeForUrl: false))).ToArray();
        }
    }
}
