/*
 * Indexes a workbook's column definitions, sheet relations and configuration entries, and derives
 * one SheetInfo per column definition. Each column's DataType is the key into the relations, so
 * every column must name an existing relation's sheet or the constructor throws. BuildModel and
 * the Find methods then read from these arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

internal sealed class ColumnCatalog
{
    public readonly MatchCriteria Relationships;
    private readonly ColumnDefinition[] columns;
    private readonly Dictionary<string, SheetRelation> relations;
    private readonly ConfigEntry[] entries;
    private readonly SheetInfo[] sheets;

    internal ColumnCatalog(MatchCriteria relationships, IEnumerable<ColumnDefinition> columns, IEnumerable<SheetRelation> relations, IEnumerable<ConfigEntry> entries)
    {
        Relationships = relationships;
        this.columns = columns.ToArray();
        // ToDictionary throws ArgumentException if two relations share a sheet name. It must run
        // before the sheets line, because CreateSheet reads this dictionary.
        this.relations = relations.ToDictionary(relation => relation.GetSheetName(), relation => relation);
        this.entries = entries.ToArray();
        sheets = this.columns.Select(column => CreateSheet(column)).ToArray();
    }

    public WorkbookParts BuildModel()
    {
        // Only visible sheets become worksheet entries, and only entries whose isEnabled is false
        // become named ranges, each marked false.
        return new WorkbookParts(
            Array.ConvertAll(Array.FindAll(sheets, sheet => sheet.IsVisible()), sheet => new WorksheetEntry(sheet.Name(), sheet.SheetId(), sheet.State())),
            Array.ConvertAll(Array.FindAll(entries, entry => !entry.isEnabled), entry => new NamedRangeEntry(entry.name, false)));
    }

    public CatalogDefinition FindSheet(string name)
    {
        StringUtil.EnsureNonEmptyStringArgument(name, StringResolver.Lookup(-1523381344));
        // Returns the first sheet whose name matches exactly, or null when none does.
        int index = Array.FindIndex(sheets, sheet => sheet.Name() == name);
        if (index < 0)
        {
            return null;
        }
        return sheets[index];
    }

    public ConfigEntry? FindTable(string name)
    {
        StringUtil.EnsureNonEmptyStringArgument(name, StringResolver.Lookup(-1523381344));
        int index = Array.FindIndex(entries, entry => entry.name == name);
        if (index >= 0)
        {
            return entries[index];
        }
        return null;
    }

    private SheetInfo CreateSheet(ColumnDefinition column)
    {
        if (!relations.ContainsKey(column.DataType))
        {
            throw new Exception(StringResolver.Lookup(-1523375560) + column.ColumnName + StringResolver.Lookup(-1523375623) + column.DataType + StringResolver.Lookup(-1523347506) + StringResolver.Lookup(-1523375653));
        }
        var relation = relations[column.DataType];
        return new SheetInfo(column, relation, relation.IsWorksheet(Relationships));
    }
}
