using System.Collections.Generic;
using System.Threading;
using Morph.DataDrivers.Excel.Import;
using Morph.FSContracts;

/// <summary>
/// The names the import driver and the workbook readers call the members of
/// <see cref="WorksheetReaderBase"/> and <see cref="IRange"/> by.
/// </summary>
internal static class WorksheetReaderCalls
{
    /// <summary>The range the sheet uses.</summary>
    public static IRange GetRange(this WorksheetReaderBase reader, CancellationToken ct) => reader.ReadUsedRange(ct);

    /// <summary>The range a named range covers on the sheet.</summary>
    public static IRange GetRange(this WorksheetReaderBase reader, NamedValue source, CancellationToken ct) => reader.ReadDatasetFromSource(source, ct);

    public static void ReadRange(this WorksheetReaderBase reader, IRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken ct) => reader.FillColumns(range, options, columns, ct);

    public static Dictionary<int, int> ReadColumnWidths(this WorksheetReaderBase reader, CancellationToken ct) => reader.GetColumnWidths(ct);

    public static Dictionary<int, string> ReadNotesFromRange(this WorksheetReaderBase reader, IRange range, CancellationToken ct) => reader.GetColumnHeaders(range, ct);

    // IRange: its implementations keep columns where IRange says rows (CellPositionRange holds the column
    // in LineRange.start, PositionRange the column in its slot), so the column calls map to the row members.

    public static IRange WithoutSurroundingEmptyCells(this IRange range) => range.Clone();

    public static IRange CropFromTop(this IRange range) => range.ToFromOrigin();

    /// <summary>Moves the first row down by <paramref name="rows"/>.</summary>
    public static IRange Shift(this IRange range, uint rows) => range.ExtendEndColumn(rows);

    /// <summary>The first row of the range only (the header row).</summary>
    public static IRange TrimEmptyCells(this IRange range) => range.ClampEndColumn();

    public static bool IsNotFullyOccupied(this IRange range) => range.IsInverted();

    public static int ColumnCount(this IRange range) => range.RowSpan();

    public static ulong RowCount(this IRange range) => range.ColumnSpan();

    public static int StartColumn(this IRange range) => range.StartRow();
}
