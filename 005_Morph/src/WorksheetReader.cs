/*
 * Reads one worksheet from records parsed from its bytes and turns its cells into proto columns.
 * Open parses the data, and the constructor runs ProcessRecords once. That keeps the first
 * dimensions record as the worksheet range, collects the width records, and rejects a sheet with
 * no dimensions record. FillColumns then walks the records in order through ReadCells, adding one
 * value per mapped column per row and padding gaps with empty rows. AddRkValue and
 * AddFormulaResult decode packed numbers and formula results. GetColumnWidths turns the collected
 * width records into pixel widths for every column of the range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.DataDrivers.Util;
using Morph.FSContracts;

/// <summary>
/// Excel sheet reader.
/// </summary>
internal sealed class WorksheetReader : WorksheetReaderBase, IDisposable
{
    private readonly SourceToken source;

    /// <summary>
    /// All records of the sheet in file order. ReadCells walks them by index and stops at an ending
    /// record type.
    /// </summary>
    private readonly List<BiffRecord> records;

    /// <summary>
    /// Set only from the first dimensions record. ProcessRecords throws if there is none, so after
    /// construction this is never null.
    /// </summary>
    private PositionRange worksheet;

    /// <summary>
    /// Holds every column-info record in file order. When ranges overlap, later entries overwrite
    /// earlier ones in GetCustomColumnWidthsCharacter.
    /// </summary>
    private List<RecordFlags> columnFormats;

    private DefaultColumnWidthRecord defaultFormat;

    /// <summary>
    /// The last record of each kind wins, and the value is null when absent. When both exist, the
    /// sheet-format value takes precedence for the default width.
    /// </summary>
    private UShortRecord sheetFormat;

    /// <summary>
    /// May be null. Reading then fails only when a cell record with type code 253 must be resolved.
    /// </summary>
    private readonly SharedStringsTable sharedStringsTable;

    /// <summary>
    /// Private, so instances come from Open. Parsing happens here, so a constructed reader already
    /// has its range and width records.
    /// </summary>
    private WorksheetReader(SourceToken source, List<BiffRecord> records, SharedStringsTable sharedStringsTable)
    {
        if (source == null)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1523373627));
        }

        if (records == null)
        {
            throw new ArgumentNullException(nameof(records));
        }

        this.source = source;
        this.records = records;
        this.sharedStringsTable = sharedStringsTable;
        this.ProcessRecords();
    }

    /// <summary>
    /// Gets the worksheet dimensions.
    /// </summary>
    public PositionRange GetWorksheet()
    {
        return this.worksheet;
    }

    private void SetWorksheet(PositionRange value)
    {
        this.worksheet = value;
    }

    /// <summary>
    /// Gets the column formats.
    /// </summary>
    public List<RecordFlags> GetColumnFormats()
    {
        return this.columnFormats;
    }

    private void SetColumnFormats(List<RecordFlags> value)
    {
        this.columnFormats = value;
    }

    /// <summary>
    /// Gets the default column width record.
    /// </summary>
    public DefaultColumnWidthRecord GetDefaultFormat()
    {
        return this.defaultFormat;
    }

    private void SetDefaultFormat(DefaultColumnWidthRecord value)
    {
        this.defaultFormat = value;
    }

    /// <summary>
    /// Gets the sheet format record.
    /// </summary>
    public UShortRecord GetSheetFormat()
    {
        return this.sheetFormat;
    }

    private void SetSheetFormat(UShortRecord value)
    {
        this.sheetFormat = value;
    }

    /// <summary>
    /// Reads the records of a sheet and creates a reader for them.
    /// </summary>
    public static WorksheetReader Open(SourceToken source, byte[] data, SharedStringsTable sharedStringsTable)
    {
        List<BiffRecord> records = BiffRecordReader.ReadRecords(source, data);
        return new WorksheetReader(source, records, sharedStringsTable);
    }

    public void Dispose()
    {
    }

    private void ProcessRecords()
    {
        // Resets all derived state before scanning, so the results depend only on the record list.
        this.SetWorksheet(null);
        this.SetColumnFormats(new List<RecordFlags>());
        this.SetSheetFormat(null);
        this.SetDefaultFormat(null);

        foreach (var record in this.records)
        {
            switch (record)
            {
                case DimensionsRecord dim:
                    // Only the first dimensions record has its body read; later ones are ignored.
                    if (this.GetWorksheet() == null)
                    {
                        dim.ReadBody();
                        this.SetWorksheet(PositionRange.Create(dim));
                    }

                    break;
                // Column-info records accumulate. Each default-width or sheet-format record
                // replaces any earlier one of its kind.
                case RecordFlags colinfo:
                    colinfo.ReadBody();
                    this.GetColumnFormats().Add(colinfo);
                    break;
                case DefaultColumnWidthRecord defaultWidth:
                    defaultWidth.ReadBody();
                    this.SetDefaultFormat(defaultWidth);
                    break;
                case UShortRecord format:
                    format.ReadBody();
                    this.SetSheetFormat(format);
                    break;
            }
        }

        // Without a dimensions record there is no used range, so construction fails and the source
        // text goes into the message.
        if (this.GetWorksheet() == null)
        {
            throw new Exception(string.Format(StringResolver.Lookup(-1523373649), this.source.GetText()));
        }
    }

    public IRange ReadUsedRange(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Returns what Clone yields, cast with as, so a result that is not a PositionRange becomes
        // null.
        return this.GetWorksheet().Clone() as PositionRange;
    }

    public IRange ReadDatasetFromSource(NamedValue value, CancellationToken cancellationToken)
    {
        // Accepts only an owner that is a valid PositionRange, and returns it unchanged as the
        // range to fill.
        var range = value.GetOwner() as PositionRange;
        if (range == null)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523373697), StringResolver.Lookup(-1523373759));
        }

        if (!range.IsValid())
        {
            throw new Exception(StringResolver.Lookup(-1523373772));
        }

        return range;
    }

    public void FillColumns(IRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken)
    {
        // Any other IRange, or null, throws ArgumentException.
        var positionRange = range as PositionRange;
        if (positionRange == null)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523373805), StringResolver.Lookup(-1523373864));
        }

        this.ReadCells(positionRange, options, columns, cancellationToken);
    }

    private void ReadCells(PositionRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!range.IsValid())
        {
            throw new Exception(StringResolver.Lookup(-1523373772));
        }

        // A zero span returns before any value is added to the columns.
        if (range.OffsetSpan() <= 0ul)
        {
            return;
        }

        // Maps each absolute sheet column to its position in columns. For example, start slot 2
        // with ColumnIndexes [0, 3] gives {2: 0, 5: 1}. A repeated index makes ToDictionary throw.
        Dictionary<int, int> columnMap = options.ColumnIndexes
            .Select((columnIndex, position) => (columnIndex, position))
            .ToDictionary(entry => range.GetStartSlot() + entry.columnIndex, entry => entry.position);

        // Marks which output columns got a value in the current row, so the others can be padded
        // with AddNothing when that row ends.
        var filled = new bool[columns.Length];
        // Starts one row before the range so that the first data row counts as a row change.
        int currentRow = (int)range.GetStartOffset() - 1;
        int recordIndex = -1;
        bool finished = false;

        while (!finished)
        {
            // Checked once per pass, which means once per cell record handled.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            IndexRecord rowRecord = null;
            // Advances to the next IndexRecord whose index is at or after the range start. A
            // record of type 574, 93 or 236, or running out of records, ends the scan.
            while (rowRecord == null && !finished)
            {
                recordIndex++;
                if (recordIndex >= this.records.Count)
                {
                    finished = true;
                    break;
                }

                var record = this.records[recordIndex];
                finished = record.GetTypeCode() == 574 || record.GetTypeCode() == 93 || record.GetTypeCode() == 236;
                if (!finished && record is IndexRecord indexRecord)
                {
                    indexRecord.ReadBody();
                    if (indexRecord.GetIndex() >= range.GetStartOffset())
                    {
                        rowRecord = indexRecord;
                    }
                }
            }

            bool rowChanged = false;
            // Rows must never go backwards, so an earlier row index is a format error. A record
            // for the same row keeps filling that row.
            if (!finished && rowRecord.GetIndex() != currentRow)
            {
                if (rowRecord.GetIndex() > currentRow)
                {
                    rowChanged = true;
                }
                else
                {
                    throw new FileFormatException(StringResolver.Lookup(-1523373873) + rowRecord.GetIndex().ToString());
                }
            }

            // The first row change has no finished row behind it, so padding is skipped. A later
            // change, or the end of the scan once a row has started, closes the current row by
            // padding its unfilled columns.
            bool isFirstRow = rowChanged && currentRow < (int)range.GetStartOffset();
            if ((rowChanged && !isFirstRow) | (finished && currentRow >= (int)range.GetStartOffset()))
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    if (!filled[i])
                    {
                        columns[i].AddNothing();
                    }
                }

                Array.Clear(filled, 0, filled.Length);
            }

            if (rowChanged)
            {
                // Adds the skipped rows between the current and the new row, capped at the range
                // end. With current 5 and end 20, a new row 9 gives 3 rows (6, 7, 8), and a new
                // row 30 gives min(30, 21) - 5 - 1 = 15 rows.
                int emptyRows = (int)(Math.Min(rowRecord.GetIndex(), range.GetEndOffset() + 1u) - currentRow - 1L);
                if (emptyRows > 0)
                {
                    DataDriversUtil.AddEmptyRows(columns, emptyRows);
                }
            }
            else if (finished)
            {
                // At the end, pads up to the last range row. With end 20 and current 17 this adds
                // 3 rows. With no data row at all, currentRow is start - 1, so the whole range is
                // filled with empty rows.
                long remainingRows = range.GetEndOffset() - currentRow;
                if (remainingRows > int.MaxValue)
                {
                    throw new SystemFailureException(StringResolver.Lookup(-1523373939) + remainingRows.ToString());
                }

                if (remainingRows > 0L)
                {
                    DataDriversUtil.AddEmptyRows(columns, (int)remainingRows);
                }
            }

            if (rowChanged)
            {
                currentRow = rowRecord.GetIndex();
            }

            // A row past the range end has already been padded up to the end, so its cells are
            // never read.
            if (finished || currentRow > range.GetEndOffset())
            {
                break;
            }

            // Code 189 holds consecutive values from GetHeaderValue to GetTrailer, and each column
            // takes the value at its distance from the first. For example, columns 3 to 6 give
            // column 5 offset 2.
            if (rowRecord.GetTypeCode() == 189)
            {
                var multipleValues = rowRecord as BinaryIndexRecord;
                int valueCount = multipleValues.GetOffsets().Count();
                for (int col = multipleValues.GetHeaderValue(); col <= multipleValues.GetTrailer(); col++)
                {
                    if (columnMap.ContainsKey(col))
                    {
                        int offset = col - multipleValues.GetHeaderValue();
                        // Fewer stored values than the column span means the record is malformed.
                        if (offset >= valueCount)
                        {
                            throw new FileFormatException("Invalid MULRK record in row " + rowRecord.GetIndex().ToString());
                        }

                        int target = columnMap[col];
                        AddRkValue(columns[target], multipleValues.GetOffsets()[offset], options.FloatingPointConversionErrorOption);
                        filled[target] = true;
                    }
                }
            }
            else
            {
                var cellRecord = rowRecord as ExtendedRecord;
                // Other cell records carry their column in GetFlags. Columns not in the map are
                // skipped and stay unfilled for padding.
                if (cellRecord != null && columnMap.ContainsKey(cellRecord.GetFlags()))
                {
                    int target = columnMap[cellRecord.GetFlags()];
                    IProtoColumn column = columns[target];
                    switch (rowRecord.GetTypeCode())
                    {
                        case 517:
                            var boolOrError = rowRecord as VariableFormat;
                            // Kind 0 is a boolean where code 1 means true. Any other kind uses the
                            // code as an error index.
                            if (boolOrError.GetKind() == 0)
                            {
                                column.Add(boolOrError.GetCode() == 1);
                            }
                            else
                            {
                                AddError(column, boolOrError.GetCode());
                            }

                            break;
                        case 516:
                            var label = rowRecord as LabelRecord;
                            column.Add(label.Label);
                            break;
                        case 253:
                            if (this.sharedStringsTable == null)
                            {
                                // Shared-string cells need the table, and GetValueCount is the
                                // index into it.
                                throw new FileFormatException(StringResolver.Lookup(-1523374006));
                            }

                            var sharedString = rowRecord as PageHeaderReader;
                            column.Add(this.sharedStringsTable[sharedString.GetValueCount()]);
                            break;
                        case 515:
                            var number = rowRecord as NumberRecord;
                            // The last argument asks AddDouble to fall back to text when the
                            // options select ConvertToText.
                            ProtoColumnExtensions.AddDouble(column, number.GetNumericValue(), options.FloatingPointConversionErrorOption == FloatingPointConversionErrorOption.ConvertToText);
                            break;
                        case 638:
                            var rk = rowRecord as PackedHeaderRecord;
                            AddRkValue(column, rk.GetPackedFlags(), options.FloatingPointConversionErrorOption);
                            break;
                        case 6:
                            var formula = rowRecord as PackedRecord;
                            AddFormulaResult(column, formula, options.FloatingPointConversionErrorOption);
                            break;
                        default:
                            // A type code not handled above, in a mapped column, is unsupported
                            // and stops the read.
                            throw new Exception(StringResolver.Lookup(-1523374055) + rowRecord.GetTypeCode().ToString());
                    }

                    filled[target] = true;
                }
            }
        }
    }

    private static void AddRkValue(IProtoColumn column, uint rk, FloatingPointConversionErrorOption option)
    {
        // Bit 0 asks for division by 100 and bit 1 chooses integer or double. The remaining 30
        // bits hold the number.
        bool divideBy100 = (rk & 1u) == 1u;
        if ((rk & 2u) == 0u)
        {
            // For a double, the top 30 bits become the high 32 bits of a 64-bit double whose low
            // 32 bits are zero.
            double value = BitConverter.ToDouble(BitConverter.GetBytes((ulong)(rk & 0xFFFFFFFCu) << 32), 0);
            if (divideBy100)
            {
                value /= 100d;
            }

            ProtoColumnExtensions.AddDouble(column, value, option == FloatingPointConversionErrorOption.ConvertToText);
            return;
        }

        // For an integer, masking off the flag bits and shifting right keeps the sign. For
        // example, rk 402 gives 100, and rk 403 gives 100 / 100 = 1 as a decimal.
        int intValue = ((int)rk & -4) >> 2;
        if (divideBy100)
        {
            column.Add(intValue / 100m);
            return;
        }

        column.Add((decimal)intValue);
    }

    private static void AddFormulaResult(IProtoColumn column, PackedRecord formula, FloatingPointConversionErrorOption option)
    {
        // The eight result bytes are a double unless bytes 6 and 7 are both 255. In that case byte
        // 0 picks the kind and byte 2 holds a boolean or error code.
        byte[] bytes = BitConverter.GetBytes(formula.GetRowId());
        if (bytes[6] == 255 && bytes[7] == 255)
        {
            switch (bytes[0])
            {
                case 0:
                    // Kind 0 takes the value from the reference record's GetCode. If there is
                    // none, the bytes fall through and are read as a double.
                    if (formula.GetReferenceValue() != null)
                    {
                        column.Add(formula.GetReferenceValue().GetCode());
                        return;
                    }

                    break;
                case 1:
                    column.Add(Convert.ToBoolean(bytes[2]));
                    return;
                case 2:
                    AddError(column, bytes[2]);
                    return;
                case 3:
                    column.AddNothing();
                    return;
            }
        }

        // Also reached for any other byte 0 under the 255 marker.
        double value = BitConverter.ToDouble(bytes, 0);
        ProtoColumnExtensions.AddDouble(column, value, option == FloatingPointConversionErrorOption.ConvertToText);
    }

    private static void AddError(IProtoColumn column, byte code)
    {
        // The code indexes ErrorCodeEntry.Entries. A description that starts with the resolved
        // prefix loses its first character.
        string description = ErrorCodeEntry.Entries[code].GetDescription();
        if (description.StartsWith(StringResolver.Lookup(-1523371083)))
        {
            description = description.Substring(1);
        }

        column.AddError(description);
    }

    /// <summary>
    /// Gets the column widths.
    /// </summary>
    /// <returns>System.Collections.Generic.Dictionary&lt;System.Int32, System.Int32&gt;.</returns>
    public Dictionary<int, int> GetColumnWidths(CancellationToken cancellationToken)
    {
        // initially set all column widths to the worksheet default.
        cancellationToken.ThrowIfCancellationRequested();

        // The default width is in characters, and anything not above zero becomes 0. Characters
        // convert to pixels at 6 each, rounded up, so 9.140625 characters give 55 pixels.
        var defaultWidth = this.GetTheDefaultColumnWidthCharacter();
        defaultWidth = defaultWidth > 0 ? defaultWidth : 0;
        var defaultPixels = (int)Math.Ceiling(defaultWidth * 6d);

        var customWidths = this.GetCustomColumnWidthsCharacter();
        var columnWidths = new Dictionary<int, int>();
        // Every column from the worksheet start slot to the end slot inclusive gets an entry: its
        // custom width if one exists, otherwise the default.
        for (var i = this.GetWorksheet().GetStartSlot(); i <= this.GetWorksheet().GetEndSlot(); i++)
        {
            if (customWidths.ContainsKey(i))
            {
                columnWidths[i] = (int)Math.Ceiling(customWidths[i] * 6d);
            }
            else
            {
                columnWidths[i] = defaultPixels;
            }
        }

        return columnWidths;
    }

    private double GetTheDefaultColumnWidthCharacter()
    {
        // The sheet format takes precedence; its value is in 1/256 characters, so 2560 gives 10.
        // Otherwise the default-width record is scaled by 1.142578125, so 8 gives 9.140625.
        if (this.GetSheetFormat() != null)
        {
            return this.GetSheetFormat().Value / 256d;
        }
        if (this.GetDefaultFormat() != null)
        {
            return this.GetDefaultFormat().DefaultWidth * 1.142578125;
        }
        return 0;
    }

    /// <summary>
    /// Gets the custom column widths.
    /// </summary>
    /// <returns>System.Collections.Generic.Dictionary&lt;System.Int32, System.Double&gt;.</returns>
    private Dictionary<int, double> GetCustomColumnWidthsCharacter()
    {
        var widths = new Dictionary<int, double>();

        if (this.GetColumnFormats().Count == 0)
        {
            return widths;
        }

        this.GetColumnFormats().ForEach(
            colinfo =>
                {
                    // Each record covers columns firstWord to secondWord inclusive with width
                    // thirdWord / 256. Widths that are not positive are skipped, and later
                    // overlapping records overwrite earlier ones.
                    int last = colinfo.secondWord, first = colinfo.firstWord;
                    var w = colinfo.thirdWord / 256d;
                    for (var i = first; i <= last; i++)
                    {
                        if (w > 0)
                        {
                            widths[i] = w;
                        }
                    }
                });

        return widths;
    }

    public Dictionary<int, string> GetColumnHeaders(IRange range, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // No header row is read, so every range yields an empty dictionary.
        return new Dictionary<int, string>();
    }
}
