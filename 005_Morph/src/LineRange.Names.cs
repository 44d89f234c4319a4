/// <summary>
/// The cell position under the names its readers use: SheetHelper.ParseCellReference puts the
/// column in start and the row in end.
/// </summary>
internal partial struct LineRange {
    public readonly int Column => start;

    public readonly int Row => end;

    public readonly bool HasColumn() => HasStart();

    public readonly bool HasRow() => HasEnd();
}
