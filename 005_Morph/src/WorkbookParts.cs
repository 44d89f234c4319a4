using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The sheets and the named ranges (tables) of a workbook, as its reader lists them when the file is
/// opened. Names are compared exactly.
/// </summary>
internal sealed class WorkbookParts
{
    private readonly WorksheetEntry[] sheets;
    private readonly NamedRangeEntry[] tables;

    public WorkbookParts(IEnumerable<WorksheetEntry> sheets, IEnumerable<NamedRangeEntry> tables)
    {
        if (sheets == null)
            throw new ArgumentNullException(nameof(sheets));
        if (tables == null)
            throw new ArgumentNullException(nameof(tables));
        this.sheets = sheets.ToArray();
        this.tables = tables.ToArray();
    }

    /// <summary>The sheets in workbook order.</summary>
    public IReadOnlyList<WorksheetEntry> GetSheets() => sheets;

    /// <summary>The named ranges in the order the workbook lists them.</summary>
    public IReadOnlyList<NamedRangeEntry> GetTables() => tables;

    /// <summary>The named ranges sorted by name.</summary>
    public IEnumerable<NamedRangeEntry> OrderedTables() => tables.OrderBy(table => table.Name);

    public int SheetCount() => sheets.Length;

    public bool HasSheet(string name) => sheets.Any(sheet => sheet.Name == name);

    public bool HasTable(string name) => tables.Any(table => table.Name == name);
}
