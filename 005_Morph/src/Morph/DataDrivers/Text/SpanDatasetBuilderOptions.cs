/*
 * Collects the settings a span-based dataset builder parses with, filled in one of three ways:
 * copied field by field from import driver options, passed in as separators and flags, or taken
 * from split driver options. The last two always turn parsing error reporting off and keep numeric
 * values as strings.
 */
using System.Buffers;
using System.Globalization;
using Morph.CSContracts;

namespace Morph.DataDrivers.Text;

public struct SpanDatasetBuilderOptions
{
    public char DecimalSeparator;

    public char ThousandSeparator;

    public bool IgnoreQuoting;

    public bool ShowParsingErrors;

    public NumericValuesTreatmentOption NumericValuesTreatment;

    public bool ColumnsDontHaveHeaders;
    
    public bool LoadAllValues;

    public SpanDatasetBuilderOptions(DelimitedTextImportDriverOptions source)
    {
        DecimalSeparator = source.DecimalSeparator;
        ThousandSeparator = source.ThousandSeparator;
        IgnoreQuoting = source.IgnoreQuoting;
        ShowParsingErrors = source.ShowParsingErrors;
        NumericValuesTreatment = source.NumericValuesTreatment;
        ColumnsDontHaveHeaders = source.ColumnsDontHaveHeaders;
        LoadAllValues = source.LoadAllValues;
    }

    public SpanDatasetBuilderOptions(char decSep, char groupSep, bool ignoreQuotes, bool columnsDontHaveHeaders, bool loadAllValues)
    {
        DecimalSeparator = decSep;
        ThousandSeparator = groupSep;
        IgnoreQuoting = ignoreQuotes;
        ShowParsingErrors = false;
        NumericValuesTreatment = NumericValuesTreatmentOption.AlwaysString;
        ColumnsDontHaveHeaders = columnsDontHaveHeaders;
        LoadAllValues = loadAllValues;
    }

    public SpanDatasetBuilderOptions(DelimitedTextSplitDriverOptions source)
    {
        DecimalSeparator = source.DecimalSeparator;
        // Only the first character of the culture's group separator is used, so "," gives ','; a
        // null or empty separator falls back to ','.
        ThousandSeparator = string.IsNullOrEmpty(source.CultureInfo.NumberFormat.NumberGroupSeparator) ? ',' : source.CultureInfo.NumberFormat.NumberGroupSeparator[0];
        IgnoreQuoting = source.IgnoreQuoting;
        ShowParsingErrors = false;
        NumericValuesTreatment = NumericValuesTreatmentOption.AlwaysString;
        // Split input is always treated as having no header row, and loading of all values stays
        // off.
        ColumnsDontHaveHeaders = true;
        LoadAllValues = false;
    }
}
