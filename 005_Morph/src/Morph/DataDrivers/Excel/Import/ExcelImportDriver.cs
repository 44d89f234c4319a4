/*
 * Opens chosen worksheets or named ranges from a workbook reader and turns each into an array of
 * fields, with the header row supplying the column names. GetNamesToLoad chooses the names and
 * checks that they exist, based on WorksheetSource. For each name, LoadDatasetFromNameOrRange
 * opens a sheet reader, normalises the range with FixRange and reads the header through
 * ReadColumnNamesFromOffsetedRange. It then reads the data rows below the header, copies column
 * widths and notes onto the fields, and may prepend a constant sheet or range name column. The
 * driver owns the workbook reader and releases it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Util;
using Morph.DataDrivers.Excel.Common.Model;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.Excel.Import
{
    
    /// <summary>
    /// Settings are copied from the options at construction but stay mutable through the public
    /// properties, and each load reads their current values.
    /// </summary>
    public sealed class ExcelImportDriver : IDisposable
    {
        private readonly string _filename;
        
        private ImportExcelWorksheetSource _worksheetSource;
        
        private StringCollection _worksheetNames;
        
        private StringCollection _rangeNames;
        
        private IntCollection _worksheetPositions;
        
        private string _worksheetNameFromParameter;
        
        private bool _addColumnWithSheetName;
        
        private int _skipLines;
        
        private bool _columnsDontHaveHeaders;
        
        private bool _loadAllColumns;
        
        private List<string> _columnNames;
        
        private FloatingPointConversionErrorOption _floatingPointConversionErrorOption;
        
        /// <summary>
        /// Backs OffsetRange; when set, FixRange leaves the top of a worksheet range uncropped.
        /// </summary>
        private bool _shift;

        /// <summary>
        /// Owned by the driver and disposed in Dispose, so callers must not dispose it separately.
        /// </summary>
        private readonly WorkbookReaderBase _wb;
        /// <summary>
        /// Taken once from the reader at construction; every sheet and named range lookup below
        /// goes through it.
        /// </summary>
        private readonly WorkbookParts _query;

        /// <summary>
        /// options must not be null, because it is dereferenced without a check; filename and wb
        /// are validated before any field is set.
        /// </summary>
        internal ExcelImportDriver(string filename, WorkbookReaderBase wb, ExcelImportDriverOptions options)
        {
            StringUtil.EnsureNonEmptyStringArgument(filename, "filename");
            if (wb == null) throw new ArgumentNullException("wb");

            _filename = filename;
            _wb = wb;
            _query = wb.GetOptions();

            WorksheetSource = options.WorksheetSource;
            WorksheetNames = options.WorksheetNames;
            RangeNames = options.RangeNames;
            WorksheetPositions = options.WorksheetPositions;
            WorksheetNameFromParameter = options.WorksheetNameFromParameter;
            AddColumnWithSheetName = options.AddColumnWithSheetName;
            SkipLines = options.SkipLines;
            ColumnsDontHaveHeaders = options.ColumnsDontHaveHeaders;
            LoadAllColumns = options.LoadAllColumns;
            ColumnNames = options.ColumnNames;
            FloatingPointConversionErrorOption = options.FloatingPointConversionErrorOption;
            OffsetRange = options.OffsetRange;
        }

        #region Properties
        public string FileName { get { return _filename; } }

        public ImportExcelWorksheetSource WorksheetSource { get { return _worksheetSource; } set { _worksheetSource = value; } }

        public StringCollection WorksheetNames { get { return _worksheetNames; } set { _worksheetNames = value; } }

        public StringCollection RangeNames { get { return _rangeNames; } set { _rangeNames = value; } }

        public IntCollection WorksheetPositions { get { return _worksheetPositions; } set { _worksheetPositions = value; } }

        public string WorksheetNameFromParameter { get { return _worksheetNameFromParameter; } set { _worksheetNameFromParameter = value; } }

        public bool AddColumnWithSheetName { get { return _addColumnWithSheetName; } set { _addColumnWithSheetName = value; } }

        public int SkipLines { get { return _skipLines; } set { _skipLines = value; } }

        public bool ColumnsDontHaveHeaders { get { return _columnsDontHaveHeaders; } set { _columnsDontHaveHeaders = value; } }

        public bool LoadAllColumns { get { return _loadAllColumns; } set { _loadAllColumns = value; } }

        public List<string> ColumnNames { get { return _columnNames; } set { _columnNames = value; } }

        public FloatingPointConversionErrorOption FloatingPointConversionErrorOption { get { return _floatingPointConversionErrorOption; } set { _floatingPointConversionErrorOption = value; } }

        public bool OffsetRange { get { return _shift; } set { _shift = value; } }

        private WorkbookReaderBase Wb { get { return _wb; } }

        private WorkbookParts Query { get { return _query; } }
        #endregion

        /// <summary>
        /// Disposes the workbook reader that was supplied to the constructor.
        /// </summary>
        public void Dispose()
        {
            Wb.Dispose();
        }

        /// <summary>
        /// Sheets and named ranges are merged into one list and sorted by name, so the order does
        /// not follow the workbook.
        /// </summary>
        public List<string> GetWorksheetAndRangeNames(CancellationToken token)
        {
            return this.GetOrdredWorkbookEntries(ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges, token).Select(a => a.Name).ToList();
        }

        /// <summary>
        /// Keeps the order that GetSheets returns, and the WorksheetPositions mode relies on that
        /// order to map 1-based positions to names.
        /// </summary>
        public List<string> GetWorksheetNames(CancellationToken token)
        {
            return Query.GetSheets().Select(a => a.Name).ToList();
        }

        public List<string> GetRangeNames(CancellationToken token)
        {
            return Query.OrderedTables().Select(a => a.Name).ToList();
        }

        public int GetWorksheetCount()
        {
            return Query.SheetCount();
        }
        
        /// <summary>
        /// In combined mode, sheets come before named ranges. Returns null when no query is
        /// available, and an unknown mode throws.
        /// </summary>
        public IList<IWorkbookEntry> GetWorkbookEntries(ExcelCommandListSheetsRangesMode mode, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (Query == null) { return null; }
            switch (mode)
            {
                case ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges:
                    return Query.GetSheets().Cast<IWorkbookEntry>().Concat(Query.GetTables().Cast<IWorkbookEntry>()).ToList();

                case ExcelCommandListSheetsRangesMode.Sheets:
                    return Query.GetSheets().Cast<IWorkbookEntry>().ToList();

                case ExcelCommandListSheetsRangesMode.NamedRanges:
                    return Query.GetTables().Cast<IWorkbookEntry>().ToList();

                default:
                    throw new UnsupportedEnumValueException(mode);
            }
        }

        /// <summary>
        /// Sorts with the default string comparer for the name property.
        /// </summary>
        public List<IWorkbookEntry> GetOrdredWorkbookEntries(ExcelCommandListSheetsRangesMode mode, CancellationToken token)
        {
            return GetWorkbookEntries(mode, token).OrderBy(a => a.Name).ToList();
        }
        
        
        /// <summary>
        /// Returns the names to read, plus a flag that says whether they are named ranges. Every
        /// mode returns a single kind, and a missing name throws before any data is read.
        /// </summary>
        private (IList<string> names,bool namedRanges) GetNamesToLoad(CancellationToken t)
        {
            switch (WorksheetSource)
            {
                case ImportExcelWorksheetSource.WorksheetNames:
                    var wsNames = GetWorksheetNames(t);
                    // Except is a set difference, so a missing name is reported once. The
                    // requested list itself is returned unchanged, keeping its order and any
                    // duplicates.
                    var missingWorksheets = WorksheetNames.Except(wsNames);
                    if (missingWorksheets.Any())
                    {
                        throw new Exception(MessagesUtil.ItemNames(missingWorksheets.ToArray(), "Worksheet", "worksheets") + " not found in the file");
                    }
                    return (WorksheetNames, namedRanges: false);

                case ImportExcelWorksheetSource.RangeNames:
                    var rangeNames = GetRangeNames(t);
                    var missingRanges = RangeNames.Except(rangeNames);
                    if (missingRanges.Any())
                    {
                        throw new Exception(MessagesUtil.ItemNames(missingRanges.ToArray(), "Named range", "named ranges") + " not found in the file");
                    }
                    return (RangeNames, namedRanges: true);
                
                case ImportExcelWorksheetSource.WorksheetPositions:
                    var names = GetWorksheetNames(t);
                    var count = names.Count;
                    // Positions are 1-based. For example, with 3 sheets, position 4 fails here and
                    // position 1 maps to names[0]. A position of 0 or below fails here too.
                    var filteredPositions = WorksheetPositions.Where(pos => pos > count || pos < 1);
                    if (filteredPositions.Any())
                    {
                        throw new Exception($"Worksheet {filteredPositions.First()} not found in the file");
                    }
                    // Example: with sheets [A, B, C] and positions [3, 1], the result is [C, A].
                    return (WorksheetPositions.Select(a => names[a - 1]).ToArray(), namedRanges: false);

                case ImportExcelWorksheetSource.Parameter:
                    var worksheetNameParameter = WorksheetNameFromParameter;

                    if (string.IsNullOrEmpty(worksheetNameParameter))
                    {
                        throw new Exception("Worksheet name is not defined or empty");
                    }

                    // A sheet wins over a named range with the same name.
                    if (Query.HasSheet(worksheetNameParameter))
                    {
                        return (new[] { worksheetNameParameter }, namedRanges: false);
                    }
                    
                    if (Query.HasTable(worksheetNameParameter))
                    {
                        return (new[] { worksheetNameParameter },namedRanges: true);
                    }

                    throw new Exception("Worksheet " + worksheetNameParameter + " not found in the file");

                default:
                    throw new SystemFailureException("Unknown worksheet source: " + WorksheetSource);
            }
        }

        /// <summary>
        /// Only the first selected name is read. The header logic is the same one
        /// LoadDatasetFromNameOrRange uses, so both return the same names for that entry.
        /// </summary>
        public List<string> GetColumnNames(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var (names, namedRanges) = GetNamesToLoad(token);
            if (!names.Any())
            {
                return new List<string>();
            }

            var (reader, range) = Wb.ReadSheet(names.First(), namedRanges, token);
            // The sheet reader is disposed once the header has been read, even when reading
            // throws.
            using (reader)
            {
                range = FixRange(range, namedRanges);
                return ReadColumnNamesFromOffsetedRange(reader, range, namedRanges, token);
            }
        }

        /// <summary>
        /// One dataset per selected name, in the order GetNamesToLoad returns. An exception on any
        /// entry aborts the whole load.
        /// </summary>
        public Field[][] LoadDatasets(CancellationToken token)
        {
            var (names, namedRanges) = GetNamesToLoad(token);

            var datasets = new Field[names.Count][];
            for (var i = 0; i < names.Count; i++)
            {
                datasets[i] = LoadDatasetFromNameOrRange(names[i], namedRanges, token);
            }

            return datasets;
        }

        private WorksheetReaderOptions CreateWorksheetReaderOptions(int[] columnIndexes)
        {
            return new WorksheetReaderOptions
            {
                FloatingPointConversionErrorOption = FloatingPointConversionErrorOption,
                ColumnIndexes = columnIndexes
            };
        }

        /// <summary>
        /// The order matters: surrounding empty cells are removed first, then worksheets are
        /// cropped from the top unless OffsetRange is set. Named ranges are never cropped. Finally
        /// the range is shifted by SkipLines, where zero or a negative value leaves it unchanged.
        /// </summary>
        private IRange FixRange(IRange range, bool namedRange)
        {
            range = range.WithoutSurroundingEmptyCells();
            if (!namedRange && !OffsetRange)
            {
                range = range.CropFromTop();
            }
            if (SkipLines > 0)
            {
                range = range.Shift((uint)SkipLines);
            }
            return range;
        }

        /// <summary>
        /// Reads every column of the range and takes the first value of each as the header. A range
        /// that is not fully occupied after trimming yields no names. When ColumnsDontHaveHeaders
        /// is set, the header values are ignored and default names are generated, one per column.
        /// </summary>
        private List<string> ReadColumnNamesFromOffsetedRange(WorksheetReaderBase reader, IRange range, bool namedRange, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            range = range.TrimEmptyCells();
            if (range.IsNotFullyOccupied())
            {
                return new List<string>();
            }

            // A 3-column range gives indexes [0, 1, 2], so every column is read into its own proto
            // column.
            var indexes = Enumerable.Range(0, range.ColumnCount()).ToArray();
            var columns = Enumerable.Repeat(string.Empty, range.ColumnCount()).Select(a => new ProtoColumn(a)).ToArray();

            var opts = CreateWorksheetReaderOptions(indexes);
            reader.ReadRange(range, opts, columns, token);

            var names = DatasetModule
                .FromProtoColumns(columns)
                .Select(t => t[0])
                .ToArray();

            var namesAsString = names
                .Select(a => a.Content)
                .ToList();

            // On a worksheet, a single empty cell counts as no columns rather than as one column
            // with an empty header.
            if (!namedRange && range.ColumnCount() == 1 && range.RowCount() == 1 && names[0].IsNothing)
            {
                return new List<string>();
            }

            return ColumnsDontHaveHeaders
                ? DataDriversUtil.GenerateDefaultColumnNames(range.ColumnCount())
                : DataDriversUtil.FillAndSanitizeColumnNames(namesAsString, token).ToList();
        }

        /// <summary>
        /// The constant column's length comes from the first field, or 0 when there are no fields.
        /// It is named "_range_" or "_sheet_" and is not added when the source is a parameter.
        /// </summary>
        private Field[] AddProtoColumnWithSheetName(Field[] fields, string nameOrSheetName, bool namedRange)
        {

            var length = fields.Length == 0 ? 0 : fields[0].Length;
            if (AddColumnWithSheetName && WorksheetSource != ImportExcelWorksheetSource.Parameter)
            {
                var name = namedRange ? "_range_" : "_sheet_";
                var col = new ConstantColumn(length, Cell.NewText(nameOrSheetName));
                var prepend = new Field(name, col);
                fields = DatasetModule.PrependField(fields, prepend);
            }
            return fields;

        }

        /// <summary>
        /// Header names are taken from the normalised range. When headers are present, the data
        /// range starts one row lower.
        /// </summary>
        private Field[] LoadDatasetFromNameOrRange(string nameOrSheetName, bool namedRange, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            
            var (wbReader, range) = Wb.ReadSheet(nameOrSheetName, namedRange, token);
            using var _ = wbReader;

            range = FixRange(range, namedRange);
            var columnNames = this.ReadColumnNamesFromOffsetedRange(wbReader, range, namedRange, token);

            // Without headers, the first row is data, so the range is used without a shift.
            var columnNamesRange = !ColumnsDontHaveHeaders
                ? range.Shift(1u)
                : range.WithoutSurroundingEmptyCells();

            // Every requested column must exist among the header names; the missing-column check
            // runs only when a subset is requested.
            if (!LoadAllColumns)
            {
                DataDriversUtil.CheckMissingColumns(ColumnNames, columnNames, null);
            }

            var columnIndexesToLoad = DataDriversUtil.GetColumnIndexesToLoad(columnNames, ColumnNames, LoadAllColumns).ToArray();
            token.ThrowIfCancellationRequested();

            // When there are no header columns, or a subset was requested with no names, the
            // result is an empty dataset that may still get the sheet name column.
            if (CollectionUtil.IsListNullOrEmpty(columnNames) || (!LoadAllColumns && CollectionUtil.IsListNullOrEmpty(ColumnNames)))
            {

                return AddProtoColumnWithSheetName(DatasetModule.empty.Fields, nameOrSheetName, namedRange);
            }

            // When loading a subset, the output columns follow the order of ColumnNames, matched
            // pairwise with columnIndexesToLoad.
            var columns = (LoadAllColumns ? columnNames : ColumnNames).ConvertAll(a => new ProtoColumn(a)).ToArray();
            var readerOptions = CreateWorksheetReaderOptions(columnIndexesToLoad);
            wbReader.ReadRange(columnNamesRange, readerOptions, columns, token);
            var dataset = DatasetModule.FromProtoColumns(columns);
            // The fields are parallel to columnIndexesToLoad, which TryMergeColumnInfos relies on
            // when indexing.
            TryMergeColumnInfos(dataset, range, columnIndexesToLoad, wbReader, token);

            return AddProtoColumnWithSheetName(dataset, nameOrSheetName, namedRange);
        }
        
        /// <summary>
        /// Widths and notes are extras. Any failure to read them, except cancellation, is swallowed
        /// and leaves the fields unchanged, and both must be read for either to be applied.
        /// </summary>
        private void TryMergeColumnInfos(Field[] fields, IRange range, int[] columnIndexesToLoad, WorksheetReaderBase wbReader, CancellationToken token)
        {
            Dictionary<int, int> widths = null;
            Dictionary<int, string> notes = null;
            try
            {
                widths = wbReader.ReadColumnWidths(token);
                // Notes are read only when the range has a header row.
                notes = !ColumnsDontHaveHeaders ? wbReader.ReadNotesFromRange(range, token) : new Dictionary<int, string>();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException)) {}

            if (widths is null || notes is null) return;
            for (var i = 0; i < columnIndexesToLoad.Length; i++)
            {
                //Columnindex in the file
                var index = columnIndexesToLoad[i] + range.StartColumn();
                // Example: with StartColumn 2 and a relative index of 1, the lookup key for widths
                // and notes is 3.
                var col = fields[i].MetaColumn;
                if (widths.ContainsKey(index))
                {
                    col.Width = widths[index];
                }
                if (notes.ContainsKey(index))
                {
                    col.Note = notes[index];
                }
            }
        }
        
    }
}
