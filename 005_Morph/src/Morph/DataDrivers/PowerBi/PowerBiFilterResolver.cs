/*
 * Turns configured Power BI filters into export filters by evaluating each filter's column, table
 * and value expressions against the parameters and the first input dataset. ResolveFilters passes
 * every entry through ResolveFilter and drops any null result, so a null filter or one whose
 * column or table name is blank is left out of the output. ResolveFilter builds the Table[Column]
 * name and hands the value text to ResolveValues, which returns zero, one or several values
 * depending on the multiple-values flag and separator.
 */
using System;
using System.Linq;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.PowerBi.Requests;

namespace Morph.DataDrivers.PowerBi;

public static class PowerBiFilterResolver
{
    public static PowerBiExportFilter[] ResolveFilters(PowerBiFilterCollection filters, ParameterCollection parameters, MetaDataset firstInput)
    {
        if(filters is null || filters.Count == 0)
        {
            return Array.Empty<PowerBiExportFilter>();
        }

        return (
            from filter in filters
            select ResolveFilter(filter, parameters, firstInput)
        ).Where(x => x is not null).ToArray();
    }

    private static PowerBiExportFilter ResolveFilter(PowerBiFilter filter, ParameterCollection parameters, MetaDataset firstInput)
    {
        if(filter is null)
        {
            return null;
        }

        string columnName = filter.Name?.GetTextValue(parameters, firstInput, trim: false)?.Trim();
        string tableName = filter.Table?.GetTextValue(parameters, firstInput, trim: false)?.Trim();

        if(string.IsNullOrWhiteSpace(columnName) || string.IsNullOrWhiteSpace(tableName))
        {
            return null;
        }

        // XmlConvert.EncodeName escapes characters that are not valid in XML names, so table
        // "Sales Data" with column "Region" becomes "Sales_x0020_Data[Region]".
        var qualifiedName = XmlConvert.EncodeName(tableName) + "[" + XmlConvert.EncodeName(columnName) + "]";

        var values = ResolveValues(filter.Value?.GetTextValue(parameters, firstInput)?.Trim(), filter.MultipleValues, filter.Separator);

        return new PowerBiExportFilter
        {
            Name = qualifiedName,
            Values = values,
            ColumnType = filter.GetColumnType(parameters)
        };
    }

    private static string[] ResolveValues(string value, bool multipleValues, string separator)
    {
        if(string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<string>();
        }

        if(!multipleValues)
        {
            return new[] { value.Trim() };
        }

        // A backtick is the separator whenever none is configured.
        var multipleSeparator = string.IsNullOrEmpty(separator) ? "`" : separator;

        // With the default separator, "A` B ``C" splits into "A", " B ", "C" because the empty
        // piece is removed, and the trim below gives "A", "B", "C".
        var values = value.Split(new[] { multipleSeparator }, StringSplitOptions.RemoveEmptyEntries);

        return (
            from x in values
            select x.Trim() into y
            where !string.IsNullOrWhiteSpace(y)
            select y
        ).ToArray();
    }
}
