/*
 * Represents a span between two caret locators in a document. The start may lie after the end, so
 * the range keeps its direction. Row and column accessors read and write through the locators. The
 * row-based queries treat whichever end comes earlier as the top. GetNormalized returns an ordered
 * range over the same locator objects, and the lock, unlock and highlight methods act on both
 * ends, doing nothing when either end is missing.
 */
using Morph.CSContracts.Util;
using System;

internal sealed class CellRange
{
    private CaretLocator _start;
    private CaretLocator _end;
    /// <summary>
    /// Creates a collapsed range with two separate locators at the same cell, so moving one end
    /// later does not move the other.
    /// </summary>
    public CellRange(TextDocument document, int row, int column)
    {
        SetStart(new CaretLocator(document, row, column));
        SetEnd(new CaretLocator(document, row, column));
    }
    public CellRange(TextDocument document, int startRow, int startColumn, int endRow, int endColumn)
    {
        SetStart(new CaretLocator(document, startRow, startColumn));
        SetEnd(new CaretLocator(document, endRow, endColumn));
    }
    /// <summary>
    /// Stores the given locators by reference, so the row and column setters change these objects
    /// and any other range holding them.
    /// </summary>
    public CellRange(CaretLocator start, CaretLocator end)
    {
        SetStart(start);
        SetEnd(end);
    }
    public CaretLocator GetStart()
    {
        return _start;
    }
    public void SetStart(CaretLocator value)
    {
        _start = value;
    }
    public CaretLocator GetEnd()
    {
        return _end;
    }
    public void SetEnd(CaretLocator value)
    {
        _end = value;
    }
    public int GetStartRow()
    {
        return GetStart().GetRowIndex();
    }
    public void SetStartRow(int value)
    {
        GetStart().SetRowIndex(value);
    }
    public int GetEndRow()
    {
        return GetEnd().GetRowIndex();
    }
    public void SetEndRow(int value)
    {
        GetEnd().SetRowIndex(value);
    }
    public int GetStartColumn()
    {
        return GetStart().GetColumnIndex();
    }
    public void SetStartColumn(int value)
    {
        GetStart().SetColumnIndex(value);
    }
    public int GetEndColumn()
    {
        return GetEnd().GetColumnIndex();
    }
    public void SetEndColumn(int value)
    {
        GetEnd().SetColumnIndex(value);
    }
    public bool IsSingleCell()
    {
        return GetStartRow() == GetEndRow() && GetStartColumn() == GetEndColumn();
    }
    /// <summary>
    /// False when either end is null; otherwise compares the paragraphs of both ends with ==.
    /// </summary>
    public bool IsSameSheet()
    {
        return GetStart() != null && GetEnd() != null && GetStart().GetParagraph() == GetEnd().GetParagraph();
    }
    public bool Contains(int row)
    {
        return NumberUtil.IsBetween(row, GetStartRow(), GetEndRow(), true, true);
    }
    /// <summary>
    /// Matches the row of the earlier end: for start row 5 and end row 2 the range is reversed, so
    /// IsAtStart(2) is true and IsAtStart(5) is false. A single cell is never at start, while a
    /// one-row range spanning different columns matches its only row.
    /// </summary>
    public bool IsAtStart(int row)
    {
        if (IsSingleCell())
        {
            return false;
        }
        if (GetEndRow() > GetStartRow())
        {
            return row == GetStartRow();
        }
        return row == GetEndRow();
    }
    /// <summary>
    /// Mirror of IsAtStart: matches the row of the later end and is false for a single cell.
    /// </summary>
    public bool IsAtEnd(int row)
    {
        if (IsSingleCell())
        {
            return false;
        }
        if (GetEndRow() > GetStartRow())
        {
            return row == GetEndRow();
        }
        return row == GetStartRow();
    }
    /// <summary>
    /// On one row the smaller column wins; across rows it is the column of the earlier end, so
    /// start (1,9) and end (3,2) give 9 even though 2 is smaller.
    /// </summary>
    public int GetMinColumn()
    {
        if (GetEndRow() == GetStartRow())
        {
            return Math.Min(GetStartColumn(), GetEndColumn());
        }
        if (GetEndRow() > GetStartRow())
        {
            return GetStartColumn();
        }
        return GetEndColumn();
    }
    /// <summary>
    /// Counterpart of GetMinColumn: across rows, start (1,9) and end (3,2) give 2, the column of
    /// the later end.
    /// </summary>
    public int GetMaxColumn()
    {
        if (GetEndRow() == GetStartRow())
        {
            return Math.Max(GetStartColumn(), GetEndColumn());
        }
        if (GetEndRow() > GetStartRow())
        {
            return GetEndColumn();
        }
        return GetStartColumn();
    }
    public void LockEnds()
    {
        if (GetStart() == null || GetEnd() == null)
        {
            return;
        }
        GetStart().ComputeColumnFromCaretOffset();
        GetEnd().ComputeColumnFromCaretOffset();
    }
    public void UnlockEnds()
    {
        if (GetStart() == null || GetEnd() == null)
        {
            return;
        }
        GetStart().ComputeCaretOffset();
        GetEnd().ComputeCaretOffset();
    }
    /// <summary>
    /// Returns null if either end is missing. The range counts as reversed when the end row is
    /// above the start row, or, on the same row, the end column is left of the start column; the
    /// ends are then swapped. The new range reuses the same locator objects rather than copies.
    /// </summary>
    public CellRange GetNormalized()
    {
        if (GetStart() == null || GetEnd() == null)
        {
            return null;
        }
        bool reversed = false;
        if (GetStartRow() == GetEndRow())
        {
            reversed = GetEndColumn() < GetStartColumn();
        }
        else if (GetEndRow() < GetStartRow())
        {
            reversed = true;
        }
        if (reversed)
        {
            return new CellRange(GetEnd(), GetStart());
        }
        return new CellRange(GetStart(), GetEnd());
    }
    public void ApplyHighlight()
    {
        if (GetStart() == null || GetEnd() == null)
        {
            return;
        }
        GetStart().Reset();
        GetEnd().Reset();
    }
}
