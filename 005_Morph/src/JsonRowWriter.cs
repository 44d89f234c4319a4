/*
 * Serializes column-oriented data, which is an array of Field where each field is indexed by row,
 * to JSON text held in an in-memory StringBuilder. A table is written as one object per row with a
 * property per field, and a single field can be written as a JSON array of its cells. WriteCell
 * maps each kind of cell to a JSON value, and every row and table method goes through it. The text
 * is read back with ToString or ToCell, and Reset clears it so the writer can be reused.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading;

internal sealed class JsonRowWriter : JsonTextWriter
{
    private readonly StringBuilder _stringBuilder;

    private readonly StringWriter _stringWriter;

    private JsonRowWriter(bool indented, StringBuilder stringBuilder, StringWriter stringWriter)
        : base(stringWriter)
    {
        if (stringBuilder is null)
        {
            throw new ArgumentNullException(nameof(stringBuilder));
        }

        if (stringWriter is null)
        {
            throw new ArgumentNullException(nameof(stringWriter));
        }

        this._stringBuilder = stringBuilder;

        this._stringWriter = stringWriter;

        this.Formatting = indented ? Formatting.Indented : Formatting.None;
    }

    /// <summary>
    /// Creates the buffer and the writer first so that the StringWriter is disposed if the
    /// constructor throws.
    /// </summary>
    public static JsonRowWriter Create(bool indented)
    {
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        try
        {
            return new JsonRowWriter(indented, sb, sw);
        }
        catch
        {
            sw.Dispose();
            throw;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        this._stringWriter.Dispose();
    }

    public void Reset()
    {
        // Flushing before clearing keeps pending output from landing in the buffer after it has
        // been cleared.
        this.Flush();
        this._stringBuilder.Clear();
    }

    public void WriteCell(Field field, int row, bool isNull, bool isDateField)
    {
        Cell cell = field[row];
        // An empty cell is skipped when isNull is true, which leaves no value at all; otherwise it
        // is written as null.
        if (cell.IsNothing)
        {
            if (!isNull)
            {
                this.WriteNull();
            }
        }
        else
        {
            if (cell is Cell.Number numberCell)
            {
                // A number becomes a formatted date string only when the field is marked as dates
                // and the value passes IsOADate. Otherwise, a value that
                // decimalCanBeConvertedToLong accepts is written as long, and any other value is
                // written as decimal.
                if (isDateField && ContractsUtil.IsOADate(numberCell.Item))
                {
                    this.WriteValue(DateTime.FromOADate((double)numberCell.Item).ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else if (ConverterHelper.decimalCanBeConvertedToLong(numberCell.Item))
                {
                    this.WriteValue((long)numberCell.Item);
                }
                else
                {
                    this.WriteValue(numberCell.Item);
                }
                return;
            }

            if (cell is Cell.Text textCell)
            {
                if (JsonHelper.isJsonContainer(textCell.Item))
                {
                    // it's already in json format; lets write it as raw
                    this.WriteRawValue(textCell.Item);
                }
                else
                {
                    this.WriteValue(textCell.Item);
                }
                return;
            }

            if (cell is Cell.Boolean boolCell)
            {
                this.WriteValue(boolCell.Item);

                return;
            }

            if (cell is Cell.Error)
            {
                // The message gives the cell address from ColumnName of the field name and the
                // one-based row; for example, row index 4 is reported as row 5.
                throw new Exception("Cell value is an ERROR: $" + ContractsUtil.ColumnName(field.Name) + "$" + (row + 1));
            }

            throw new UnsupportedCellTypeException(cell);
        }
    }

    public void WriteRow(Field field, bool isNull, bool isDateField
        , CancellationToken cancellationToken)
    {
        this.WriteStartArray();

        for (int rowIndex = 0; rowIndex < field.Length; rowIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            WriteCell(field, rowIndex, isNull, isDateField);
        }

        this.WriteEndArray();
    }

    public void WriteSelectedRow(Field field, int[] rowIndices, bool isNull, bool isDateField,
       CancellationToken cancellationToken)
    {
        this.WriteStartArray();

        // Indices are written in the order given, including duplicates.
        foreach (var rowIndex in rowIndices)
        {
            cancellationToken.ThrowIfCancellationRequested();

            WriteCell(field, rowIndex, isNull, isDateField);
        }

        this.WriteEndArray();
    }

    public void WriteTable(Field[] buffer, bool[] nullWriter,
       bool suppressJsonWrapper, CancellationToken cancellationToken)
    {
        WriteTableCore(buffer, null, nullWriter, suppressJsonWrapper, cancellationToken);
    }

    public void WriteSelectedTable(Field[] buffer, int[]? rowIndices, bool[] nullWriter,
       bool suppressJsonWrapper, CancellationToken cancellationToken)
    {
        if (rowIndices == null)
        {
            throw new ArgumentNullException(nameof(rowIndices));
        }

        WriteTableCore(buffer, rowIndices, nullWriter, suppressJsonWrapper, cancellationToken);
    }

    private void WriteTableCore(Field[] buffer, int[]? rowIndices, bool[] nullWriter,
       bool suppressJsonWrapper, CancellationToken cancellationToken)
    {
        // An empty table, or one whose first field has no rows, becomes [] or {} depending on
        // suppressJsonWrapper.
        if (buffer.Length == 0 || buffer[0].Length == 0)
        {
            if (suppressJsonWrapper)
            {
                WriteStartArray();
                WriteEndArray();
            }
            else
            {
                WriteStartObject();
                WriteEndObject();
            }
            return;
        }

        // Brackets are left out only when suppressJsonWrapper is false and exactly one row is
        // written, so a single record comes out as a bare object. Example: three selected indices
        // give an array of three objects, one index gives just the object, and an empty index
        // array gives [].
        bool shouldWriteSquareBrackets = suppressJsonWrapper || (rowIndices != null ? rowIndices.Length != 1 : buffer[0].Length > 1);

        if (shouldWriteSquareBrackets)
        {
            this.WriteStartArray();
        }

        if (rowIndices != null)
        {
            foreach (var rowId in rowIndices)
            {
                WriteRecord(buffer, rowId, nullWriter, cancellationToken);
            }
        }
        else
        {
            // The row count is taken from the first field alone.
            for (int i = 0; i < buffer[0].Length; i++)
            {
                WriteRecord(buffer, i, nullWriter, cancellationToken);
            }
        }

        if (shouldWriteSquareBrackets)
        {
            this.WriteEndArray();
        }
    }

    public void WriteRecord(Field[] buffer, int row, bool[] nullWriter
        , CancellationToken cancellationToken)
    {
        WriteStartObject();

        for (int j = 0; j < buffer.Length; j++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            WritePropertyName(buffer[j].Name);

            // isNull is always false here, so empty cells become null, and nullWriter[j] is passed
            // as the isDateField argument, so it decides whether OA-date numbers in that field
            // become date strings.
            WriteCell(buffer[j], row, false, nullWriter[j]);
        }

        WriteEndObject();
    }

    public override string ToString()
    {
        return this._stringWriter.ToString();
    }

    public Cell ToCell()
    {
        return Cell.NewText(this.ToString());
    }
}
