/*
 * Builds one integrator command object from a range of dataset rows. Create returns the
 * first-stage interface; SkipInputColumn calls chain on it before ThenMapRowTo. ThenMapObjectTo
 * then returns the mapper itself, so the delegates are supplied in that order before BuildCommand.
 * BuildCommand turns each cell into a plain value and renames its column through the request's
 * column mapping. It drops filtered or unmapped columns, maps the remaining cells to a row object,
 * and maps the rows to a command object.
 */
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Maps the rows of a dataset to target row objects and builds an integrator command object from them.
/// </summary>
internal class RowObjectMapper<T0, T1> : MapperBase<T0, T1>, IMapperBuilder<T0, T1>
{
    public delegate IntegratorCommandObject ObjectMapDelegate(IntegratorRequestContext context, IEnumerable<T1> rows);
    public delegate bool ColumnFilter(string columnName);
    public delegate T1 RowMapDelegate(IntegratorRequestContext context, IEnumerable<T0> cells);
    public delegate T0 CellMapDelegate(IntegratorRequestContext context, string columnName, object value);

    private readonly CellMapDelegate getInputColumnValueToWrite;
    private RowMapDelegate getTargetRow;
    private ObjectMapDelegate createCommandObject;
    /// <summary>
    /// Starts by skipping nothing; each SkipInputColumn call widens it.
    /// </summary>
    private ColumnFilter skipInputColumnName = columnName => false;

    protected RowObjectMapper(CellMapDelegate getInputColumnValueToWrite)
    {
        this.getInputColumnValueToWrite = getInputColumnValueToWrite;
    }

    public static MapperBase<T0, T1> Create(CellMapDelegate getInputColumnValueToWrite)
    {
        return new RowObjectMapper<T0, T1>(getInputColumnValueToWrite);
    }

    MapperBase<T0, T1> MapperBase<T0, T1>.SkipInputColumn(ColumnFilter skipColumnName)
    {
        var previousFilter = skipInputColumnName;
        // Combines the filters with OR, so skipping column A and then column B skips both;
        // capturing previousFilter avoids the lambda calling itself.
        skipInputColumnName = columnName => previousFilter(columnName) || skipColumnName(columnName);
        return this;
    }

    IMapperBuilder<T0, T1> MapperBase<T0, T1>.ThenMapRowTo(RowMapDelegate getTargetRow)
    {
        this.getTargetRow = getTargetRow;
        return this;
    }

    RowObjectMapper<T0, T1> IMapperBuilder<T0, T1>.ThenMapObjectTo(ObjectMapDelegate createCommandObject)
    {
        this.createCommandObject = createCommandObject;
        return this;
    }

    /// <summary>
    /// Converts a cell to a value that can be written to the target.
    /// </summary>
    private static bool TryGetCellValue(IField agoRequiredField, Cell agoCell, bool nothingAsFalse, out object value)
    {
        // Empty cells return nothingAsFalse with a null value. BuildCommand passes true, so empty
        // cells are still written as null. Error cells return false and are dropped. Any other
        // unknown cell kind throws.
        value = null;
        if (agoCell.IsNothing)
            return nothingAsFalse;
        if (agoCell is Cell.Boolean cellBool)
        {
            value = cellBool.Item;
            return true;
        }
        if (agoCell is Cell.Number cellNumber)
        {
            // Numbers in a date column are converted to a date string.
            if (ContractsUtil.IsDateColumnFormat(agoRequiredField.MetaColumn.Format))
            {
                // Only numbers the helper accepts as OLE Automation dates become date strings;
                // other numbers in a date column fall through to the numeric case.
                if (ContractsUtil.IsOADate(cellNumber.Item))
                {
                    value = DateTime.FromOADate((double)cellNumber.Item).ToString("yyyy-MM-dd");
                    return true;
                }
            }

            // Numbers the helper judges integral are written as int; all others keep their decimal
            // value.
            value = ConverterHelper.decimalCanBeConvertedToInteger(cellNumber.Item) ? (int)cellNumber.Item : cellNumber.Item;
            return true;
        }
        if (agoCell is Cell.Error)
            return false;
        if (agoCell is Cell.Text cellText)
        {
            value = cellText.Item;
            return true;
        }
        throw new ArgumentOutOfRangeException("agoCell", nameof(agoCell));
    }

    internal IntegratorCommandObject BuildCommand(
        IntegratorContext context,
        Dataset dataset,
        int targetRowIndex,
        int targetRowCount,
        CancellationToken cancellationToken
        )
    {
        // All three delegates must be set; a mapper built without ThenMapRowTo or ThenMapObjectTo
        // fails here, before any row is read.
        if (getInputColumnValueToWrite == null)
        {
            throw new Exception("Programming error: getInputColumnValueToWrite cannot be null");
        }
        if (createCommandObject == null)
        {
            throw new Exception("Programming error: getCommandObject cannot be null");
        }
        if (getTargetRow == null)
        {
            throw new Exception("Programming error: getTargetRow cannot be null");
        }

        // Lazy: cells are converted only when the row delegate enumerates them, and enumerating
        // twice repeats the conversion.
        IEnumerable<T0> GetRowCells(IntegratorRequestContext requestContext, int rowIndex)
        {
            for (int i = 0; i < dataset.Width; i++)
            {
                var requiredField = dataset.Fields[i];
                var cell = requiredField[rowIndex];
                if (TryGetCellValue(requiredField, cell, true, out var value))
                {
                    var inputColumnName = requestContext.GetColumnMapping().GetResultingColumnName(requiredField.Name);
                    if (!string.IsNullOrEmpty(inputColumnName) && !skipInputColumnName(inputColumnName))
                    {
                        yield return getInputColumnValueToWrite(requestContext, inputColumnName, value);
                    }
                }
            }
        }

        IEnumerable<T1> GetRowObjects(IntegratorRequestContext requestContext)
        {
            // Reads at most targetRowCount rows from targetRowIndex and stops at the end of the
            // dataset; e.g. index 90, count 20 and 100 rows yield rows 90 to 99. Cancellation is
            // checked before each row.
            for (int i = 0; i < targetRowCount; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int rowIndex = i + targetRowIndex;
                if (rowIndex >= dataset.Length)
                    yield break;
                var convertedCells = GetRowCells(requestContext, rowIndex);
                yield return getTargetRow(requestContext, convertedCells);
            }
        }

        var integratorRequestContext = new IntegratorRequestContext(context);
        // ToArray forces every row now, so cancellation and mapping errors surface here rather
        // than later.
        var convertedRows = GetRowObjects(integratorRequestContext).ToArray();
        // An empty range, e.g. a start index past the end, produces no command.
        if (convertedRows.Length == 0)
            return null;
        var resultingCommandObject = createCommandObject(integratorRequestContext, convertedRows);
        // RowCount reflects the rows actually converted, e.g. 10 in the example above.
        resultingCommandObject.RowCount = convertedRows.Length;
        return resultingCommandObject;
    }
}
