// Range given by a start and an end index; zero means the index is not set
internal partial struct LineRange {
    public int start;
    public int end;

    public LineRange( int start, int end) {
        this.start= start;
        this.end= end;
    }

    // checks whether the end is set
    public readonly bool HasEnd() {
        return end != 0;
    }

    // checks whether the start is set
    public readonly bool HasStart() {
        return start != 0;
    }

    // checks whether neither the start nor the end is set
    public readonly bool IsEmpty() {
        return start == 0 && end == 0;
    }

    // checks whether both the start and the end are set
    public readonly bool IsComplete() {
        return start != 0 && end != 0;
    }

    // Parses the passed string containing a range.
    public static LineRange Parse( string s) {
        // The first parsed value becomes start and the second end, each zero when absent.
        SheetHelper.ParseCellReference(s.AsSpan(), out var startOrEndIndex, out var endIndex);
        return new LineRange(startOrEndIndex, endIndex);
    }

    public void ThrowIfIncomplete() {
        if( ! IsComplete()) {
            throw new Exception(StringResolver.Lookup(-1523374829));
        }
    }
    
    public override string ToString() {
        // Stored indexes are one-based with zero meaning unset; for start 3 and end 5 this passes
        // 4 and 2, end first.
        int? endIndex= end > 0 ? end -1 : null;
        int? startIndex= start > 0 ? start - 1 : null;
        return SheetHelper.CellReference(endIndex, startIndex);
    }
}
