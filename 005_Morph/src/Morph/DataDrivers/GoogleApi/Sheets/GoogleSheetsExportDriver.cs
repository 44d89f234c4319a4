using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.DataDrivers.Util;
using Google.Apis.Sheets.v4.Data;

//
// Exports Dataset into Google Sheets.
//

namespace Morph.DataDrivers.GoogleApi.Sheets {

    /// <summary>
    /// Facilitates exporting of Dataset into Google Sheets via Google Sheets API v4.
    /// </summary>    
    public class GoogleSheetsExportDriver : IDisposable {

        /// <summary>Writer to operate with Google Sheets API.</summary>
        private readonly SheetsWriter restApi;

        /// <summary>Drive service for file operations.</summary>
        private readonly Google.Apis.Drive.v3.DriveService driveService;

        /// <summary>Path resolver for Google Drive file paths.</summary>
        private readonly GoogleDrivePathResolver pathResolver;

        /// <summary>Name of the app that will be seen by Google when performing requests.</summary>
        private readonly string googleAppName;

        /// <summary>Dataset to export.</summary>
        private readonly Dataset dataset;

        /// <summary>Determines if the dataset has no columns, in which case the default grid size is used.</summary>
        private readonly bool evaluateExportFormulas;

        /// <summary>Specifies width of a Google Sheets sheet grid. Default is 26.</summary>
        private readonly int width;

        /// <summary>Specifies height of a Google Sheets sheet grid. Default is 1,000.</summary>
        private readonly int length;

        /// <summary>Information about columns to export.</summary>
        private readonly ColumnMetaCollection columns;

        /// <summary>Specifies how many rows to write in one batch. Matters for large datasets.</summary>
        private readonly int batchSize;

        /// <summary>Specifies cancellation token.</summary>
        private readonly CancellationToken cancellationToken;

        private GoogleSheetsExportDriver(Google.Apis.Drive.v3.DriveService driveService,
        GoogleDrivePathResolver pathResolver, SheetsWriter restApi, string googleAppName,
        Dataset dataset, int batchSize, CancellationToken cancellationToken) {
            if (driveService == null) { throw new ArgumentNullException(nameof(driveService)); }
            if (pathResolver == null) { throw new ArgumentNullException(nameof(pathResolver)); }
            if (restApi == null) { throw new ArgumentNullException(nameof(restApi)); }
            StringUtil.EnsureNonEmptyStringArgument(googleAppName, nameof(googleAppName));
            if (dataset == null) { throw new ArgumentNullException(nameof(dataset)); }
            // A batch size of at least 1 guarantees the batch loop advances and terminates.
            if (batchSize < 1) { throw new ArgumentException("Batch size cannot be less than 1.", nameof(batchSize)); }
            this.driveService = driveService;
            this.restApi = restApi;
            this.googleAppName = googleAppName;
            this.pathResolver = pathResolver;
            this.dataset = dataset;

            // A dataset with no columns gets the default empty grid. Otherwise the grid is sized
            // to the data, with one extra row for the header.
            this.evaluateExportFormulas = dataset.Width == 0;
            this.width = this.evaluateExportFormulas ? 26 : dataset.Width;
            // For example, 3 columns and 500 rows give a 3 x 501 grid. With no columns the grid is
            // 26 x 1000.
            this.length = this.evaluateExportFormulas ? 1000 : dataset.Length + 1;
            this.columns = new ColumnMetaCollection(dataset);
            this.batchSize = batchSize;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public void Dispose() {
            // The driver owns both services and releases them together.
            driveService.Dispose();
            restApi.Dispose();
        }

        /// <summary>
        /// Creates an instance of <see cref="GoogleSheetsExportDriver"/> from Dataset and other parameters.
        /// </summary>
        /// <param name="connector">Connector providing access to Google Drive.</param>
        /// <param name="dataset">Dataset to export.</param>
        /// <param name="batchSize">
        /// Specifies how many rows to export to Google Sheets in one batch.
        /// Matters only when exporting large datasets because if so there may be API limits.
        /// This batch size is not related with the batch in the output dataset, there may be any number of rows
        /// in an output dataset batch, arbitrary large.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see cref="GoogleSheetsExportDriver"/> object.</returns>
        public static async Task<GoogleSheetsExportDriver> Create(GoogleDriveDataConnector connector,
        Dataset dataset, int batchSize, CancellationToken cancellationToken) {
            // Export writes and deletes files, so the connector must grant full access before any
            // service is built.
            connector.EnsureFullAccess();
            Google.Apis.Auth.OAuth2.UserCredential credential = await connector.ResolveCredentialsAsync(cancellationToken);
            Google.Apis.Drive.v3.DriveService driveService = GoogleDriveUtil.CreateDriveService(credential);
            SheetsWriter? restApi = null;
            try {
                // The resolved value is used as the app name passed to the Drive operations.
                string googleAppName = await GoogleDriveUtil.ResolveDriveIdAsync(driveService, connector, cancellationToken);

                GoogleDrivePathResolver pathResolver = await GoogleDrivePathResolver.Create(driveService, googleAppName, cancellationToken);

                restApi = new SheetsWriter(credential, connector.SheetsThrottle.Value, true);
                return new GoogleSheetsExportDriver(driveService, pathResolver, restApi, googleAppName, dataset, batchSize, cancellationToken);
            } catch {
                restApi?.Dispose();
                driveService.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a new Google Sheets spreadsheet, adds a sheet with the specified
        /// name, and populates it with the dataset data.
        /// </summary>
        /// <param name="options">Specifies all required parameters.</param>
        public async Task<IReadOnlyCollection<string>> CreateNewSpreadsheet(CreateNewSpreadsheetOptions options) {
            string fileName = EnsureValidFileName(options.FileName);
            GoogleDrivePathInfo pathInfo = await this.pathResolver.GetPathInfo(this.driveService, options.FolderPath, fileName, true, cancellationToken);
            // The file is missing here, so a new spreadsheet is created in the folder with a
            // single sheet.
            if (!pathInfo.IsFileExists) {
                await CreateNewSpreadsheetAsync(pathInfo, fileName, options.SheetName);
                return Array.Empty<string>();
            }
            // When the file exists and the option allows it, the existing file is reused. A sheet
            // with the same name is replaced; otherwise a new sheet is added.
            if (options.SpreadsheetExistsOption == NewGoogleSpreadsheetExistsOption.Fail) {
                throw new Exception("Cannot save a new spreadsheet because such file already exists: " + pathInfo.Path);
            }
            Spreadsheet existingSpreadsheet = await GetSpreadsheetAsync(pathInfo);
            if (DoesSheetExist(existingSpreadsheet, options.SheetName)) {
                return await ReplaceSheetAsync(existingSpreadsheet, options.SheetName);
            }
            await CreateSheetAsync(existingSpreadsheet, options.SheetName, true);
            return Array.Empty<string>();
        }

        /// <summary>
        /// Adds a new sheet to an existing spreadsheet and populates it with the dataset data.
        /// </summary>
        /// <param name="options">Specifies all required parameters.</param>
        public async Task<IReadOnlyCollection<string>> AddNewSheet(AddNewSheetOptions options) {
            if (string.IsNullOrWhiteSpace(options.FilePath)) { throw new Exception("File path was not provided."); }
            if (string.IsNullOrWhiteSpace(options.SheetName)) { throw new Exception("Sheet name was not provided."); }
            string filePath = options.FilePath;
            GoogleDrivePathInfo pathInfo = await GetPathInfoAsync(filePath);
            // When the spreadsheet is missing and the option allows it, a new spreadsheet is
            // created, but only if its parent folder exists.
            if (!pathInfo.IsFileExists) {
                if (options.SpreadsheetNotFoundOption == ExistingGoogleSpreadsheetNotFoundOption.Fail) {
                    throw new Exception("Google Sheets spreadsheet was not found: " + filePath);
                }
                if (!pathInfo.IsParentFolderExists) {
                    throw new Exception($"Parent folder was not found: {pathInfo.ParentFolderPath}");
                }
                await CreateNewSpreadsheetAsync(pathInfo, pathInfo.FileOrFolderName, options.SheetName);
                return Array.Empty<string>();
            }
            Spreadsheet spreadsheet = await GetSpreadsheetAsync(pathInfo);
            // A sheet with this name is either replaced or rejected, depending on
            // SheetExistsOption.
            if (DoesSheetExist(spreadsheet, options.SheetName)) {
                if (options.SheetExistsOption == NewGoogleSheetExistsOption.Fail) {
                    throw new Exception("Cannot create sheet as it already exists: " + options.SheetName);
                }
                return await ReplaceSheetAsync(spreadsheet, options.SheetName);
            }
            await CreateSheetAsync(spreadsheet, options.SheetName, true);
            return Array.Empty<string>();
        }

        /// <summary>
        /// Exports the dataset data into an existing sheet in a spreadsheet replacing the previous content of the sheet.
        /// </summary>
        /// <param name="options">Specifies all required parameters.</param>
        public async Task<IReadOnlyCollection<string>> ReplaceExistingSheet(ReplaceExistingSheetOptions options) {
            if (string.IsNullOrWhiteSpace(options.FilePath)) { throw new Exception("File path was not provided."); }
            if (string.IsNullOrWhiteSpace(options.SheetName)) { throw new Exception("Sheet name was not provided."); }
            string filePath = options.FilePath;
            GoogleDrivePathInfo pathInfo = await GetPathInfoAsync(filePath);
            // The same rules for a missing spreadsheet apply as when adding a new sheet.
            if (!pathInfo.IsFileExists) {
                if (options.SpreadsheetNotFoundOption == ExistingGoogleSpreadsheetNotFoundOption.Fail) {
                    throw new Exception("Google Sheets spreadsheet was not found: " + filePath);
                }
                if (!pathInfo.IsParentFolderExists) {
                    throw new Exception($"Parent folder was not found: {pathInfo.ParentFolderPath}");
                }
                await CreateNewSpreadsheetAsync(pathInfo, pathInfo.FileOrFolderName, options.SheetName);
                return Array.Empty<string>();
            }
            Spreadsheet spreadsheet = await GetSpreadsheetAsync(pathInfo);
            if (DoesSheetExist(spreadsheet, options.SheetName)) {
                return await ReplaceSheetAsync(spreadsheet, options.SheetName);
            }
            // A missing sheet is either rejected or created, depending on SheetNotFoundOption.
            if (options.SheetNotFoundOption == ExistingGoogleSheetNotFoundOption.Fail) {
                throw new Exception("Cannot update sheet as sheet with this name was not found: " + options.SheetName);
            }
            await CreateSheetAsync(spreadsheet, options.SheetName, true);
            return Array.Empty<string>();
        }


        /// <summary>Ensures a valid file name.</summary>
        private string EnsureValidFileName(string fileName) {
            if (string.IsNullOrWhiteSpace(fileName)) { throw new Exception("File name was not provided."); }
            // Colons are rejected. Surrounding whitespace is trimmed from the name that is used.
            if (fileName.Contains(":")) { throw new Exception("File name cannot include colon symbol."); }
            return fileName.Trim();
        }

        private async Task<GoogleDrivePathInfo> GetPathInfoAsync(string filePath) => await pathResolver.GetPathInfo(driveService, filePath, cancellationToken);

        private Task<Spreadsheet> GetSpreadsheetAsync(GoogleDrivePathInfo pathInfo) {
            if (!pathInfo.IsFileExists) {
                throw new Exception("Google Sheets spreadsheet was not found: " + pathInfo.Path);
            }
            var driveFile = pathInfo.FindUniqueFileOrFileShortcut().Item;
            // A shortcut is resolved to its target ID and MIME type, so a shortcut to a
            // spreadsheet behaves like the spreadsheet itself.
            var (spId, spMimeType) = driveFile.MimeType == MimeTypes.Shortcut
                ? (driveFile.ShortcutDetails.TargetId, driveFile.ShortcutDetails.TargetMimeType)  // find what shortcut points to
                : (driveFile.Id, driveFile.MimeType);  // the actual file itself was found
            // Only a Google Sheets file is accepted. Any other file type at the path throws.
            return spMimeType == MimeTypes.Spreadsheet
                ? restApi.GetSpreadsheetAsync(spId, false, cancellationToken)
                : throw new Exception("File is not a Google Sheets spreadsheet: " + pathInfo.Path);
        }

        /// <summary>
        /// Checks for existence of a sheet with the specified title in the specified
        /// spreadsheet via parsing a Spreadsheet object.
        /// </summary>
        private bool DoesSheetExist(Spreadsheet spreadsheet, string title) =>
        spreadsheet.Sheets.Where(s => s.Properties.SheetType == GoogleApiUtil.GridSheetType).Any(s => s.Properties.Title == title);

        /// <summary>
        /// Creates a new Google Sheets spreadsheet with a single sheet with the specified
        /// title, and populates this sheet with the dataset data.
        /// </summary>
        /// <param name="pathInfo">Information about the target path.</param>
        /// <param name="fileName">Name of the new spreadsheet file.</param>
        /// <param name="sheetName">Name of the new sheet.</param>
        private async Task CreateNewSpreadsheetAsync(GoogleDrivePathInfo pathInfo, string fileName, string sheetName) {
            // A brand-new spreadsheet contains only this sheet, so a fixed sheet ID cannot clash.
            int sheetId = 1;
            int[] columnWidths = columns.GetWidths();
            Spreadsheet newSpreadsheet = SheetRequestFactory.CreateSpreadsheet(fileName, sheetId, sheetName, width, length, columnWidths);
            // create Google Sheets spreadsheet via Google Sheets API
            string spreadsheetId = await restApi.CreateSpreadsheetAsync(newSpreadsheet, cancellationToken);
            // From here on the spreadsheet exists, so any failure in moving, writing or formatting
            // deletes it, with cleanup bounded to 5 seconds.
            try {
                // move the new spreadsheet into the target folder
                await GoogleDriveUtil.MoveFileAsync(driveService, spreadsheetId, fileName, googleAppName, pathInfo.GetUniqueActualParentFolderId(), cancellationToken);
                await WriteSheetInBatchesAsync(spreadsheetId, sheetId);
                // Formatting is skipped when there are no columns, because there is nothing to
                // size or format.
                if (dataset.Width > 0) {
                    List<Request> requests = ConfigureSheet(sheetId, this.columns);
                    await restApi.BatchUpdateAsync(spreadsheetId, requests, cancellationToken);
                }
            }
            catch (Exception x) {
                await DataDriversUtil.RunCleanupWithTimeout(
                    ct => GoogleDriveUtil.DeleteFileAsync(driveService, spreadsheetId, ct),
                    5000, // max 5 secs for cleanup
                    x, $"Deleting new spreadsheet {pathInfo.Path} due to error.");
            }
        }

        /// <summary>
        /// Replaces the content of the existing sheet with the specified title with the dataset data,
        /// writing the data into a temporary sheet first and copying it into the existing sheet.
        /// </summary>
        /// <param name="spreadsheet">Google Sheets spreadsheet</param>
        /// <param name="sheetName">Name of the existing sheet.</param>
        private async Task<IReadOnlyCollection<string>> ReplaceSheetAsync(Spreadsheet spreadsheet, string sheetName) {
            // The GUID suffix keeps the temp sheet name from colliding with an existing sheet
            // title.
            string tempSheetName = $"{sheetName}_temp_{Guid.NewGuid()}";
            // Single throws if no sheet, or more than one sheet, has this title. Callers reach
            // here only after DoesSheetExist found a match.
            int existingSheetId = (int)spreadsheet.Sheets.Single(s => s.Properties.Title == sheetName).Properties.SheetId!;
            // Add temp sheet with the data, its content is copied into the existing sheet after
            int tempSheetId = await CreateSheetAsync(spreadsheet, tempSheetName, false);
            // The copy error is kept rather than rethrown here, so the temp sheet deletion below
            // runs whether or not the copy failed. The error is then handed to the cleanup call.
            Exception? exceptionOnCopying = null;
            try {
                // The existing sheet's grid is resized first, so it has room for the full width x
                // length range before the temp sheet content is pasted over it. Both requests go
                // in one batch update.
                await restApi.BatchUpdateAsync(spreadsheet.SpreadsheetId, cancellationToken, new Request[] {
                    SheetRequestFactory.CreateUpdateSheetGridRequest(existingSheetId, width, length),
                    SheetRequestFactory.CreateCopyPasteRequest(tempSheetId, existingSheetId, width, length)
                });
            } catch (Exception x) {
                exceptionOnCopying = x;
            }
            // the temp sheet is deleted in any case
            return await DataDriversUtil.RunCleanupWithTimeout(
                ct => restApi.DeleteSheetAsync(spreadsheet.SpreadsheetId, tempSheetId, ct),
                5000, // max 5 secs for cleanup
                exceptionOnCopying, $"Deleting temp sheet {tempSheetName} in Google Sheets spreadsheet.");
        }

        /// <summary>
        /// Creates a new sheet in a Google Sheets spreadsheet and populates this sheet with the dataset data.
        /// </summary>
        /// <param name="spreadsheet">Google Sheets spreadsheet.</param>
        /// <param name="sheetName">Name of the new sheet.</param>
        /// <param name="setColumnFormats">Specifies if column widths and formats should be set.</param>
        /// <returns>ID of the new sheet.</returns>
        private async Task<int> CreateSheetAsync(Spreadsheet spreadsheet, string sheetName, bool setColumnFormats) {
            // The ID is generated from the sheets already in the spreadsheet so the new sheet does
            // not reuse an existing ID.
            int newSheetId = SheetsHelpers.GenerateUniqueSheetId(spreadsheet);
            await restApi.PrependRequestAsync(spreadsheet.SpreadsheetId, newSheetId, sheetName, width, length, null, cancellationToken);
            try {
                await WriteSheetInBatchesAsync(spreadsheet.SpreadsheetId, newSheetId);
                // Formatting is skipped for the temp sheet and for datasets without columns.
                if (setColumnFormats && !evaluateExportFormulas) {
                    List<Request> requests = ConfigureSheet(newSheetId, this.columns);
                    await restApi.BatchUpdateAsync(spreadsheet.SpreadsheetId, requests, cancellationToken);
                }
            } catch(Exception x) {
                // A failure while writing or formatting removes the partly filled sheet, so no
                // half-written sheet is left behind.
                await DataDriversUtil.RunCleanupWithTimeout(
                    ct => restApi.DeleteSheetAsync(spreadsheet.SpreadsheetId, newSheetId, ct),
                    5000, // max 5 secs for cleanup
                    x, $"Deleting new sheet {sheetName} due to error.");
            }
            return newSheetId;
        }

        /// <summary>
        /// Constructs a row of cells that contain dataset field names.
        /// </summary>
        private static RowData GenerateColumnNamesRow(Dataset dataset) {
            // Header cells are written as plain strings, one per field name, in field order.
            CellData[] headerCells = dataset.FieldNames.Select(n => new CellData { UserEnteredValue = new ExtendedValue { StringValue = n } }).ToArray();
            return new RowData { Values = headerCells };
        }

        /// <summary>
        /// Writes dataset data to the sheet in batches.
        /// </summary>
        /// <param name="spreadsheetId">Spreadsheet ID.</param>
        /// <param name="sheetId">Sheet ID.</param>
        private async Task WriteSheetInBatchesAsync(string spreadsheetId, int sheetId) {
            cancellationToken.ThrowIfCancellationRequested();
            // This is -1 for an empty dataset. That case is handled by the branch below, so the
            // loop never runs with it.
            int maxRow = dataset.Length - 1; // in dataset indexes (0-based)
            int sheetRow = 0; // in Google Sheets indexes (0-based)
            bool first = true;

            // With no columns nothing is written, not even a header row.
            if (dataset.Width == 0) {
                return; // no columns, nothing to write
            }
            // An empty dataset with columns still gets its header row.
            if (dataset.Length == 0) {
                // write only column names
                await WriteColumnNamesAsync(spreadsheetId, sheetId);
            }
            else {
                while (sheetRow <= maxRow) {
                    // Cancellation is checked before each request, so a cancelled export stops
                    // between batches.
                    cancellationToken.ThrowIfCancellationRequested();
                    // The batch covers at most batchSize rows and is clipped to the last row. For
                    // example, with batchSize 100 and 250 dataset rows the batches are rows 0–99,
                    // 100–199 and 200–249.
                    int nextPortionLastRow = Math.Min(sheetRow + batchSize - 1, maxRow);
                    // Only the first batch carries the header row, because each batch is appended
                    // after the previous one.
                    await WriteSheet(spreadsheetId, sheetId, sheetRow, nextPortionLastRow, first);
                    first = false;
                    // sheetRow holds the next dataset row index to write. It advances by a whole
                    // batch, so the loop ends once it passes maxRow.
                    sheetRow += batchSize;
                }
            }
        }

        /// <summary>Appends the row of dataset column names to a sheet.</summary>
        /// <param name="spreadsheetId">Spreadsheet ID.</param>
        /// <param name="sheetId">Sheet ID.</param>
        private async Task WriteColumnNamesAsync(string spreadsheetId, int sheetId) {
            // The header row alone is sent as one append request.
            RowData[] rows = new[] { GenerateColumnNamesRow(dataset) };
            await restApi.BatchUpdateAsync(spreadsheetId, cancellationToken, new Request[] {
                SheetRequestFactory.CreateAppendCellsRequest(sheetId, rows)
            });
        }

        /// <summary>Appends a batch of dataset rows to a sheet of a spreadsheet.</summary>
        /// <param name="spreadsheetId">Spreadsheet ID.</param>
        /// <param name="sheetId">Sheet ID.</param>
        /// <param name="firstDatasetRowIndexToExport">Index of the first row of dataset to export (0-based; dataset index).</param>
        /// <param name="lastDatasetRowIndexToExport">Index of the last row of dataset to write (0-based; dataset index).</param>
        /// <param name="addHeader">Specifies if dataset header row should be placed before the rows.</param>
        private async Task WriteSheet(string spreadsheetId, int sheetId, int firstDatasetRowIndexToExport, int lastDatasetRowIndexToExport, bool addHeader) {
            RowData[] rows = GoogleSheetsExportDriver.GenerateCells(dataset, firstDatasetRowIndexToExport, lastDatasetRowIndexToExport, addHeader, cancellationToken);

            await restApi.BatchUpdateAsync(spreadsheetId, cancellationToken, new Request[] {
                SheetRequestFactory.CreateAppendCellsRequest(sheetId, rows)
            });
        }

        /// <summary>
        /// Converts a range of rows of dataset into a sequence of RowData objects suitable
        /// for writing into Google Sheets.
        /// </summary>
        /// <param name="dataset">The whole dataset to take data and columns metadata from.</param>
        /// <param name="firstRowIndex">First row index (inclusive, dataset index).</param>
        /// <param name="lastRowIndex">Last row index (inclusive, dataset index).</param>
        /// <param name="addHeader">Specifies if dataset header row should be added.</param>
        /// <returns>Sequence of RowData objects suitable for writing into Google Sheets.</returns>
        private static RowData[] GenerateCells(Dataset dataset, int firstRowIndex, int lastRowIndex,
        bool addHeader, CancellationToken cancellationToken) {
            int w = dataset.Width;
            int headerOffset = addHeader ? 1 : 0;
            // This offset maps a dataset row index to its slot in the rows array. With a header
            // and firstRowIndex 0 it is -1, so dataset row 0 lands in rows[1] after the header in
            // rows[0]. Without a header, row firstRowIndex lands in rows[0].
            int firstRowIndex1 = firstRowIndex - headerOffset; // index in rows array
            // The array holds one slot per row in the inclusive range, plus one for the header.
            // For example, rows 0–99 with a header need 101 slots.
            RowData[] rows = new RowData[lastRowIndex - firstRowIndex + 1 + headerOffset];
            if (addHeader) {
                // Populate dataset header with column names
                rows[0] = GenerateColumnNamesRow(dataset);
            }
            // Populate data rows with cell values
            for (int r = firstRowIndex; r <= lastRowIndex; r++) {
                // Cancellation is checked per row, so a large batch can be abandoned while it is
                // still being built.
                cancellationToken.ThrowIfCancellationRequested();
                CellData[] values = new CellData[w];
                for (int c = 0; c < w; c++) {
                    values[c] = GenerateCell(dataset.RefCell(c, r));
                }
                // Every data row has exactly w cells, so all rows of a batch line up under the
                // header.
                rows[r - firstRowIndex1] = new RowData() { Values = values };
            }
            return rows;
        }

        /// <summary>
        /// Converts a single dataset cell into a CellData object suitable for
        /// writing into Google Sheets.
        /// </summary>
        /// <param name="cell">Dataset cell.</param>
        /// <returns>CellData object.</returns>
        private static CellData GenerateCell(Cell cell) {
            ExtendedValue? value = null;
            // An empty dataset cell leaves UserEnteredValue null, which writes an empty cell.
            if (!cell.IsNothing) {
                // Numbers are sent as doubles. Errors are written as text with an "ERR: " prefix.
                // Any other cell kind throws.
                value = cell switch {
                    Cell.Number n => new ExtendedValue { NumberValue = Convert.ToDouble(n.Item) },
                    Cell.Text t => new ExtendedValue { StringValue = t.Item },
                    Cell.Boolean b => new ExtendedValue { BoolValue = b.Item },
                    Cell.Error e => new ExtendedValue { StringValue = "ERR: " + e.Item },
                    _ => throw new UnsupportedCellTypeException(cell)
                };
            }
            return new CellData() { UserEnteredValue = value };
        }

        /// <summary>Composes requests to format the whole sheet.</summary>
        private static List<Request> ConfigureSheet(int sheetId, ColumnMetaCollection columns) {
            // The capacity allows for up to two requests per column: one for width and one for
            // number format.
            List<Request> requests = new(columns.GetCount() * 2);
            for (int i = 0; i < columns.GetCount(); i++) {
                requests.Add(SheetRequestFactory.CreateUpdateDimensionRequest(sheetId, i, columns[i].Width));
                // Default format adds no format request, so such a column keeps only its width.
                NumberFormat? format = GetFormat(columns[i].Format);
                if (format != null) {
                    requests.Add(SheetRequestFactory.CreateRepeatCellRequest(sheetId, i, 1, format));
                }
            }
            return requests;
        }

        /// <summary>Returns a NumberFormat object that is suitable for a the specified cell format.</summary>
        private static NumberFormat? GetFormat(ColumnFormat format) =>
            format switch {
                ColumnFormat.NoFormat => null,
                ColumnFormat.Number => new NumberFormat { Type = "NUMBER", Pattern = "#0" },
                ColumnFormat.NumberWithThousandSeparator => new NumberFormat { Type = "NUMBER", Pattern = "#,##0" },
                ColumnFormat.NumberWithDecimalPoint => new NumberFormat { Type = "NUMBER", Pattern = "#0.00" },
                ColumnFormat.NumberWithThousandSeparatorAndDecimalPoint => new NumberFormat { Type = "NUMBER", Pattern = "#,##0.00" },
                ColumnFormat.Percentage => new NumberFormat { Type = "NUMBER", Pattern = "#0%" },
                ColumnFormat.PercentageWithDecimalPoint => new NumberFormat { Type = "NUMBER", Pattern = "#0.00%" },
                ColumnFormat.DateMDYY => new NumberFormat { Type = "DATE", Pattern = "m/d/yy" },
                ColumnFormat.DateYYYYMMDD => new NumberFormat { Type = "DATE", Pattern = "yyyy/mm/dd" },
                ColumnFormat.DateYYYYMMDD_DashSeparated => new NumberFormat { Type = "DATE", Pattern = "yyyy-mm-dd" },
                ColumnFormat.DateDDMMMYYYY => new NumberFormat { Type = "DATE", Pattern = "dd-mmm-yyyy" },
                ColumnFormat.DateDDMMMYYYYHHMMSS => new NumberFormat { Type = "DATE", Pattern = "dd-mmm-yyyy hh:mm:ss" },
                ColumnFormat.DateDDMMMYYYYHMMSSAMPM => new NumberFormat { Type = "DATE", Pattern = "dd-mmm-yyyy h:mm:ss am/pm" },
                ColumnFormat.DateDDMMYYYY => new NumberFormat { Type = "DATE", Pattern = "dd/mm/yyyy" },
                _ => throw new SystemFailureException("Unexpected cell format: " + format.ToString())
            };
    }
}
