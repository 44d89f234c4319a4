/*
 * Builds a Power BI URL filter query string from a dataset's column catalog, a set of asset
 * filters and per-column value overrides. GetFiltersAsQueryString first calls Combine, which
 * checks that each filter names an existing qualified column and applies the overrides on top.
 * Each merged filter is then rendered by FilterString as "Table/Field=value" or as an in-list, and
 * the pieces are joined with an encoded " and ". Each value is converted according to its column
 * type: numbers stay unquoted when they parse, strings are single-quoted, and dates become
 * datetime literals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi;

// see https://microsoft.github.io/PowerBI-JavaScript/interfaces/basicfilter.html for C# equivalent
public static class PowerBiVisFilters
{
    /// <summary>
    /// Returns the filters keyed by qualified column name, and returns an empty dictionary when
    /// there are no filters. It throws on a duplicate asset filter name, on a filter naming a
    /// column that is not in the dataset, and on an override for a column that has no asset filter.
    /// </summary>
    private static Dictionary<string, AppliedFilter> Combine(
        PowerBiSemanticModelDescriptor datasetDescriptor,
        IEnumerable<PowerBiAssetFilter> assetFilters,
        IEnumerable<PowerBiAssetFilterOverride> assetFiltersOverride)
    {
        // Maps each qualified name to its table and column; Add throws if two columns produce the
        // same qualified name.
        var qualifiedNamesToColumns = new Dictionary<string, (PowerBiTableDescriptor Table, PowerBiColumnDescriptor Column)>();
        foreach (var table in datasetDescriptor.Tables)
        {
            foreach (var column in table.Columns)
            {
                qualifiedNamesToColumns.Add(column.GetQualifiedColumnName(table), (table, column));
            }
        }

        var combinedFilters = new Dictionary<string, AppliedFilter>();

        foreach (var assetFilter in assetFilters)
        {
            if (combinedFilters.ContainsKey(assetFilter.Name))
            {
                throw new Exception($"Duplicate asset filter found for column {assetFilter.Name}.");
            }
            if (!qualifiedNamesToColumns.TryGetValue(assetFilter.Name, out var tableColumnPair))
            {
                throw new Exception($"Asset filter found for column {assetFilter.Name} which does not exist in the dataset.");
            }

            combinedFilters.Add(assetFilter.Name, AppliedFilter.Create(assetFilter, tableColumnPair.Table, tableColumnPair.Column));
        }

        // Overrides run only after every asset filter is in place, so an override can change
        // values but never add a filter; a second override for the same column is applied to the
        // result of the first.
        foreach (var assetFilterOverride in assetFiltersOverride)
        {
            if (!combinedFilters.TryGetValue(assetFilterOverride.QualifiedColumnName, out var appliedFilter))
            {
                throw new Exception($"Asset filter override found for column {assetFilterOverride.QualifiedColumnName} which does not exist in asset.");
            }

            combinedFilters[assetFilterOverride.QualifiedColumnName] = appliedFilter.WithValues(assetFilterOverride.Values);
        }

        return combinedFilters;
    }

    private static string ToUrlFilterName(AppliedFilter filter)
    {
        // XmlConvert.EncodeName turns characters that are not valid in an XML name into _xHHHH_
        // escapes, so a space becomes _x0020_; the whole "Table/Field" is then percent-escaped,
        // which turns the slash into %2F.
        var name = XmlConvert.EncodeName(filter.TableName) + "/" + XmlConvert.EncodeName(filter.FieldName);
        return Uri.EscapeDataString(name);
    }

    // Number parses as a number        = unquoted
    // String doesn't parse as a number = single quoted 'value' - single is escaped with another single ''
    private static string ToUrlValueNumberish(string value)
    {
        // If the Cell built from the text reports IsNumber, its Content is emitted bare; otherwise
        // the Content is quoted like a string.
        var cell = Cell.New(value);
        return cell.IsNumber ? cell.Content : ToUrlValueStringish(cell.Content);
    }

    private static string ToUrlValueStringish(string value)
    {
        // Per the rule above, the input O'Brien becomes 'O''Brien'.
        return StringUtil.InQuotes(value.Replace("'", "''"));
    }

    private static bool TryParseTabularDate(string value, out DateTime dateTime)
    {
        // Detects a format from this single value, then parses it exactly with the invariant
        // culture; on any failure dateTime is reset to default.
        if (DateTimeFormatDetector.DetectFormat([value], true, out var libraryFormat) == FormatDetectionResult.Success &&
            DateTime.TryParseExact(value, libraryFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
        {
            return true;
        }
        dateTime = default;
        return false;
    }

    private static string ToUrlValueTime(string value)
    {
        // If no text format is detected, DateTimeUtil.TryParseOADate is tried next.
        if (TryParseTabularDate(value, out var dateTime) || DateTimeUtil.TryParseOADate(value, ref dateTime))
        {
            // A value at exactly midnight uses the "u" universal sortable pattern, which ends in
            // Z. Whole-second times use SevenDigitDateTime, and times with milliseconds use
            // Iso8601Format.
            var query = dateTime.TimeOfDay == TimeSpan.Zero ? dateTime.ToString("u")
                : dateTime.Millisecond == 0 ? dateTime.ToString(PowerBiRailsAnnotationNames.SevenDigitDateTime)
                : dateTime.ToString(PowerBiRailsAnnotationNames.Iso8601Format);
            return "datetime" + StringUtil.InQuotes(query);
        }
        // pass the value through if it isn't a date, so the error is clearly visible
        return ToUrlValueStringish(value);
    }

    /// <summary>
    /// The integer, decimal and boolean types share the number path. Unknown throws
    /// InvalidOperationException, and any other unhandled type throws
    /// UnsupportedEnumValueException.
    /// </summary>
    private static Converter<string, string> GetValueConverter(AppliedFilter filter)
    {
        if (HelperUtil.IsOneOf(filter.ColumnType, PowerBiColumnType.Integer, PowerBiColumnType.DecimalNumber, PowerBiColumnType.Boolean))
        {
            return ToUrlValueNumberish;
        }
        if (filter.ColumnType == PowerBiColumnType.String)
        {
            return ToUrlValueStringish;
        }
        if (filter.ColumnType == PowerBiColumnType.DateTime)
        {
            return ToUrlValueTime;
        }
        if (filter.ColumnType == PowerBiColumnType.Unknown)
        {
            throw new InvalidOperationException($"Filter {filter.QualifiedFieldName} must have a non-Unknown type: got {filter.ColumnType}");
        }
        throw new UnsupportedEnumValueException(filter.ColumnType);
    }

    private static string[] ToUrlFilterValues(AppliedFilter filter)
    {
        // The converter is resolved before any value is converted, so an Unknown or unsupported
        // type throws even when Values is empty; the output keeps one entry per value, in the same
        // order.
        return Array.ConvertAll(filter.Values, GetValueConverter(filter));
    }

    private static string FilterString(AppliedFilter filter)
    {
        var urlValues = ToUrlFilterValues(filter);
        // Exactly one value gives "=v"; any other count, zero included, gives the in-list form, so
        // values 1 and 2 become "%20in%20%281%2C%202%29" before the escape below.
        var value = urlValues.Length == 1 ? "=" + urlValues[0]
            : "%20in%20%28" + string.Join("%2C%20", urlValues) + "%29";
        // Only the operator and value part is escaped here; the name was already escaped in
        // ToUrlFilterName, and the two are joined after each is encoded.
        var encodedValue = Uri.EscapeDataString(value);
        return ToUrlFilterName(filter) + encodedValue;
    }

    public static string GetFiltersAsQueryString(
        PowerBiSemanticModelDescriptor datasetDescriptor,
        IEnumerable<PowerBiAssetFilter> assetFilters,
        IEnumerable<PowerBiAssetFilterOverride> assetFiltersOverride)
    {
        var filters = Combine(datasetDescriptor, assetFilters, assetFiltersOverride);
        // With no filters, string.Join returns an empty string.
        return string.Join("%20and%20", filters.Select(x => FilterString(x.Value)));
    }
}
