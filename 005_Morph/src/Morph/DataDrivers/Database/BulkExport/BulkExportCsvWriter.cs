/*
 * Writes the mapped columns of a dataset to a delimited text file for bulk loading. WriteCsv
 * builds a new dataset with one field per mapping, in mapping order. Boolean cells are turned into
 * 1 or 0, and numeric date cells into text in the configured date or timestamp format. Other
 * column types are copied unchanged. The result is then written out through
 * DelimitedTextExportDriver.
 */
namespace Morph.DataDrivers.Database.BulkExport;

using Morph.CSContracts.Exceptions;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.Helpers;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.FSContracts;

public class BulkExportCsvWriter
{
    private readonly string dateFormat;
    private readonly string timestampFormat;

    public BulkExportCsvWriter(string dateFormat, string timestampFormat)
    {
        StringUtil.EnsureNonEmptyStringArgument(dateFormat, nameof(dateFormat));
        StringUtil.EnsureNonEmptyStringArgument(timestampFormat, nameof(timestampFormat));

        this.dateFormat = dateFormat;
        this.timestampFormat = timestampFormat;
    }

    public string WriteCsv(string tempFilePath, Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
    {
        if (dataset.Width < columnMappings.Length)
            throw new SystemFailureException(RS.NumberOfDatasetColumnsMustBeEqualToColumnMappings_Error);

        cancellationToken.ThrowIfCancellationRequested();

        // Mapping order sets the column order in the file. Two mappings with the same FieldIndex
        // produce the same field twice.
        var dt = new Dataset(Array.ConvertAll(columnMappings, m => MapField(dataset, m, cancellationToken)));

        WriteData(dt, columnMappings, tempFilePath, cancellationToken);

        // Returns the same path it was given.
        return tempFilePath;
    }

    private Field MapField(Dataset dataset, DbColumnMapping columnMapping, CancellationToken cancellationToken)
    {
        var field = dataset.Fields[columnMapping.FieldIndex];

        Func<Cell, Cell>? mapFunc = null;

        switch (columnMapping.DbColumnType)
        {
            // The boolean conversion runs only if the field holds at least one boolean cell. For
            // example, true becomes 1, false becomes 0, and other cells are left as they are.
            case DbColumnType.Boolean when HasBooleanCell(field):
                mapFunc = (cell) => BooleanToNumber(cell);
                break;
            case DbColumnType.Date:
                mapFunc = (cell) => FormatNumberAsDateUnsafe(cell, dateFormat, columnMapping);
                break;
            case DbColumnType.DateTimeForceTimeMode:
                mapFunc = (cell) => FormatNumberAsDateUnsafe(cell, timestampFormat, columnMapping);
                break;
        }

        // Columns with no conversion are reused as they are, without copying.
        if (mapFunc == null)
            return field;

        try
        {
            var mapFuncFs = Microsoft.FSharp.Core.FuncConvert.FromFunc(mapFunc);
            return FieldModule.map(cancellationToken, false, mapFuncFs, field);
        }
        catch (AggregateException ex)
        {
            // When the map fails with an AggregateException, only its first inner exception is
            // rethrown. Callers therefore see, for example, MismatchingDbColumnTypeException
            // directly.
            throw ex.InnerExceptions[0];
        }
    }

    internal static bool HasBooleanCell(Field field)
    {
        // The double negation is true when any cell in the field is boolean.
        return !FieldModule.ForAll(c => !c.IsBoolean, field);
    }

    internal static Cell BooleanToNumber(Cell cell)
    {
        if (cell is Cell.Boolean b)
            return Cell.NewNumber(b.Item ? 1 : 0);

        return cell;
    }

    private Cell FormatNumberAsDateUnsafe(Cell cell, string formatStr, DbColumnMapping columnMapping)
    {
        // Empty cells pass through, so null values stay empty in the file.
        if (cell.IsNothing)
            return cell;

        // A null result means the cell cannot be shown as a date, so the column is reported as not
        // matching its database type.
        var canConvertToString = ContractsUtil.FormatNumberAsDateUnsafe(cell, formatStr);
        if (canConvertToString != null)
            return Cell.NewText(canConvertToString);

        throw new MismatchingDbColumnTypeException(columnMapping);
    }

    private void WriteData(Dataset dataset, DbColumnMapping[] columnMappings, string fileName, CancellationToken cancellationToken)
    {
        var exportOptions = DelimitedTextExportDriverOptions.Default();
        exportOptions.PreserveFormatting = false;
        exportOptions.WrapEmptyStrings = true;

        var driver = new DelimitedTextExportDriver(fileName, exportOptions, dataset, cancellationToken);
        driver.Export();
    }
}
