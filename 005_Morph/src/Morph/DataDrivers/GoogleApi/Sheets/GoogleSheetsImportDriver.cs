/*
 * Imports one worksheet or named range of a Google Sheets spreadsheet as a dataset of Field
 * columns. Two factory methods find the spreadsheet, one by Drive path (following a shortcut to
 * its target) and one by file id. Each then opens a SheetsWriter, fetches the spreadsheet metadata
 * once and passes both to the private constructor. The driver owns that writer and disposes it.
 * LoadDatasetAsync fetches the values of the range named by WorksheetName, takes column names from
 * the header row or generates them, and appends each data row to a BufferedDataset, either all
 * columns or only the selected ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3.Data;
using File = Google.Apis.Drive.v3.Data.File; // the build's implicit System.IO using would make File ambiguous
using Google.Apis.Sheets.v4.Data;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.DataDrivers.Util;
using Morph.DataServices;
using Morph.FSContracts;
using System.Threading.Tasks;
using static Morph.DataDrivers.Common.ProtoDataset.ProtoColumnExtensions;

using NixBasedPathUtil = Morph.CSContracts.Util.NixBasedPathUtil;
using FloatingPointConversionErrorOption = global::Morph.CSContracts.FloatingPointConversionErrorOption;

namespace Morph.DataDrivers.GoogleApi.Sheets
{
    /// <summary>
    /// Holds one Spreadsheet metadata snapshot and the SheetsWriter that reads cell values. The
    /// settings are mutable and are read again on each load call, so changing them between calls
    /// changes the next load.
    /// </summary>
    public class GoogleSheetsImportDriver : IDisposable
    {
        /// <summary>
        /// Owned by this instance: a factory hands it over only after construction succeeds, and
        /// Dispose releases it.
        /// </summary>
        readonly SheetsWriter service;
        readonly Spreadsheet spreadsheet;
        readonly string fileId;
        readonly string fileName;
        string worksheetName;
        int skipLines;
        bool columnsDontHaveHeaders;
        bool loadAllColumns;
        List<string> columnNames;
        FloatingPointConversionErrorOption floatingPointConversionErrorOption;
        bool offsetRange;

        /// <summary>
        /// Private, so instances come only from the factories. Every option is copied into its
        /// property; options is not null-checked, so a null options throws NullReferenceException
        /// on the first access.
        /// </summary>
        GoogleSheetsImportDriver(
            SheetsWriter service,
            Spreadsheet spreadsheet,
            string worksheetName,
            GoogleSheetsImportDriverOptions options)
        {
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            this.spreadsheet = spreadsheet ?? throw new ArgumentNullException(nameof(spreadsheet));
            WorksheetName = worksheetName;
            // Both values come from the fetched spreadsheet, so for a shortcut path fileId is the
            // target's id. FileName holds the spreadsheet URL, not the Drive path passed in.
            fileId = spreadsheet.SpreadsheetId;
            fileName = spreadsheet.SpreadsheetUrl;
            SkipLines = options.SkipLines;
            ColumnsDontHaveHeaders = options.ColumnsDontHaveHeaders;
            LoadAllColumns = options.LoadAllColumns;
            ColumnNames = options.ColumnNames;
            FloatingPointConversionErrorOption = options.FloatingPointConversionErrorOption;
            OffsetRange = options.OffsetRange;
        }

        public string FileId => fileId;
        public string FileName => fileName;
        public string WorksheetName
        {
            get => worksheetName;
            set => worksheetName = value;
        }
        public int SkipLines
        {
            get => skipLines;
            set => skipLines = value;
        }
        public bool ColumnsDontHaveHeaders
        {
            get => columnsDontHaveHeaders;
            set => columnsDontHaveHeaders = value;
        }
        public bool LoadAllColumns
        {
            get => loadAllColumns;
            set => loadAllColumns = value;
        }
        public List<string> ColumnNames
        {
            get => columnNames;
            set => columnNames = value;
        }
        public FloatingPointConversionErrorOption FloatingPointConversionErrorOption
        {
            get => floatingPointConversionErrorOption;
            set => floatingPointConversionErrorOption = value;
        }
        public bool OffsetRange
        {
            get => offsetRange;
            set => offsetRange = value;
        }
        public string SpreadsheetUrl => spreadsheet.SpreadsheetUrl;
        public void Dispose()
        {
            service.Dispose();
        }

        /// <summary>
        /// Passes a null worksheet name and default options, so WorksheetName must be set before
        /// loading rows or column names; GetWorksheetAndRangeNames and LoadSheets work without it.
        /// </summary>
        public static Task<GoogleSheetsImportDriver> CreateWithFilename(GoogleDriveDataConnector connector,
            string fileName, CancellationToken cancellationToken)
        {
            return CreateWithFilename(connector, fileName, null,
                GoogleSheetsImportDriverOptions.CreateDefault(), cancellationToken);
        }

        public static async Task<GoogleSheetsImportDriver> CreateWithFilename(
            GoogleDriveDataConnector connector, string fileName, string? worksheetName,
            GoogleSheetsImportDriverOptions options, CancellationToken token)
        {
            if (connector is null)
                throw new ArgumentNullException(nameof(connector));
            if (fileName is null)
                throw new ArgumentNullException(nameof(fileName));
            if (NixBasedPathUtil.IsLocalPath(fileName))
                throw new Exception("Expected a cloud filename but got local: ");
            // The Drive client is needed only to resolve the path; the finally block disposes it
            // whether or not the file is found.
            var driveActions = await GoogleDriveActions.CreateAsync(connector, token);
            (string fileId, string mimeType) fileIdAndMimeType;
            try
            {
                var fileAndId = await driveActions.FindUniqueFileAsync(fileName, true, token);
                // A null tuple and a tuple with a null file both end in the "not found" exception.
                var file = fileAndId?.Item2;
                if (file == null)
                    throw new Exception("File is not found on Google Drive: " + fileName + "." +
                        " Searching in all drives available to the connection account.");
                // A shortcut is followed one level: its target id and target MIME type replace its
                // own, so the spreadsheet check below tests the target.
                fileIdAndMimeType = file.MimeType == GoogleApiUtil.ShortcutMimeType ?
                    (file.ShortcutDetails.TargetId, file.ShortcutDetails.TargetMimeType)
                    : (file.Id, file.MimeType);
            }
            finally
            {
                driveActions?.Dispose();
            }
            // Only files with the native spreadsheet MIME type pass; this runs after the Drive
            // client is already disposed.
            if (fileIdAndMimeType.mimeType != GoogleApiUtil.SpreadsheetMimeType)
                throw new Exception("'" + fileName + "' is not an importable spreadsheet");
            var throttle = connector.SheetsThrottle!;
            var credential = await connector.ResolveCredentialsAsync(token);
            var service = new SheetsWriter(credential, throttle.Value, true);
            // If fetching the metadata fails, the new writer is disposed and the exception is
            // rethrown, so it is not left open; on success ownership moves to the driver.
            try
            {
                var spreadsheet = await service.GetSpreadsheetAsync(fileIdAndMimeType.fileId, false, token);
                return new GoogleSheetsImportDriver(service, spreadsheet, worksheetName, options);
            }
            catch
            {
                service.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Looks the file up by id with no shortcut resolution, so a shortcut's id fails the MIME
        /// check. The throttle null check comes after the Drive lookup, so a null throttle still
        /// costs one Drive request before throwing.
        /// </summary>
        public static async Task<GoogleSheetsImportDriver> CreateWithFileId(UserCredential credential,
            IThrottle throttle, string fileId, string worksheetName,
            GoogleSheetsImportDriverOptions options, CancellationToken token)
        {
            File file;
            // A short-lived Drive service, disposed as soon as the file lookup returns.
            using (var driveService = GoogleDriveUtil.CreateDriveService(credential))
                file = await GoogleDriveUtil.GetFileByIdAsync(driveService, fileId, token);
            if (file == null)
                throw new Exception("Google Drive file " + fileId + " does not exist");
            if (file.MimeType != GoogleApiUtil.SpreadsheetMimeType)
                throw new Exception("Google Drive file " + fileId + " is not a spreadsheet");
            if (throttle == null)
                throw new ArgumentNullException(nameof(throttle));
            var service = new SheetsWriter(credential, throttle, true);
            try
            {
                var spreadsheet = await service.GetSpreadsheetAsync(file.Id, false, token);
                return new GoogleSheetsImportDriver(service, spreadsheet, worksheetName, options);
            }
            catch
            {
                service.Dispose();
                throw;
            }
        }

        public List<string> GetWorksheetAndRangeNames()
        {
            // Only sheets whose type matches GoogleApiUtil.GridSheetType are listed, so other sheet types
            // are left out, while named ranges are always added.
            IEnumerable<string> worksheetNames = spreadsheet.Sheets
                .Where(sheet => sheet.Properties.SheetType == GoogleApiUtil.GridSheetType)
                .Select(sheet => sheet.Properties.Title);
            if (spreadsheet.NamedRanges != null)
                worksheetNames = worksheetNames.Concat(spreadsheet.NamedRanges.Select(range => range.Name));
            // Sheet titles and range names are mixed into one list sorted with the default string
            // comparer. A name used by both a sheet and a range appears twice.
            return worksheetNames.OrderBy(name => name).ToList();
        }

        /// <summary>
        /// Each call fetches the values again. Named ranges take precedence: when a name matches
        /// both a named range and a sheet title, the named range is loaded. Named ranges use
        /// SkipLines only, while sheets also apply OffsetRange.
        /// </summary>
        async Task<SheetRange> LoadRangeAsync(string name, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (spreadsheet.NamedRanges != null)
            {
                NamedRange? namedRange = spreadsheet.NamedRanges.FirstOrDefault(b => b.Name == name);
                if (namedRange != null)
                {
                    ValueRange valueRange = await service.GetValuesAsync(FileId, namedRange.Name, cancellationToken);
                    return SheetRange.CreateFromNamedRange(namedRange, valueRange, SkipLines);
                }
            }
            Sheet? sheet = spreadsheet.Sheets.FirstOrDefault(b => b.Properties.Title == name);
            if (sheet != null)
            {
                // A matching title on a non-grid sheet throws here instead of being looked up
                // elsewhere.
                if (sheet.Properties.SheetType != GoogleApiUtil.GridSheetType)
                    throw new Exception("Sheet '" + name + "' is not a worksheet");
                ValueRange valueRange2 = await service.GetValuesAsync(FileId, sheet.Properties.Title, cancellationToken);
                return SheetRange.CreateFromOffset(valueRange2, OffsetRange, SkipLines, 100);
            }
            throw new Exception("Worksheet or range '" + name + "' was not found");
        }

        /// <summary>
        /// Returns null when headers are expected but the range has no current row. Callers that
        /// pass the result on must cope with that.
        /// </summary>
        List<string>? ReadColumnNames(SheetRange range, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<string> result;
            if (ColumnsDontHaveHeaders)
            {
                // Without headers, names are generated for the range's column count, so no row is
                // used as a header.
                result = DataDriversUtil.GenerateDefaultColumnNames(range.GetColumnCount());
            }
            else
            {
                object[] columnNames = range.GetCurrentRow();
                if (columnNames == null)
                {
                    result = null;
                }
                else
                {
                    // ObjectsToCells fills the array through ref starting from null. It converts
                    // the header values with the same floating-point option as the data, and only
                    // each cell's Content string is kept as a name.
                    Cell[] cells = null;
                    TypeConverter.ObjectsToCells(columnNames, ref cells, 0, true, FloatingPointConversionErrorOption);
                    result = DataDriversUtil.FillAndSanitizeColumnNames(Array.ConvertAll(cells, (Cell b) => b.Content), cancellationToken).ToList<string>();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the whole range again just to read its header, so each call makes a network
        /// request.
        /// </summary>
        public async Task<List<string>> GetColumnNamesAsync(CancellationToken cancellationToken)
        {
            SheetRange range = await LoadRangeAsync(WorksheetName, cancellationToken);
            return ReadColumnNames(range, cancellationToken);
        }

        /// <summary>
        /// Dispatches on the range: an empty range gives the shared empty dataset's fields, and
        /// otherwise LoadAllColumns chooses between all columns and the ColumnNames selection.
        /// </summary>
        public async Task<Field[]> LoadDatasetAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SheetRange excelRange = await LoadRangeAsync(WorksheetName, cancellationToken);
            Field[] fields;
            if (excelRange.IsEmpty())
            {
                fields = DatasetModule.empty.Fields;
            }
            else if (!LoadAllColumns)
            {
                fields = LoadSelectedColumns(excelRange, ColumnNames, cancellationToken);
            }
            else
            {
                fields = LoadAllColumnsData(excelRange, cancellationToken);
            }
            return fields;
        }

        /// <summary>
        /// Uses only the metadata fetched at creation, so no request is made and the task is
        /// already complete. Unlike GetWorksheetAndRangeNames, it lists every sheet type in
        /// spreadsheet order and leaves out named ranges.
        /// </summary>
        public Task<Field[]> LoadSheets(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var sheetsColumns = new List<FSContracts.IProtoColumn>();
            FSContracts.IProtoColumn sheetsNamesColumn = new FSContracts.ProtoColumn("Sheets");
            foreach (var sheet in spreadsheet.Sheets)
            {
                sheetsNamesColumn.AddObject(sheet.Properties.Title, false);
            }
            sheetsColumns.Add(sheetsNamesColumn);

            return Task.FromResult(DatasetModule.FromProtoColumns(sheetsColumns.ToArray()));
        }

        Field[] LoadSelectedColumns(SheetRange range, List<string> columnNames, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // An empty selection is rejected before any header or row is read.
            if (columnNames.Count == 0)
            {
                throw new Exception("At least one column required");
            }
            List<string>? sourceColumnNames = ReadColumnNames(range, cancellationToken);
            // Requested names are checked against the header names before the dataset is built, so
            // any missing-column error happens before rows are appended.
            DataDriversUtil.CheckMissingColumns(columnNames, sourceColumnNames!, null);
            List<int> columnIndexesToLoad = DataDriversUtil.GetColumnIndexesToLoad(sourceColumnNames!, ColumnNames);
            Field[] fields;
            using (BufferedDataset dataset = new BufferedDataset(columnNames))
            {
                IList<IList<object>>? excelValues = range.GetRows();
                // With headers, the range's first row is the header, so data starts one row later.
                // For example, start row 2 gives data rows 3 through GetEndRow, inclusive.
                int firstRow = ColumnsDontHaveHeaders ? range.GetStartRow() : (range.GetStartRow() + 1);
                // Indexes from GetColumnIndexesToLoad are relative to the range and are shifted
                // into positions in the returned row lists. For example, start column 2 with
                // selected indexes [0, 3] reads cells 2 and 5.
                int[] columnIndexes = (range.GetStartColumn() > 0) ? (from iX in columnIndexesToLoad select iX
                + range.GetStartColumn()).ToArray<int>() : columnIndexesToLoad.ToArray<int>();
                // The option becomes a flag that is true only for ProduceError; any other value
                // turns it off.
                bool floatingPointConversionErrorOptBool =
                    FloatingPointConversionErrorOption == FloatingPointConversionErrorOption.ProduceError;
                // The returned values can have fewer rows than the range's end row. Each missing
                // row becomes an empty row, so the row count still runs to GetEndRow.
                for (int i = firstRow; i <= range.GetEndRow(); i++)
                {
                    if (i < excelValues.Count)
                    {
                        dataset.AppendRow(excelValues[i], columnIndexes,
                            true, floatingPointConversionErrorOptBool);
                    }
                    else
                    {
                        dataset.AppendEmptyRow();
                    }
                }
                fields = dataset.ToDataset(cancellationToken);
            }
            return fields;
        }

        Field[] LoadAllColumnsData(SheetRange range, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Field[] fields;
            // The names come from ReadColumnNames, so with headers expected and no current row,
            // null is passed to the dataset.
            using (BufferedDataset dataset = new BufferedDataset(ReadColumnNames(range, cancellationToken)))
            {
                IList<IList<object>> excelValues = range.GetRows();
                int firstRow = ColumnsDontHaveHeaders ? range.GetStartRow() : (range.GetStartRow() + 1);
                bool floatingPointConversionErrorOptInt =
                    FloatingPointConversionErrorOption == FloatingPointConversionErrorOption.ProduceError;
                for (int i = firstRow; i <= range.GetEndRow(); i++)
                {
                    // Rows too short to reach the start column also become empty rows, which keeps
                    // row positions aligned with the sheet.
                    if (i < excelValues.Count && excelValues[i].Count > range.GetStartColumn())
                    {
                        // Each row is appended from the start column to its own last returned
                        // cell, so rows can differ in width. For example, start column 1 and a
                        // 4-cell row copy cells 1 through 3.
                        dataset.AppendRow(excelValues[i], range.GetStartColumn(),
                            excelValues[i].Count - 1, true, floatingPointConversionErrorOptInt);
                    }
                    else
                    {
                        dataset.AppendEmptyRow();
                    }
                }
                fields = dataset.ToDataset(cancellationToken);
            }
            return fields;
        }
    }
}
