/*
 * Turns lines from a delimited text parser into a Dataset. The first non-empty line is stored as
 * header values and creates a SpanDatasetBuilder. Its column names are that line, or a repeated
 * "Column" passed through the sanitizer when columns have no headers. Later lines go straight to
 * that builder. Build must follow the last consumed line, and Dispose releases the inner builder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.FSContracts;

/// <summary>
/// Builds a dataset from parsed delimited text lines
/// </summary>
internal sealed class DelimitedDatasetBuilder : IDelimitedTextValueConsumer, IDisposable {

    private SpanDatasetBuilder builder;

    private CultureInfo culture;

    private SpanDatasetBuilderOptions options;

    private List<string> headerValues;

    private int lineCount;

    private long rowLimit;

    /// <summary>
    /// Standard constructor
    /// </summary>
    public DelimitedDatasetBuilder(bool columnsDontHaveHeaders, long rowLimit, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator) {
        this.rowLimit = rowLimit;
        char decimalChar = TextUtil.DecimalSeparatorToChar(decimalSeparator);
        char thousandChar = TextUtil.ThousandSeparatorToChar(thousandSeparator, decimalSeparator);
        culture = TextUtil.CreateCultureInfo(decimalChar, thousandChar);
        options = new SpanDatasetBuilderOptions(decimalChar, thousandChar, false, columnsDontHaveHeaders, true);
    }

    public void NotifyOutOfBounds(int maxStringLength) {
        throw new MaxStringLengthExceeded(maxStringLength);
    }

    public void ConsumeLine(ref char[] buffer, int length, ReadOnlySpan<ParsedValueSpan> values) {
        bool isEmptyLine = values.Length == 0 || (values.Length == 1 && values[0].IsEmpty);

        // Leading empty lines are skipped
        if (lineCount == 0 && isEmptyLine)
            return;

        // Empty lines after the first counted one are not skipped and reach the builder as rows.
        lineCount++;

        if (lineCount == 1) {
            ReadHeader(buffer, values);
            // Without headers the first line is also data, so it goes to the builder as well.
            if (options.ColumnsDontHaveHeaders)
                builder.ConsumeLine(ref buffer, length, values);
            return;
        }

        if (lineCount == 2) {
            // Builder tasks start only when a second line arrives; with a single line they never
            // start, and Build takes another path.
            builder.StartTasks(CancellationToken.None, 2);
            builder.ConsumeLine(ref buffer, length, values);
            return;
        }

        builder.ConsumeLine(ref buffer, length, values);
    }

    /// <summary>
    /// Reads the first line and creates the dataset builder
    /// </summary>
    public void ReadHeader(char[] buffer, ReadOnlySpan<ParsedValueSpan> values) {
        headerValues = new List<string>(values.Length);

        for (int i = 0; i < values.Length; i++)
            headerValues.Add(new string(buffer, values[i].Start, values[i].Length));

        List<string> columnNames = options.ColumnsDontHaveHeaders
            ? Enumerable.Repeat("Column", headerValues.Count).ToList()
            : headerValues;

        builder = new SpanDatasetBuilder(Sanitizer.sanitizeColumnNames(columnNames), options, rowLimit);
    }

    /// <summary>
    /// Builds the resulting dataset
    /// </summary>
    public Dataset Build() {
        // With only one counted line the builder is bypassed: there is one column per value, named
        // from "Column", each holding its value parsed with the culture and decimal separator,
        // whether or not the line was meant as a header.
        if (lineCount == 1 && headerValues != null) {
            ProtoColumn[] columns = Sanitizer.sanitizeColumnNames(Enumerable.Repeat("Column", headerValues.Count))
                .Select(name => new ProtoColumn(name))
                .ToArray();

            for (int i = 0; i < columns.Length; i++)
                ProtoColumnExtensions.AddParse(columns[i], headerValues[i], culture, options.DecimalSeparator);

            return new Dataset(columns.Select(column => column.ToField()));
        }

        if (builder != null)
            return new Dataset(builder.BuildDataset(CancellationToken.None));

        // If no non-empty line arrived at all, the empty dataset is returned.
        return DatasetModule.empty;
    }

    public void Dispose() {
        builder?.Dispose();
    }
}
