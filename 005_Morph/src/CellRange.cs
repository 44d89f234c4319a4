using System;
using System.Text;
using Morph.FSContracts;

/// <summary>
/// Represents a notation of a rectangle range defined by its anchor cells in Excel in the A1 notation.
/// </summary>
internal sealed class CellRange
{
    /// <summary>
    /// Number notation of the row of the left upper corner, starting with 1.
    /// </summary>
    private string _startRow;

    /// <summary>
    /// Letter notation of the column of the left upper corner.
    /// </summary>
    private string _startColumn;

    /// <summary>
    /// Number notation of the row of the right lower corner, starting with 1.
    /// </summary>
    private string _endRow;

    /// <summary>
    /// Letter notation of the column of the right lower corner.
    /// </summary>
    private string _endColumn;

    /// <summary>
    /// Creates a new instance of <see cref="CellRange"/> with specified parameters.
    /// </summary>
    public CellRange(string startRow, string startColumn, string endRow, string endColumn)
    {
        if (startRow == null)
        {
            throw new ArgumentNullException(nameof(startRow));
        }

        if (startColumn == null)
        {
            throw new ArgumentNullException(nameof(startColumn));
        }

        if (endRow == null)
        {
            throw new ArgumentNullException(nameof(endRow));
        }

        if (endColumn == null)
        {
            throw new ArgumentNullException(nameof(endColumn));
        }

        this.SetStartRow(startRow);
        this.SetStartColumn(startColumn);
        this.SetEndRow(endRow);
        this.SetEndColumn(endColumn);
    }

    public string StartRow()
    {
        return this._startRow;
    }

    /// <summary>
    /// Sets a number notation of the row of the left upper corner.
    /// </summary>
    /// <param name="row"></param>
    private void SetStartRow(string row)
    {
        this._startRow = row;
    }

    public string StartColumn()
    {
        return this._startColumn;
    }

    /// <summary>
    /// Sets a letter notation of the column of the left upper corner.
    /// </summary>
    /// <param name="column"></param>
    private void SetStartColumn(string column)
    {
        this._startColumn = column;
    }

    public string EndRow()
    {
        return this._endRow;
    }

    /// <summary>
    /// Sets a number notation of the row of the right lower corner.
    /// </summary>
    /// <param name="row"></param>
    private void SetEndRow(string row)
    {
        this._endRow = row;
    }

    public string EndColumn()
    {
        return this._endColumn;
    }

    /// <summary>
    /// Sets a letter notation of the column of the right lower corner.
    /// </summary>
    /// <param name="column"></param>
    private void SetEndColumn(string column)
    {
        this._endColumn = column;
    }

    /// <summary>
    /// Creates a range starting at the first cell and spanning the given number of columns and rows.
    /// </summary>
    public static CellRange FromSize(int columnCount, int rowCount)
    {
        if (columnCount < 1)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523381528), StringResolver.Lookup(-1523381562));
        }

        if (rowCount < 1)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523381528), StringResolver.Lookup(-1523381571));
        }

        // The range always starts at the first cell; the end is derived from zero-based counts,
        // e.g. 3 columns and 10 rows give the last column index 2 and the row text from index 9.
        return new CellRange(StringResolver.Lookup(-1523344202), StringResolver.Lookup(-1523381584), SheetHelper.ToOneBasedText(rowCount - 1), SheetHelper.ToColumnLetters(columnCount - 1));
    }

    public static CellRange FromDataset(Dataset dataset)
    {
        // Both branches give the same value, so the row index equals the dataset length; only the
        // column index is reduced by one.
        int rowIndex = dataset.Length == 0 ? 0 : dataset.Length;
        int columnIndex = dataset.Width == 0 ? 0 : dataset.Width - 1;
        return new CellRange(StringResolver.Lookup(-1523344202), StringResolver.Lookup(-1523381584), SheetHelper.ToOneBasedText(rowIndex), SheetHelper.ToColumnLetters(columnIndex));
    }

    public static CellRange FromDatasetWithHeader(Dataset dataset)
    {
        // A header row needs at least one column, so a dataset with no columns is rejected.
        if (dataset.Width == 0)
        {
            throw new ArgumentException(StringResolver.Lookup(-1523381366), StringResolver.Lookup(-1523381592));
        }

        int columnCount = dataset.Width;
        // One extra row holds the header; an empty dataset still yields the header plus one row,
        // that is 2.
        int rowCount = dataset.Length == 0 ? 2 : dataset.Length + 1;
        return FromSize(columnCount, rowCount);
    }

    /// <summary>
    /// Gets an A1-type notation of the range 
    /// </summary>
    /// <returns>A1-type range notation.</returns>
    public string ToAbsoluteString()
    {
        StringBuilder sb = new StringBuilder();

        // Each coordinate is prefixed with '$' so the reference stays fixed when copied.
        sb.Append('$');
        sb.Append(this.StartColumn());
        sb.Append('$');
        sb.Append(this.StartRow());
        sb.Append(StringResolver.Lookup(-1523381601));
        sb.Append(this.EndColumn());
        sb.Append('$');
        sb.Append(this.EndRow());

        return sb.ToString();
    }

    /// <summary>
    /// Gets without $-symbols
    /// </summary>
    /// <returns></returns>
    public string ToRelativeString()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append(StartColumn());
        sb.Append(StartRow());
        sb.Append(':');
        sb.Append(EndColumn());
        sb.Append(EndRow());

        return sb.ToString();
    }
}
