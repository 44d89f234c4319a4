/*
 * Holds a rectangular cell range as two LineRange positions, each keeping its row in start and its
 * column in end. The constructors and the static empty factory fill the two positions, and the
 * count, span and inversion queries then read them. The span, start-row and inversion queries
 * throw unless IsFinite holds. ExtendEndColumn, ClampEndColumn and Clone never change the instance
 * but build a new one, since the setters are private and are only called from constructors.
 */
using System;

/// <summary>
/// A range of cells given by a start and an end position.
/// </summary>
internal sealed class CellPositionRange : IRange
{
    /// <summary>
    /// Top-left position: its start field is read as the row and its end field as the column
    /// throughout the class.
    /// </summary>
    private LineRange start;

    private LineRange end;

    public CellPositionRange(int startRow, int startColumn, int endRow, int endColumn)
    {
        this.SetStart(new LineRange(startRow, startColumn));
        this.SetEnd(new LineRange(endRow, endColumn));
    }

    /// <summary>
    /// A null argument becomes 0 through GetValueOrDefault rather than staying absent.
    /// </summary>
    public CellPositionRange(int? startRow, int? startColumn, int? endRow, int? endColumn)
    {
        this.SetStart(new LineRange(startRow.GetValueOrDefault(), startColumn.GetValueOrDefault()));
        this.SetEnd(new LineRange(endRow.GetValueOrDefault(), endColumn.GetValueOrDefault()));
    }

    public CellPositionRange(string range)
    {
        string[] parts = range.Split(':', StringSplitOptions.None);
        this.SetStart(LineRange.Parse(parts[0]));
        if (parts.Length == 2)
        {
            this.SetEnd(LineRange.Parse(parts[1]));
            return;
        }

        // Any number of parts other than two, such as text with no colon, makes the end the same
        // position as the start.
        this.SetEnd(this.GetStart());
    }

    public LineRange GetStart()
    {
        return this.start;
    }

    private void SetStart(LineRange value)
    {
        this.start = value;
    }

    public LineRange GetEnd()
    {
        return this.end;
    }

    private void SetEnd(LineRange value)
    {
        this.end = value;
    }

    public bool IsUnbounded()
    {
        return this.GetStart().IsEmpty() && this.GetEnd().IsEmpty();
    }

    public static CellPositionRange CreateEmpty()
    {
        return new CellPositionRange(-1, -1, -2, -2);
    }

    /// <summary>
    /// With both rows present the count is inclusive, so rows 3 to 7 give 7 - 3 + 1 = 5. With only
    /// one row present it is 1, and with none it is null.
    /// </summary>
    public int? GetRowCount()
    {
        if (this.GetEnd().HasStart() && this.GetStart().HasStart())
        {
            return this.GetEnd().start - this.GetStart().start + 1;
        }

        if (this.GetEnd().HasStart() || this.GetStart().HasStart())
        {
            return 1;
        }

        return null;
    }

    public int? GetColumnCount()
    {
        if (this.GetEnd().HasEnd() && this.GetStart().HasEnd())
        {
            return this.GetEnd().end - this.GetStart().end + 1;
        }

        if (this.GetEnd().HasEnd() || this.GetStart().HasEnd())
        {
            return 1;
        }

        return null;
    }

    public bool IsFinite()
    {
        return this.GetStart().IsComplete() && this.GetEnd().IsComplete();
    }

    public bool IsInverted()
    {
        if (!this.IsFinite())
        {
            throw new Exception(StringResolver.Lookup(-1523374867));
        }

        return this.GetEnd().end < this.GetStart().end || this.GetEnd().start < this.GetStart().start;
    }

    public int RowSpan()
    {
        if (!this.IsFinite())
        {
            throw new Exception(StringResolver.Lookup(-1523374867));
        }

        return this.GetRowCount().Value;
    }

    public ulong ColumnSpan()
    {
        if (!this.IsFinite())
        {
            throw new Exception(StringResolver.Lookup(-1523374867));
        }

        return (ulong)this.GetColumnCount().Value;
    }

    public int StartRow()
    {
        if (!this.IsFinite())
        {
            throw new Exception(StringResolver.Lookup(-1523374867));
        }

        return this.GetStart().start;
    }

    /// <summary>
    /// Keeps the end position and moves the start to row 1, column 1.
    /// </summary>
    public IRange ToFromOrigin()
    {
        return new CellPositionRange(1, 1, this.GetEnd().start, this.GetEnd().end);
    }

    public IRange ExtendEndColumn(uint count)
    {
        if (this.GetStart().HasEnd())
        {
            // Adding in long stops the start column plus a uint count from wrapping before the
            // int.MaxValue check; for example, start column 3 with count 4 gives 7.
            long newEnd = this.GetStart().end + count;
            if (newEnd > int.MaxValue)
            {
                throw new ArgumentException($"{StringResolver.Lookup(-1523374893)}{count}{StringResolver.Lookup(-1523374911)}{int.MaxValue}{StringResolver.Lookup(-1523374987)}");
            }

            return new CellPositionRange(this.GetStart().start, (int)newEnd, this.GetEnd().start, this.GetEnd().end);
        }

        return this.Clone();
    }

    /// <summary>
    /// The end column is set to the start column, so GetColumnCount then returns 1; for example,
    /// start column 2 and end column 5 become 2 and 2.
    /// </summary>
    public IRange ClampEndColumn()
    {
        return new CellPositionRange(this.GetStart().start, this.GetStart().end, this.GetEnd().start, this.GetStart().end);
    }

    public IRange Clone()
    {
        return new CellPositionRange(this.GetStart().start, this.GetStart().end, this.GetEnd().start, this.GetEnd().end);
    }

    public override string ToString()
    {
        if (!this.IsUnbounded())
        {
            return this.GetStart().ToString() + StringResolver.Lookup(-1523374998) + this.GetEnd().ToString();
        }

        return StringResolver.Lookup(-1523375006);
    }
}
