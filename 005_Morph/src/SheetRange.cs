/// <summary>
/// Presents a rectangular window over the Values of a Google Sheets ValueRange, using inclusive
/// start and end row and column indices into those Values. A start of -1, or a start past its end,
/// marks the window empty. The factories set the bounds. FromSource gives an empty window.
/// CreateFromOffset sizes the window to the data after optional blank leading rows and a count of
/// hidden rows. CreateFromNamedRange sizes it from a named range's extent, starting at a given row.
/// Callers read rows with GetRow or GetCurrentRow. AdvanceRows moves the start row down, which
/// shrinks the window until it becomes empty.
/// </summary>
internal sealed class SheetRange
{
    private readonly Google.Apis.Sheets.v4.Data.ValueRange source;
    private readonly System.Collections.Generic.IList<System.Collections.Generic.IList<object>> rows;
    /// <summary>
    /// All four bounds are absolute, inclusive indices into rows, not offsets relative to the
    /// window.
    /// </summary>
    private int startRow;
    private int startColumn;
    private int endRow;
    private int endColumn;

    private SheetRange(
            Google.Apis.Sheets.v4.Data.ValueRange valueRange,
            int startRowIndex,
            int startColumnIndex,
            int endRowIndex,
            int endColumnIndex)
    {
        if (valueRange == null) throw new System.ArgumentNullException("source");
        source = valueRange;
        // A null Values list becomes an empty array, so rows is never null and GetRow returns
        // all-null rows instead of failing.
        rows = valueRange.Values ?? new object[0][];
        SetStartRow(startRowIndex);
        SetStartColumn(startColumnIndex);
        SetEndRow(endRowIndex);
        SetEndColumn(endColumnIndex);
    }

    public Google.Apis.Sheets.v4.Data.ValueRange GetSource()
    { return source; }

    public System.Collections.Generic.IList<System.Collections.Generic.IList<object>> GetRows()
    { return rows; }

    public int GetStartRow()
    { return startRow; }

    private void SetStartRow(int value)
    { startRow = value; }

    public int GetStartColumn()
    { return startColumn; }

    private void SetStartColumn(int value)
    { startColumn = value; }

    public int GetEndRow()
    { return endRow; }

    private void SetEndRow(int value)
    { endRow = value; }

    public int GetEndColumn()
    { return endColumn; }

    private void SetEndColumn(int value)
    { endColumn = value; }

    /// <summary>
    /// Создает cell range в котором все позиции указывают на пустые значения.
    /// </summary>
    public static SheetRange FromSource(Google.Apis.Sheets.v4.Data.ValueRange valueRange)
    {
        // Start -1 with end 0 makes IsEmpty true, so both counts are 0 and GetRow returns null.
        return new SheetRange(valueRange, -1, -1, 0, 0);
    }

    /// <summary>
    /// Создает cell range размером с лист, скрывая несущественные (пустые) граничные ячейки.
    /// </summary>
    public static SheetRange CreateFromOffset(Google.Apis.Sheets.v4.Data.ValueRange sheet, bool skipEmptyLeadingRows, int hiddenRowCount, int scanRowCount)
    {
        if (sheet == null) throw new System.ArgumentNullException("source");
        if (hiddenRowCount < 0) throw new System.ArgumentException("'hiddenColumnCount' cannot be less than zero.", "hiddenRowCount");
        if (SheetsHelpers.IsValueRangeEmpty(sheet)) return FromSource(sheet);

        int firstRow;
        if (skipEmptyLeadingRows)
            firstRow = FindFirstNonEmptyRow(sheet, sheet.Values.Count);
        else
            firstRow = 0;
        // The hidden-row count is added only when a non-empty row was found, so -1 stays -1 and
        // the window stays empty; for example, a first non-empty row of 2 with hiddenRowCount 1
        // starts the window at row 3.
        if (firstRow >= 0) firstRow += hiddenRowCount;
        // The width is taken from the longest row among at most scanRowCount rows from firstRow,
        // so longer rows further down are cut at that width; for example, a longest scanned row of
        // 6 cells gives end column 5.
        int columnCount = GetMaxRowLength(sheet, firstRow, 0, scanRowCount);

        // If firstRow lands past the last row, start exceeds end and the window is empty.
        return new SheetRange(sheet, firstRow, 0, sheet.Values.Count - 1, columnCount - 1);
    }

    /// <summary>
    /// Создает cell range который лежит в границах диапазона с названием.
    /// </summary>
    public static SheetRange CreateFromNamedRange(Google.Apis.Sheets.v4.Data.NamedRange namedRange, Google.Apis.Sheets.v4.Data.ValueRange documentSheet, int inclusiveStartRowIndex)
    {
        if (namedRange == null) throw new System.ArgumentNullException("namedRange");
        if (!SheetsHelpers.HasCompleteBounds(namedRange.Range)) throw new System.Exception(
            "Named range contains null values in its range: " + namedRange.Name + "..");
        if (documentSheet == null) throw new System.ArgumentNullException("documentSheet");
        if (inclusiveStartRowIndex < 0) throw new System.ArgumentException("'inclusiveStartRowIndex' cannot be less than zero.", "inclusiveStartRowIndex");

        Google.Apis.Sheets.v4.Data.GridRange range = namedRange.Range;

        int startRowshift = inclusiveStartRowIndex;


        // The end indices are the range's height and width minus 1; for example, StartRowIndex 10,
        // EndRowIndex 20, StartColumnIndex 2 and EndColumnIndex 5 give end row 9 and end column 2,
        // so the window starts at inclusiveStartRowIndex and column 0.
        return new SheetRange(
            documentSheet,
            startRowshift,
            0,
            range.EndRowIndex.Value - range.StartRowIndex.Value - 1,
            range.EndColumnIndex.Value - range.StartColumnIndex.Value - 1);
    }

    public bool IsEmpty()
    { return GetStartRow() == -1 || GetStartColumn() == -1 || GetStartRow() > GetEndRow() || GetStartColumn() > GetEndColumn(); }

    public int GetRowCount()
    {
        if (IsEmpty()) return 0;
        // Bounds are inclusive, so start 3 and end 7 give 5 rows.
        return GetEndRow() - GetStartRow() + 1;
    }

    public int GetColumnCount()
    {
        if (IsEmpty()) return 0;
        return GetEndColumn() - GetStartColumn() + 1;
    }

    public void AdvanceRows(int count)
    {
        // Does nothing on a window built empty with -1 starts; otherwise the start can pass the
        // end, for example start 3, end 7 and count 5 give start 8, which makes the window empty.
        if (GetStartRow() < 0 || GetStartColumn() < 0) return;
        SetStartRow(GetStartRow() + count);
    }

    public object[] GetCurrentRow()
    {
        return GetRow(GetStartRow());
    }

    /// <summary>
    /// rowIndex is an absolute index into Values and must lie between the start and end rows; the
    /// result always has GetColumnCount slots, with null for any cell that doesn't exist.
    /// </summary>
    public object[] GetRow(int rowIndex)
    {
        if (IsEmpty()) return null;
        if (rowIndex < GetStartRow() || rowIndex > GetEndRow()) throw new System.IndexOutOfRangeException(
            $"The row index {rowIndex} is outside the range.");

        object[] result = new object[GetColumnCount()];
        // End rows set from a named range can lie past the sheet's last row, and such rows come
        // back as all-null arrays.
        if (rowIndex >= GetRows().Count) return result;
        System.Collections.Generic.IList<object> row = GetRows()[rowIndex];
        // Only cells the row actually holds are copied; for example, start column 1, end column 3
        // and a 3-cell row fill slots 0 and 1 from cells 1 and 2 and leave slot 2 null.
        for (int column = GetStartColumn(); column < row.Count && column <= GetEndColumn(); column++)
            result[column - GetStartColumn()] = row[column];
        return result;
    }

    private static int FindFirstNonEmptyRow(Google.Apis.Sheets.v4.Data.ValueRange sheet, int maxRowCount)
    {
        System.Collections.Generic.IList<System.Collections.Generic.IList<object>> values = sheet.Values;

        int rowIndex;

        int length = System.Math.Min(values.Count, maxRowCount);
        for (rowIndex = 0; rowIndex < length; rowIndex++)
        {
            System.Collections.Generic.IList<object> row = values[rowIndex];

            if (row.Count == 0) continue;

            for (int cellIdx = 0;
                        cellIdx < row.Count;
                        cellIdx++)
                if (row[cellIdx] as string != string.Empty)
                    return rowIndex;
        }

        return -1;
    }

    private static int GetMaxRowLength(
            Google.Apis.Sheets.v4.Data.ValueRange sheet,
            int startRowIndex,
            int startColumnIndex,
            int rowCount)
    {
        System.Collections.Generic.IList<System.Collections.Generic.IList<object>> values = sheet.Values;

        if (SheetsHelpers.IsValueRangeEmpty(sheet) || startRowIndex < 0 || startColumnIndex < 0 || startRowIndex >= values.Count) return 0;

        int longestRowLength = 0;
        // The scan covers rows from startRowIndex up to the smaller of the last row index and
        // startRowIndex + rowCount - 1; for example, start 3, rowCount 10 and 8 rows scan rows 3
        // to 7, and a rowCount of 0 scans nothing.
        int inclusiveColumnCount = System.Math.Min(values.Count - 1, startRowIndex + rowCount - 1);
        for (int firstRow = startRowIndex; firstRow <= inclusiveColumnCount; firstRow++)
            if (values[firstRow].Count > longestRowLength)
                longestRowLength = values[firstRow].Count;

        // The caller passes column 0, so the result is the plain longest length among the scanned
        // rows.
        return longestRowLength - startColumnIndex;
    }
}
