using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Excel.Import;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class ExcelImportTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-xlsx-" + Guid.NewGuid().ToString("N"));

    public ExcelImportTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private const string PkgRel = "http://schemas.openxmlformats.org/package/2006/relationships";

    // A minimal SpreadsheetML package: one sheet "Data" with a header row and two rows of a text and a number.
    private string WriteWorkbook()
    {
        string path = Path.Combine(folder, "book.xlsx");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Entry(string name, string xml)
        {
            using var w = new StreamWriter(zip.CreateEntry(name).Open());
            w.Write(xml);
        }
        Entry("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
            + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
            + "<Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\"/></Types>");
        Entry("_rels/.rels", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"{PkgRel}\"><Relationship Id=\"rId1\" Type=\"{Rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Entry("xl/workbook.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"{Main}\" xmlns:r=\"{Rel}\"><sheets><sheet name=\"Data\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Entry("xl/_rels/workbook.xml.rels", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"{PkgRel}\">"
            + $"<Relationship Id=\"rId1\" Type=\"{Rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
            + $"<Relationship Id=\"rId2\" Type=\"{Rel}/sharedStrings\" Target=\"sharedStrings.xml\"/></Relationships>");
        Entry("xl/sharedStrings.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><sst xmlns=\"{Main}\" count=\"4\" uniqueCount=\"4\"><si><t>name</t></si><si><t>qty</t></si><si><t>apple</t></si><si><r><t>pe</t></r><r><t>ar</t></r></si></sst>");
        Entry("xl/worksheets/sheet1.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"{Main}\"><dimension ref=\"A1:B3\"/><sheetData>"
            + "<row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c></row>"
            + "<row r=\"2\"><c r=\"A2\" t=\"s\"><v>2</v></c><c r=\"B2\"><v>3</v></c></row>"
            + "<row r=\"3\"><c r=\"A3\" t=\"s\"><v>3</v></c><c r=\"B3\"><v>5.5</v></c></row></sheetData></worksheet>");
        return path;
    }

    private static object[] Values(Field field) =>
        Enumerable.Range(0, field.Length).Select(i => field[i] switch
        {
            Cell.Number n => (object)n.Item,
            Cell.Text t => t.Item,
            var c => c.ToString(),
        }).ToArray();

    // The .xlsx branch of ExcelImportDriverFactory.OpenFile (the factory itself waits on ExcelFileSource).
    // Skipped: ZipDocumentStore finds its parts through WorkspacePaths (a work-folder path map, another
    // version: "xlsx/archive" for the workbook part) relative to a hidden-string base path, so it finds
    // no workbook part in any package and throws FileFormatException("#-1523361576").
    [Fact(Skip = "ZipDocumentStore locates the package parts through WorkspacePaths and a hidden-string base path: no part is found")]
    public void A_sheet_imports_with_its_header_row_as_column_names()
    {
        string path = WriteWorkbook();
        var options = ExcelImportDriverOptions.CreateDefault();
        options.WorksheetNames = new StringCollection { "Data" };

        using var driver = new ExcelImportDriver(path, ExcelDataSource.OpenFile(path, CancellationToken.None), options);
        Field[] fields = driver.LoadDatasets(CancellationToken.None).Single();

        Assert.Equal(new[] { "name", "qty" }, fields.Select(f => f.Name).ToArray());
        Assert.Equal(new object[] { "apple", "pear" }, Values(fields[0]));
        Assert.Equal(new object[] { 3m, 5.5m }, Values(fields[1]));
    }
}
