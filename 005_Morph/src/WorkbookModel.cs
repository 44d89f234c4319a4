/*
 * Holds a workbook's parsed sheet headers, defined names and supporting record tables, and answers
 * lookups over them. It finds sheets by label, defined names by their text, and the run of sheets
 * that a reference table entry spans. The lists arrive through setters and are null until set, so
 * the setters must be called before any lookup that reads them. The shared string table is parsed
 * from its record only on the first GetSharedStrings call and is cached after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


internal sealed class WorkbookModel
{
    /// <summary>
    /// The order of this list matters: FindSheet reports positions in it, and GetRangeCells indexes
    /// it directly.
    /// </summary>
    private List<RecordHeader> sheets;
    private List<RecordHeader> tables;
    private List<DefinedName> fonts;
    private List<DefinedName> namedRanges;
    private List<FlagsRecord> relationships;
    private ResourceEntryTable workbook;
    private StringTableRecord sharedStringsPart;
    /// <summary>
    /// Cache filled by GetSharedStrings; it stays null until the first call succeeds.
    /// </summary>
    private Morph.DataDrivers.Excel.Import.Model.SharedStringsTable sharedStrings;


    public WorkbookModel()
    {
    }

    public List<RecordHeader> GetSheets()
    { return sheets; }

    public void SetSheets(List<RecordHeader> value)
    { sheets = value; }

    public List<RecordHeader> GetTables()
    { return tables; }

    public void SetTables(List<RecordHeader> value)
    { tables = value; }

    public List<DefinedName> GetFonts()
    { return fonts; }

    public void SetFonts(List<DefinedName> value)
    { fonts = value; }

    public List<DefinedName> GetNamedRanges()
    { return namedRanges; }

    public void SetNamedRanges(List<DefinedName> value)
    { namedRanges = value; }

    public List<FlagsRecord> GetRelationships()
    { return relationships; }

    public void SetRelationships(List<FlagsRecord> value)
    { relationships = value; }

    public ResourceEntryTable GetWorkbook()
    { return workbook; }

    public void SetWorkbook(ResourceEntryTable value)
    { workbook = value; }

    private StringTableRecord GetSharedStringsPart()
    { return sharedStringsPart; }

    public void SetSharedStringsPart(StringTableRecord value)
    { sharedStringsPart = value; }


    public SourceToken FindSheet(string name)
    {
        WorkbookModel.SheetNameMatcher matcher = new WorkbookModel.SheetNameMatcher();
        matcher.SheetName = name;
        // Only sheets whose IsReady returns true can match, and the label comparison is ordinal
        // and case-sensitive; the first match wins.
        int index = GetSheets().FindIndex(new Predicate<RecordHeader>(matcher.Matches));
        if (index < 0)
            return null;
        RecordHeader sheet = GetSheets()[index];
        // The position passed on is 1-based, so the third sheet in the list gives 3.
        return new SourceToken(sheet.GetLabel(), index + 1, (DataSourceType)sheet.GetStatus(), sheet.GetStreamOffset());
    }

    public DefinedName FindNamedRange(string name)
    {
        WorkbookModel.NameMatcher matcher = new WorkbookModel.NameMatcher();
        matcher.Name = name;
        // Returns the first defined name whose text equals name exactly, case-sensitive, or null
        // when none does.
        return GetNamedRanges().Find(new Predicate<DefinedName>(matcher.Matches));
    }

    public RecordHeader[] GetRangeCells(ushort index)
    {
        // index + 1 is computed as an int, so index 65535 doesn't wrap; with 3 entries, only
        // indices 0 to 2 pass.
        if (GetWorkbook().GetEntries().Length < index + 1)
            throw new Exception(string.Format("Отсутствует элемент {0} в таблице с типлами условного форматирования.", index));
        ResourceEntry entry = GetWorkbook().GetEntries()[index];
        // ElementAtOrDefault returns null for an out-of-range index instead of throwing, and that
        // null leads to the descriptive exception below.
        FlagsRecord flags = GetRelationships().ElementAtOrDefault<FlagsRecord>(entry.SupportingBookIndex);
        if (flags == null)
            throw new Exception(string.Format("Отсутствует элемент с индексом (в priority) '{0}' в таблице с дескрипторами условного форматирования.", index));
        if (!flags.GetHasExtension())
            throw new Exception(string.Format("Указанный индекс '{0}' в таблице с типлами указывает на не-ссылочный от  регион (cows unit reference type).", index));
        // FirstSheetIndex and LastSheetIndex are an inclusive index range into the sheet list; a reversed pair is
        // rejected.
        if (entry.FirstSheetIndex > entry.LastSheetIndex)
            throw new Exception(string.Format("Попытка получить доступ к срезу массиву пуста ('{0}' больше, чем '{1}').", entry.FirstSheetIndex, entry.LastSheetIndex));
        // Example: FirstSheetIndex 2, LastSheetIndex 4 gives 3 entries.
        RecordHeader[] cells = new RecordHeader[entry.LastSheetIndex - entry.FirstSheetIndex + 1];
        for (ushort cellIndex = entry.FirstSheetIndex; cellIndex <= entry.LastSheetIndex; ++cellIndex)
        {
            RecordHeader cell = GetSheets().ElementAtOrDefault<RecordHeader>(cellIndex);
            if (cell == null)
                throw new Exception(string.Format("Отсутствует элемент с индексом {0}:{1} в таблице с формулами условного форматирования.", index, cellIndex));
            // Subtracting FirstSheetIndex turns the absolute sheet index into a 0-based slot.
            cells[cellIndex - entry.FirstSheetIndex] = cell;
        }
        return cells;
    }

    public Morph.DataDrivers.Excel.Import.Model.SharedStringsTable GetSharedStrings(CancellationToken cancellationToken)
    {
        // EnsureInitialized runs the factory only while the field is null, and if it throws, the
        // field stays null so the next call parses again; the cancellation token matters only to
        // the call that runs the factory.
        return LazyInitializer.EnsureInitialized(
            ref sharedStrings,
            () =>
            {
                if (GetSharedStringsPart() != null)
                {
                    GetSharedStringsPart().ParseCancellable(cancellationToken);
                    return new Morph.DataDrivers.Excel.Import.Model.SharedStringsTable(GetSharedStringsPart().GetEntries());
                }

                // When no string table record was set, an empty table is cached and returned on
                // every later call.
                return Morph.DataDrivers.Excel.Import.Model.SharedStringsTable.CreateEmpty();
            });
    }


    /// <summary>
    /// Carries the searched label into a Predicate for List.FindIndex.
    /// </summary>
    private sealed class SheetNameMatcher
    {
        public string SheetName;

        public SheetNameMatcher()
        {
        }

        internal bool Matches(RecordHeader sheet)
        {
            // A sheet that isn't ready never matches, even when its label equals the searched
            // name.
            if (sheet.IsReady())
                return sheet.GetLabel() == SheetName;
            return false;
        }
    }


    /// <summary>
    /// Carries the searched text into a Predicate for List.Find.
    /// </summary>
    private sealed class NameMatcher
    {
        public string Name;

        public NameMatcher()
        {
        }

        internal bool Matches(DefinedName definedName)
        {
            return definedName.GetText() == Name;
        }
    }
}
