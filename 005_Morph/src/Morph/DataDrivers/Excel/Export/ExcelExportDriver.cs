using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Morph.DataDrivers.Excel.Export
{
    /// <summary>
    /// Writes a dataset into an .xlsx workbook (through the Open XML SDK): a header row of the field
    /// names, then one row per record; numbers are number cells (with the number or date format of
    /// the field's column format), texts shared strings, logical values boolean cells, errors their
    /// message as text, and Nothing no cell at all. The export mode decides where the rows go: a new
    /// workbook (Create, with the file-exists option), a new sheet in an existing workbook
    /// (CreateNewSheet), the sheet or named range of the worksheet name in an existing workbook
    /// (Replace), or the table of that name (ReplaceTable). An existing workbook is changed in a copy
    /// that takes its place only when the whole export went well.
    /// </summary>
    public class ExcelExportDriver
    {
        /// <summary>Rows of an Excel sheet, the header row included.</summary>
        private const int MaxRows = 1048576;
        private const int MaxColumns = 16384;
        /// <summary>The most characters an Excel cell holds.</summary>
        private const int MaxTextLength = 32767;

        private readonly string fileName;
        private readonly ExcelExportDriverOptions options;
        private readonly Dataset dataset;
        private readonly CancellationToken cancellationToken;
        private readonly List<string> messages = new List<string>();

        public ExcelExportDriver(string fileName, ExcelExportDriverOptions options, Dataset dataset, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new Exception("File name undefined");
            }
            this.fileName = fileName;
            this.options = options;
            this.dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Exports the fields to a new workbook with the quick-export options (one sheet, an existing
        /// file overwritten).
        /// </summary>
        public static void RunQuickExport(string fileName, Field[] fields, CancellationToken cancellationToken)
        {
            new ExcelExportDriver(fileName, ExcelExportDriverOptions.CreateForQuickExport(), new Dataset(fields), cancellationToken).Export();
        }

        /// <summary>
        /// Writes the workbook; returns the messages of the export (texts cut to the length a cell
        /// holds).
        /// </summary>
        public string[] Export()
        {
            cancellationToken.ThrowIfCancellationRequested();
            messages.Clear();
            if (dataset.Length + 1 > MaxRows)
            {
                throw new Exception($"The table has {dataset.Length} rows; an Excel sheet holds at most {MaxRows - 1} rows below its header.");
            }
            if (dataset.Width > MaxColumns)
            {
                throw new Exception($"The table has {dataset.Width} columns; an Excel sheet holds at most {MaxColumns}.");
            }

            if (options.ExportMode == ExcelExportMode.Create)
            {
                FileSystemUtil.ExportThroughTempFile(fileName, options.FileExistsOption, cancellationToken, CreateWorkbook);
            }
            else
            {
                // The other modes write into the workbook that is there: its copy is changed and
                // replaces it, so a failed export leaves the workbook as it was.
                FileSystemUtil.CheckFile(fileName, true);
                FileSystemUtil.ExportThroughTempFile(fileName, FileExistsOptionWithRename.Overwrite, cancellationToken, delegate (string f)
                {
                    File.Copy(fileName, f, true);
                    UpdateWorkbook(f);
                });
            }
            return messages.ToArray();
        }

        private void CreateWorkbook(string path)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new X.Workbook(new X.Sheets());
                var strings = new SharedStrings(workbookPart);
                var styles = new Styles(workbookPart);
                AddSheet(workbookPart, strings, styles);
                strings.Save(workbookPart);
                styles.Save();
                workbookPart.Workbook.Save();
            }
        }

        private void UpdateWorkbook(string path)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, true))
            {
                WorkbookPart workbookPart = document.WorkbookPart ?? throw new Exception($"'{fileName}' holds no workbook.");
                var strings = new SharedStrings(workbookPart);
                var styles = new Styles(workbookPart);
                switch (options.ExportMode)
                {
                    case ExcelExportMode.CreateNewSheet:
                        AddSheet(workbookPart, strings, styles);
                        break;
                    case ExcelExportMode.Replace:
                        ReplaceSheetOrRange(workbookPart, strings, styles);
                        break;
                    case ExcelExportMode.ReplaceTable:
                        ReplaceTable(workbookPart, strings, styles);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(options.ExportMode), options.ExportMode, null);
                }
                // The cells that were replaced may be named in the calculation chain; Excel builds it
                // anew, and recalculates the formulas that read the new values, on opening.
                if (workbookPart.CalculationChainPart != null)
                {
                    workbookPart.DeletePart(workbookPart.CalculationChainPart);
                }
                X.Workbook workbook = workbookPart.Workbook;
                workbook.CalculationProperties ??= new X.CalculationProperties();
                workbook.CalculationProperties.FullCalculationOnLoad = true;
                strings.Save(workbookPart);
                styles.Save();
                workbook.Save();
            }
        }

        /// <summary>
        /// A new sheet of the worksheet name, last in the workbook, its rows written from A1; with the
        /// named range and the table the options ask for.
        /// </summary>
        private void AddSheet(WorkbookPart workbookPart, SharedStrings strings, Styles styles)
        {
            string sheetName = options.WorksheetName;
            X.Sheets sheets = workbookPart.Workbook.Sheets ??= new X.Sheets();
            if (sheets.Elements<X.Sheet>().Any(s => SameName(s.Name, sheetName)))
            {
                throw new Exception($"The workbook already has a sheet named '{sheetName}'.");
            }
            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            uint sheetId = sheets.Elements<X.Sheet>().Select(s => s.SheetId?.Value ?? 0u).DefaultIfEmpty(0u).Max() + 1;
            sheets.Append(new X.Sheet { Name = sheetName, SheetId = sheetId, Id = workbookPart.GetIdOfPart(worksheetPart) });

            int lastRow = dataset.Length + 1;
            string tableRelationId = null;
            if (options.CreateTable && dataset.Width > 0)
            {
                tableRelationId = AddTable(workbookPart, worksheetPart, options.TableName, 1, 1);
            }
            if (options.CreateNamedRange && dataset.Width > 0)
            {
                AddDefinedName(workbookPart.Workbook, options.RangeName, sheetName, RangeReference(1, 1, dataset.Width, lastRow, true));
            }
            WriteWorksheet(worksheetPart, strings, styles, tableRelationId);
        }

        /// <summary>
        /// Writes the worksheet part as a stream of elements, so that a large table is not held as a
        /// document in memory.
        /// </summary>
        private void WriteWorksheet(WorksheetPart worksheetPart, SharedStrings strings, Styles styles, string tableRelationId)
        {
            uint[] columnStyles = ColumnStyles(styles);
            using (OpenXmlWriter writer = OpenXmlWriter.Create(worksheetPart))
            {
                writer.WriteStartElement(new X.Worksheet());
                if (dataset.Width > 0)
                {
                    writer.WriteElement(new X.SheetDimension { Reference = RangeReference(1, 1, dataset.Width, dataset.Length + 1, false) });
                }
                writer.WriteStartElement(new X.SheetData());
                foreach (X.Row row in Rows(1, 1, strings, columnStyles))
                {
                    writer.WriteElement(row);
                }
                writer.WriteEndElement();
                if (tableRelationId != null)
                {
                    writer.WriteElement(new X.TableParts(new X.TablePart { Id = tableRelationId }) { Count = 1 });
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replace: the sheet of the worksheet name gets the rows in place of all its cells (its other
        /// settings stay); failing a sheet, the named range of that name gets them from its first cell
        /// on, in place of its old cells, and is made to cover them.
        /// </summary>
        private void ReplaceSheetOrRange(WorkbookPart workbookPart, SharedStrings strings, Styles styles)
        {
            string name = options.WorksheetName;
            X.Sheet sheet = workbookPart.Workbook.Sheets?.Elements<X.Sheet>().FirstOrDefault(s => SameName(s.Name, name));
            if (sheet != null)
            {
                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                X.Worksheet worksheet = worksheetPart.Worksheet;
                X.SheetData sheetData = worksheet.GetFirstChild<X.SheetData>();
                var newData = new X.SheetData();
                if (sheetData != null)
                {
                    worksheet.ReplaceChild(newData, sheetData);
                }
                else
                {
                    worksheet.Append(newData);
                }
                WriteBlock(newData, 1, 1, null, strings, styles);
                // A table of the sheet stood on the cells that are gone; it goes with them (its header
                // cells would no longer name its columns).
                foreach (TableDefinitionPart tablePart in worksheetPart.TableDefinitionParts.ToList())
                {
                    messages.Add($"The table '{tablePart.Table?.Name?.Value}' of the sheet '{sheet.Name?.Value}' was removed with the cells it stood on.");
                    worksheetPart.DeletePart(tablePart);
                }
                worksheet.RemoveAllChildren<X.TableParts>();
                SetDimension(worksheet);
                worksheet.Save();
                return;
            }

            X.DefinedName definedName = workbookPart.Workbook.DefinedNames?.Elements<X.DefinedName>().FirstOrDefault(d => SameName(d.Name, name));
            if (definedName == null)
            {
                throw new Exception($"The workbook has no sheet and no named range named '{name}'.");
            }
            if (!TryParseSheetRange(definedName.Text, out string sheetName, out Area oldArea))
            {
                throw new Exception($"The named range '{name}' ({definedName.Text}) is not one range of cells.");
            }
            X.Sheet rangeSheet = workbookPart.Workbook.Sheets?.Elements<X.Sheet>().FirstOrDefault(s => SameName(s.Name, sheetName))
                ?? throw new Exception($"The sheet '{sheetName}' of the named range '{name}' is not in the workbook.");
            var rangePart = (WorksheetPart)workbookPart.GetPartById(rangeSheet.Id);
            X.Worksheet rangeWorksheet = rangePart.Worksheet;
            X.SheetData rangeData = rangeWorksheet.GetFirstChild<X.SheetData>() ?? rangeWorksheet.AppendChild(new X.SheetData());
            WriteBlock(rangeData, oldArea.FirstColumn, oldArea.FirstRow, oldArea, strings, styles);
            int lastColumn = oldArea.FirstColumn + Math.Max(dataset.Width, 1) - 1;
            definedName.Text = QuoteSheetName(rangeSheet.Name) + "!" + RangeReference(oldArea.FirstColumn, oldArea.FirstRow, lastColumn, oldArea.FirstRow + dataset.Length, true);
            SetDimension(rangeWorksheet);
            rangeWorksheet.Save();
        }

        /// <summary>
        /// ReplaceTable: the table of the worksheet name gets the rows (header row included) from its
        /// first cell on, in place of its old cells; its range, columns and filter are made to fit.
        /// </summary>
        private void ReplaceTable(WorkbookPart workbookPart, SharedStrings strings, Styles styles)
        {
            string name = options.WorksheetName;
            foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
            {
                foreach (TableDefinitionPart tablePart in worksheetPart.TableDefinitionParts)
                {
                    X.Table table = tablePart.Table;
                    if (!SameName(table.Name, name) && !SameName(table.DisplayName, name))
                    {
                        continue;
                    }
                    if (!TryParseArea(table.Reference, out Area oldArea))
                    {
                        throw new Exception($"The range of the table '{name}' ({table.Reference}) can't be read.");
                    }
                    X.Worksheet worksheet = worksheetPart.Worksheet;
                    X.SheetData sheetData = worksheet.GetFirstChild<X.SheetData>() ?? worksheet.AppendChild(new X.SheetData());
                    WriteBlock(sheetData, oldArea.FirstColumn, oldArea.FirstRow, oldArea, strings, styles);
                    FillTable(table, oldArea.FirstColumn, oldArea.FirstRow);
                    tablePart.Table.Save();
                    SetDimension(worksheet);
                    worksheet.Save();
                    return;
                }
            }
            throw new Exception($"The workbook has no table named '{name}'.");
        }

        private string AddTable(WorkbookPart workbookPart, WorksheetPart worksheetPart, string tableName, int firstColumn, int firstRow)
        {
            IEnumerable<X.Table> tables = workbookPart.WorksheetParts.SelectMany(w => w.TableDefinitionParts).Select(t => t.Table);
            if (tables.Any(t => SameName(t.Name, tableName) || SameName(t.DisplayName, tableName)))
            {
                throw new Exception($"The workbook already has a table named '{tableName}'.");
            }
            uint id = tables.Select(t => t.Id?.Value ?? 0u).DefaultIfEmpty(0u).Max() + 1;
            TableDefinitionPart tablePart = worksheetPart.AddNewPart<TableDefinitionPart>();
            var table = new X.Table
            {
                Id = id,
                Name = tableName,
                DisplayName = tableName,
                TotalsRowShown = false,
            };
            FillTable(table, firstColumn, firstRow);
            table.TableStyleInfo = new X.TableStyleInfo { Name = "TableStyleMedium2", ShowFirstColumn = false, ShowLastColumn = false, ShowRowStripes = true, ShowColumnStripes = false };
            tablePart.Table = table;
            tablePart.Table.Save();
            return worksheetPart.GetIdOfPart(tablePart);
        }

        /// <summary>
        /// The table's range covers the header row and the records (one empty row when there are
        /// none, as a table has at least one); its columns are the fields. A totals row is not kept:
        /// its cells were replaced with the rows.
        /// </summary>
        private void FillTable(X.Table table, int firstColumn, int firstRow)
        {
            int lastColumn = firstColumn + dataset.Width - 1;
            int lastRow = firstRow + Math.Max(dataset.Length, 1);
            string reference = RangeReference(firstColumn, firstRow, lastColumn, lastRow, false);
            table.Reference = reference;
            table.TotalsRowCount = null;
            table.TotalsRowShown = false;
            table.AutoFilter = new X.AutoFilter { Reference = reference };
            table.SortState = null;
            var columns = new X.TableColumns { Count = (uint)dataset.Width };
            for (int i = 0; i < dataset.Width; i++)
            {
                columns.Append(new X.TableColumn { Id = (uint)(i + 1), Name = EncodeText(dataset.Fields[i].Name) });
            }
            table.TableColumns = columns;
        }

        private static void AddDefinedName(X.Workbook workbook, string name, string sheetName, string reference)
        {
            X.DefinedNames definedNames = workbook.DefinedNames ??= new X.DefinedNames();
            if (definedNames.Elements<X.DefinedName>().Any(d => SameName(d.Name, name)))
            {
                throw new Exception($"The workbook already has a range named '{name}'.");
            }
            definedNames.Append(new X.DefinedName(QuoteSheetName(sheetName) + "!" + reference) { Name = name });
        }

        /// <summary>
        /// The cell styles of the number cells of each field: the number format of its column format,
        /// 0 (the workbook's default) when it has none.
        /// </summary>
        private uint[] ColumnStyles(Styles styles)
        {
            var result = new uint[dataset.Width];
            for (int i = 0; i < result.Length; i++)
            {
                string code = NumberFormatCode(dataset.Fields[i]);
                result[i] = code == null ? 0u : styles.StyleOf(code);
            }
            return result;
        }

        /// <summary>
        /// The Excel format code of the field's column format. The date formats are .NET patterns;
        /// Excel reads the same letters in lower case (mm after an hour as minutes), its day-half
        /// marker is AM/PM.
        /// </summary>
        private static string NumberFormatCode(Field field)
        {
            ColumnFormat format = field.MetaColumn?.Format ?? ColumnFormat.NoFormat;
            string code = Formatter.GetNumberFormatString(format);
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            return format.IsDateColumnFormat() ? code.ToLowerInvariant().Replace("tt", "AM/PM") : code;
        }

        /// <summary>
        /// The header row and the record rows, from the given first cell on. A row holds no cell for
        /// Nothing.
        /// </summary>
        private IEnumerable<X.Row> Rows(int firstColumn, int firstRow, SharedStrings strings, uint[] columnStyles)
        {
            Field[] fields = dataset.Fields;
            var header = new X.Row { RowIndex = (uint)firstRow };
            for (int c = 0; c < fields.Length; c++)
            {
                header.Append(TextCell(Reference(firstColumn + c, firstRow), fields[c].Name, strings, fields[c].Name, 0));
            }
            yield return header;
            for (int r = 0; r < dataset.Length; r++)
            {
                if ((r & 0x3FF) == 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                int rowNumber = firstRow + 1 + r;
                var row = new X.Row { RowIndex = (uint)rowNumber };
                for (int c = 0; c < fields.Length; c++)
                {
                    X.Cell cell = ToExcelCell(fields[c][r], Reference(firstColumn + c, rowNumber), columnStyles[c], strings, fields[c].Name, r);
                    if (cell != null)
                    {
                        row.Append(cell);
                    }
                }
                yield return row;
            }
        }

        private X.Cell ToExcelCell(Cell cell, string reference, uint style, SharedStrings strings, string fieldName, int row)
        {
            switch (cell)
            {
                case Cell.Number n:
                    var number = new X.Cell { CellReference = reference, CellValue = new X.CellValue(n.Item.ToString(CultureInfo.InvariantCulture)) };
                    if (style != 0)
                    {
                        number.StyleIndex = style;
                    }
                    return number;
                case Cell.Text t:
                    return TextCell(reference, t.Item, strings, fieldName, row + 1);
                case Cell.Boolean b:
                    return new X.Cell { CellReference = reference, DataType = X.CellValues.Boolean, CellValue = new X.CellValue(b.Item ? "1" : "0") };
                case Cell.Error e:
                    // Excel's error cells hold only its own error codes: the message is written as text.
                    return TextCell(reference, e.Item, strings, fieldName, row + 1);
                default:
                    return null;
            }
        }

        private X.Cell TextCell(string reference, string text, SharedStrings strings, string fieldName, int row)
        {
            text ??= string.Empty;
            if (text.Length > MaxTextLength)
            {
                messages.Add($"The text in column '{fieldName}', row {row}, was cut to the {MaxTextLength} characters an Excel cell holds.");
                text = text.Substring(0, MaxTextLength);
            }
            int index = strings.IndexOf(EncodeText(text));
            return new X.Cell { CellReference = reference, DataType = X.CellValues.SharedString, CellValue = new X.CellValue(index.ToString(CultureInfo.InvariantCulture)) };
        }

        /// <summary>
        /// Writes the rows into a sheet's cells from the given first cell on. The cells of the old area
        /// (none when null) and of the new rows are removed first; the other cells of the sheet stay.
        /// </summary>
        private void WriteBlock(X.SheetData sheetData, int firstColumn, int firstRow, Area? oldArea, SharedStrings strings, Styles styles)
        {
            var newArea = new Area(firstColumn, firstRow, firstColumn + Math.Max(dataset.Width, 1) - 1, firstRow + dataset.Length);
            var rows = new SortedDictionary<uint, X.Row>();
            foreach (X.Row row in sheetData.Elements<X.Row>().ToList())
            {
                if (row.RowIndex == null)
                {
                    throw new Exception("The sheet has rows without their row number.");
                }
                rows[row.RowIndex.Value] = row;
            }
            foreach (X.Row row in rows.Values)
            {
                int rowNumber = (int)row.RowIndex.Value;
                bool inOld = oldArea.HasValue && oldArea.Value.HasRow(rowNumber);
                bool inNew = newArea.HasRow(rowNumber);
                if (!inOld && !inNew)
                {
                    continue;
                }
                foreach (X.Cell cell in row.Elements<X.Cell>().ToList())
                {
                    int column = cell.CellReference != null && TryParseCell(cell.CellReference.Value, out int c, out _) ? c : 0;
                    if ((inOld && oldArea.Value.HasColumn(column)) || (inNew && newArea.HasColumn(column)))
                    {
                        cell.Remove();
                    }
                }
                row.Spans = null;
            }

            uint[] columnStyles = ColumnStyles(styles);
            foreach (X.Row newRow in Rows(firstColumn, firstRow, strings, columnStyles))
            {
                if (!rows.TryGetValue(newRow.RowIndex.Value, out X.Row row))
                {
                    rows[newRow.RowIndex.Value] = newRow;
                    continue;
                }
                List<X.Cell> cells = row.Elements<X.Cell>().ToList();
                foreach (X.Cell cell in cells)
                {
                    cell.Remove();
                }
                cells.AddRange(newRow.Elements<X.Cell>().Select(c => (X.Cell)c.CloneNode(true)));
                foreach (X.Cell cell in cells.OrderBy(c => TryParseCell(c.CellReference?.Value, out int column, out _) ? column : 0))
                {
                    row.Append(cell);
                }
            }

            // The rows are put back in their order, the new ones among them.
            sheetData.RemoveAllChildren<X.Row>();
            foreach (X.Row row in rows.Values)
            {
                sheetData.Append(row);
            }
        }

        /// <summary>The sheet's dimension made to cover all its cells.</summary>
        private static void SetDimension(X.Worksheet worksheet)
        {
            int minColumn = int.MaxValue, minRow = int.MaxValue, maxColumn = 0, maxRow = 0;
            X.SheetData sheetData = worksheet.GetFirstChild<X.SheetData>();
            foreach (X.Cell cell in sheetData?.Descendants<X.Cell>() ?? Enumerable.Empty<X.Cell>())
            {
                if (TryParseCell(cell.CellReference?.Value, out int column, out int row))
                {
                    minColumn = Math.Min(minColumn, column);
                    maxColumn = Math.Max(maxColumn, column);
                    minRow = Math.Min(minRow, row);
                    maxRow = Math.Max(maxRow, row);
                }
            }
            string reference = maxRow == 0 ? "A1" : RangeReference(minColumn, minRow, maxColumn, maxRow, false);
            X.SheetDimension dimension = worksheet.GetFirstChild<X.SheetDimension>();
            if (dimension != null)
            {
                dimension.Reference = reference;
            }
        }

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static string QuoteSheetName(string sheetName) => "'" + sheetName.Replace("'", "''") + "'";

        private static string ColumnName(int column)
        {
            var name = new StringBuilder();
            for (int n = column; n > 0; n = (n - 1) / 26)
            {
                name.Insert(0, (char)('A' + (n - 1) % 26));
            }
            return name.ToString();
        }

        private static string Reference(int column, int row) => ColumnName(column) + row.ToString(CultureInfo.InvariantCulture);

        private static string RangeReference(int firstColumn, int firstRow, int lastColumn, int lastRow, bool absolute)
        {
            string d = absolute ? "$" : string.Empty;
            return d + ColumnName(firstColumn) + d + firstRow.ToString(CultureInfo.InvariantCulture) + ":" + d + ColumnName(lastColumn) + d + lastRow.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "B3" or "$B$3" as column 2, row 3.</summary>
        private static bool TryParseCell(string reference, out int column, out int row)
        {
            column = 0;
            row = 0;
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }
            int i = 0;
            if (i < reference.Length && reference[i] == '$') i++;
            while (i < reference.Length && char.IsAsciiLetter(reference[i]))
            {
                column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
                i++;
            }
            if (i < reference.Length && reference[i] == '$') i++;
            return column > 0 && int.TryParse(reference.AsSpan(i), NumberStyles.None, CultureInfo.InvariantCulture, out row) && row > 0;
        }

        /// <summary>Reads "A1:C4" (or one cell) as an area.</summary>
        private static bool TryParseArea(string reference, out Area area)
        {
            area = default;
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }
            string[] ends = reference.Split(':');
            if (ends.Length > 2 || !TryParseCell(ends[0], out int c1, out int r1))
            {
                return false;
            }
            int c2 = c1, r2 = r1;
            if (ends.Length == 2 && !TryParseCell(ends[1], out c2, out r2))
            {
                return false;
            }
            area = new Area(Math.Min(c1, c2), Math.Min(r1, r2), Math.Max(c1, c2), Math.Max(r1, r2));
            return true;
        }

        /// <summary>Reads "'My sheet'!$A$1:$C$4" or "Sheet1!$A$1" as its sheet name and area.</summary>
        private static bool TryParseSheetRange(string text, out string sheetName, out Area area)
        {
            sheetName = null;
            area = default;
            int bang = text?.LastIndexOf('!') ?? -1;
            if (bang <= 0)
            {
                return false;
            }
            sheetName = text.Substring(0, bang);
            if (sheetName.Length >= 2 && sheetName[0] == '\'' && sheetName[^1] == '\'')
            {
                sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
            }
            return TryParseArea(text.Substring(bang + 1), out area);
        }

        /// <summary>
        /// A text as a workbook keeps it: characters XML can't hold, and an underscore that would read
        /// as the start of such an escape, written as _xHHHH_.
        /// </summary>
        private static string EncodeText(string text)
        {
            StringBuilder result = null;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                bool escape;
                if (char.IsSurrogate(ch))
                {
                    escape = !(char.IsHighSurrogate(ch) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                        && !(char.IsLowSurrogate(ch) && i > 0 && char.IsHighSurrogate(text[i - 1]));
                }
                else
                {
                    escape = (ch < 0x20 && ch != '\t' && ch != '\n' && ch != '\r') || ch == '\uFFFE' || ch == '\uFFFF'
                        || (ch == '_' && IsEscapeAt(text, i));
                }
                if (escape)
                {
                    result ??= new StringBuilder(text, 0, i, text.Length + 16);
                    result.Append("_x").Append(((int)ch).ToString("X4", CultureInfo.InvariantCulture)).Append('_');
                }
                else
                {
                    result?.Append(ch);
                }
            }
            return result?.ToString() ?? text;
        }

        private static bool IsEscapeAt(string text, int i)
        {
            if (i + 6 >= text.Length || text[i + 1] != 'x' || text[i + 6] != '_')
            {
                return false;
            }
            for (int k = i + 2; k < i + 6; k++)
            {
                if (!char.IsAsciiHexDigit(text[k]))
                {
                    return false;
                }
            }
            return true;
        }

        private readonly struct Area
        {
            public readonly int FirstColumn, FirstRow, LastColumn, LastRow;

            public Area(int firstColumn, int firstRow, int lastColumn, int lastRow)
            {
                FirstColumn = firstColumn;
                FirstRow = firstRow;
                LastColumn = lastColumn;
                LastRow = lastRow;
            }

            public bool HasRow(int row) => row >= FirstRow && row <= LastRow;

            public bool HasColumn(int column) => column >= FirstColumn && column <= LastColumn;
        }

        /// <summary>
        /// The workbook's shared strings: the plain ones it has are used again, new ones are added at
        /// its end.
        /// </summary>
        private sealed class SharedStrings
        {
            private readonly Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly List<string> added = new List<string>();
            private readonly int existingCount;

            public SharedStrings(WorkbookPart workbookPart)
            {
                X.SharedStringTable table = workbookPart.SharedStringTablePart?.SharedStringTable;
                if (table == null)
                {
                    return;
                }
                foreach (X.SharedStringItem item in table.Elements<X.SharedStringItem>())
                {
                    if (item.ChildElements.Count == 1 && item.Text != null)
                    {
                        indexes.TryAdd(item.Text.Text, existingCount);
                    }
                    existingCount++;
                }
            }

            public int IndexOf(string text)
            {
                if (!indexes.TryGetValue(text, out int index))
                {
                    index = existingCount + added.Count;
                    indexes.Add(text, index);
                    added.Add(text);
                }
                return index;
            }

            public void Save(WorkbookPart workbookPart)
            {
                SharedStringTablePart part = workbookPart.SharedStringTablePart;
                if (part?.SharedStringTable != null)
                {
                    if (added.Count == 0)
                    {
                        return;
                    }
                    X.SharedStringTable table = part.SharedStringTable;
                    foreach (string text in added)
                    {
                        table.Append(new X.SharedStringItem(NewText(text)));
                    }
                    // The count of the references is no longer known; Excel counts them again.
                    table.Count = null;
                    table.UniqueCount = (uint)(existingCount + added.Count);
                    table.Save();
                    return;
                }
                if (added.Count == 0)
                {
                    return;
                }
                part ??= workbookPart.AddNewPart<SharedStringTablePart>();
                using (OpenXmlWriter writer = OpenXmlWriter.Create(part))
                {
                    writer.WriteStartElement(new X.SharedStringTable(), new[] { new OpenXmlAttribute("uniqueCount", null, added.Count.ToString(CultureInfo.InvariantCulture)) });
                    foreach (string text in added)
                    {
                        writer.WriteElement(new X.SharedStringItem(NewText(text)));
                    }
                    writer.WriteEndElement();
                }
            }

            private static X.Text NewText(string text)
            {
                var result = new X.Text(text);
                if (text.Length > 0 && (char.IsWhiteSpace(text[0]) || char.IsWhiteSpace(text[^1])))
                {
                    result.Space = SpaceProcessingModeValues.Preserve;
                }
                return result;
            }
        }

        /// <summary>
        /// The workbook's cell styles, with one added for each number format the export needs (a new
        /// workbook gets the plain style sheet Excel starts from).
        /// </summary>
        private sealed class Styles
        {
            private const uint FirstCustomFormatId = 164;

            private readonly WorkbookStylesPart part;
            private readonly Dictionary<string, uint> styleIndexes = new Dictionary<string, uint>(StringComparer.Ordinal);
            private bool changed;

            public Styles(WorkbookPart workbookPart)
            {
                part = workbookPart.WorkbookStylesPart;
                if (part?.Stylesheet == null)
                {
                    part ??= workbookPart.AddNewPart<WorkbookStylesPart>();
                    part.Stylesheet = new X.Stylesheet(
                        new X.Fonts(new X.Font(new X.FontSize { Val = 11 }, new X.FontName { Val = "Calibri" })) { Count = 1 },
                        new X.Fills(
                            new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }),
                            new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 })) { Count = 2 },
                        new X.Borders(new X.Border(new X.LeftBorder(), new X.RightBorder(), new X.TopBorder(), new X.BottomBorder(), new X.DiagonalBorder())) { Count = 1 },
                        new X.CellStyleFormats(new X.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
                        new X.CellFormats(new X.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 }) { Count = 1 },
                        new X.CellStyles(new X.CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
                    changed = true;
                }
            }

            public uint StyleOf(string formatCode)
            {
                if (styleIndexes.TryGetValue(formatCode, out uint index))
                {
                    return index;
                }
                X.Stylesheet stylesheet = part.Stylesheet;
                X.NumberingFormats formats = stylesheet.NumberingFormats ??= new X.NumberingFormats();
                X.NumberingFormat format = formats.Elements<X.NumberingFormat>().FirstOrDefault(f => f.FormatCode?.Value == formatCode);
                if (format == null)
                {
                    uint id = Math.Max(FirstCustomFormatId, formats.Elements<X.NumberingFormat>().Select(f => (f.NumberFormatId?.Value ?? 0u) + 1).DefaultIfEmpty(0u).Max());
                    format = new X.NumberingFormat { NumberFormatId = id, FormatCode = formatCode };
                    formats.Append(format);
                    formats.Count = (uint)formats.Elements<X.NumberingFormat>().Count();
                }
                X.CellFormats cellFormats = stylesheet.CellFormats ??= new X.CellFormats(new X.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });
                // A plain style of that format that an earlier export added is used again.
                List<X.CellFormat> existing = cellFormats.Elements<X.CellFormat>().ToList();
                int found = existing.FindIndex(f => f.NumberFormatId?.Value == format.NumberFormatId.Value && (f.FontId?.Value ?? 0) == 0
                    && (f.FillId?.Value ?? 0) == 0 && (f.BorderId?.Value ?? 0) == 0 && (f.FormatId?.Value ?? 0) == 0 && !f.HasChildren);
                if (found >= 0)
                {
                    index = (uint)found;
                }
                else
                {
                    cellFormats.Append(new X.CellFormat { NumberFormatId = format.NumberFormatId.Value, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyNumberFormat = true });
                    index = (uint)existing.Count;
                    cellFormats.Count = index + 1;
                    changed = true;
                }
                styleIndexes.Add(formatCode, index);
                return index;
            }

            public void Save()
            {
                if (changed)
                {
                    part.Stylesheet.Save();
                }
            }
        }
    }
}
