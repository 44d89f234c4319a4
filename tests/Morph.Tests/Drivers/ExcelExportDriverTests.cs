using System;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Morph.Tests.Drivers;

// The Excel export runner as the dispatch calls it (a run through the engine ends at the licence refusal before any
// action runs: see RunSessionFactoryTests); the workbook is read back with the Open XML SDK (the Excel import driver
// names the parts of an .xlsx through hidden strings and can't open one).
public sealed class ExcelExportDriverTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-xlsx").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static void Export(string path, string sheet, ExcelExportMode mode, params Field[] fields)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        var export = new ExportExcelAction
        {
            FileName = new TypifiedPath(path, TypifiedPathType.Path),
            WorksheetName = new TypifiedText(sheet, TypifiedTextType.Text),
            ExportMode = mode,
            FileExistsOption = FileExistsOptionWithRename.Overwrite,
        };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(fields) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
        ExportActions.ExportExcel(context, export);
    }

    // The sheet's rows as the cells' values: shared strings as their text, numbers as their written value, a missing
    // cell as null; with the number format code of the first date cell.
    private static string[][] Rows(SpreadsheetDocument document, string sheetName)
    {
        WorkbookPart workbook = document.WorkbookPart;
        X.Sheet sheet = workbook.Workbook.Sheets.Elements<X.Sheet>().Single(s => s.Name == sheetName);
        var worksheet = ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet;
        string[] strings = workbook.SharedStringTablePart.SharedStringTable.Elements<X.SharedStringItem>().Select(i => i.InnerText).ToArray();
        return worksheet.Descendants<X.Row>().Select(row =>
        {
            var values = new string[3];
            foreach (X.Cell cell in row.Elements<X.Cell>())
            {
                int column = cell.CellReference.Value[0] - 'A';
                values[column] = cell.DataType?.Value == X.CellValues.SharedString ? strings[int.Parse(cell.CellValue.Text)] : cell.CellValue.Text;
            }
            return values;
        }).ToArray();
    }

    [Fact]
    public void A_table_exported_to_a_new_workbook_and_a_new_sheet_reads_back_cell_by_cell()
    {
        string path = Path.Combine(_folder, "sales");
        Export(path, "Sales", ExcelExportMode.Create,
            new Field("Name", new UncompressedColumn(new[] { Cell.NewText("apple"), Cell.Nothing, Cell.NewText("  pear") })),
            new Field("Qty", new UncompressedColumn(new[] { Cell.NewNumber(3m), Cell.NewNumber(5.25m), Cell.Nothing })),
            new Field("Day", new UncompressedColumn(new[] { Cell.NewNumber(45000m), Cell.NewNumber(45001m), Cell.NewNumber(45002m) }),
                new MetaColumn("Day", ColumnFormat.DateYYYYMMDD_DashSeparated)));
        Export(path, "Totals", ExcelExportMode.CreateNewSheet,
            new Field("Total", new UncompressedColumn(new[] { Cell.NewNumber(8.25m) })));

        using var document = SpreadsheetDocument.Open(path + ".xlsx", false);
        Assert.Equal(new[]
        {
            new[] { "Name", "Qty", "Day" },
            new[] { "apple", "3", "45000" },
            new[] { null, "5.25", "45001" },
            new[] { "  pear", null, "45002" },
        }, Rows(document, "Sales"));
        Assert.Equal(new[] { new[] { "Total", null, null }, new[] { "8.25", null, null } }, Rows(document, "Totals"));

        // The dates are number cells shown with the column's date format; the numbers have none.
        WorkbookPart workbook = document.WorkbookPart;
        var sheet = workbook.Workbook.Sheets.Elements<X.Sheet>().First();
        var cells = ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.Descendants<X.Cell>().ToList();
        Assert.Null(cells.Single(c => c.CellReference == "B2").StyleIndex);
        var style = workbook.WorkbookStylesPart.Stylesheet.CellFormats.Elements<X.CellFormat>().ElementAt((int)cells.Single(c => c.CellReference == "C2").StyleIndex.Value);
        var format = workbook.WorkbookStylesPart.Stylesheet.NumberingFormats.Elements<X.NumberingFormat>().Single(f => f.NumberFormatId.Value == style.NumberFormatId.Value);
        Assert.Equal("yyyy-mm-dd", format.FormatCode.Value);
    }
}
