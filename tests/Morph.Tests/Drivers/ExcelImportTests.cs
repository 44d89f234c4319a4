using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.DataDrivers.Excel.Import.Xml.Worksheet;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class ExcelImportTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-xls-" + Guid.NewGuid().ToString("N"));

    public ExcelImportTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private static byte[] Record(ushort type, Action<BinaryWriter> body)
    {
        using var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms, Encoding.Unicode, true)) body(w);
        byte[] payload = ms.ToArray();
        return BitConverter.GetBytes(type).Concat(BitConverter.GetBytes((ushort)payload.Length)).Concat(payload).ToArray();
    }

    private static byte[] Bof(ushort dataType) => Record(0x0809, w => { w.Write((ushort)0x0600); w.Write(dataType); w.Write(0L); w.Write(0); });

    private static byte[] Eof() => Record(0x000A, _ => { });

    private static void Compressed(BinaryWriter w, string s) { w.Write((byte)0); w.Write(Encoding.Latin1.GetBytes(s)); }

    // BIFF8 workbook stream: globals (BOF, BOUNDSHEET "Data", SST, EOF), then the sheet (BOF, DIMENSIONS
    // A1:B3, LABELSST and NUMBER cells, EOF); padded to 4096 bytes so it lies in regular sectors.
    private static byte[] WorkbookStream(bool headerOnly = false)
    {
        string[] sst = { "name", "qty", "apple", "pear" };
        byte[] Sheet(int offset) => Record(0x0085, w => { w.Write(offset); w.Write((byte)0); w.Write((byte)0); w.Write((byte)4); Compressed(w, "Data"); });
        byte[] sstRecord = Record(0x00FC, w => { w.Write(sst.Length); w.Write(sst.Length); foreach (var s in sst) { w.Write((ushort)s.Length); Compressed(w, s); } });
        byte[] LabelSst(ushort row, ushort col, int index) => Record(0x00FD, w => { w.Write(row); w.Write(col); w.Write((ushort)15); w.Write(index); });
        byte[] Number(ushort row, ushort col, double value) => Record(0x0203, w => { w.Write(row); w.Write(col); w.Write((ushort)15); w.Write(value); });

        int sheetOffset = Bof(5).Length + Sheet(0).Length + sstRecord.Length + Eof().Length;
        var stream = new List<byte>();
        stream.AddRange(Bof(5)); stream.AddRange(Sheet(sheetOffset)); stream.AddRange(sstRecord); stream.AddRange(Eof());
        stream.AddRange(Bof(0x10));
        stream.AddRange(Record(0x0200, w => { w.Write(0); w.Write(3); w.Write((short)0); w.Write((short)2); w.Write((short)0); }));
        stream.AddRange(LabelSst(0, 0, 0)); stream.AddRange(LabelSst(0, 1, 1));
        if (!headerOnly)
        {
            stream.AddRange(LabelSst(1, 0, 2)); stream.AddRange(Number(1, 1, 3));
            stream.AddRange(LabelSst(2, 0, 3)); stream.AddRange(Number(2, 1, 5.5));
        }
        stream.AddRange(Eof());
        stream.AddRange(new byte[4096 - stream.Count]);
        return stream.ToArray();
    }

    private static void DirEntry(BinaryWriter w, string name, byte type, int child, int start, int size)
    {
        var nameBytes = new byte[64];
        Encoding.Unicode.GetBytes(name).CopyTo(nameBytes, 0);
        w.Write(nameBytes); w.Write((ushort)((name.Length + 1) * 2)); w.Write(type); w.Write((byte)1);
        w.Write(-1); w.Write(-1); w.Write(child); w.Write(new byte[16]); w.Write(0); w.Write(0L); w.Write(0L);
        w.Write(start); w.Write(size); w.Write(0);
    }

    // Compound file, version 3: header, sector 0 the FAT, sector 1 the directory (root entry and the
    // "Workbook" stream), sectors 2..9 the workbook stream.
    internal string WriteXls(bool headerOnly = false)
    {
        byte[] workbook = WorkbookStream(headerOnly);
        string path = Path.Combine(folder, "book.xls");
        using var w = new BinaryWriter(File.Create(path), Encoding.Unicode);
        w.Write(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }); w.Write(new byte[16]);
        w.Write((ushort)0x3E); w.Write((ushort)3); w.Write((ushort)0xFFFE); w.Write((ushort)9); w.Write((ushort)6);
        w.Write(new byte[6]); w.Write(0); w.Write(1); w.Write(1); w.Write(0); w.Write(4096); w.Write(-2); w.Write(0); w.Write(-2); w.Write(0);
        w.Write(0); for (int i = 1; i < 109; i++) w.Write(-1);
        int[] fat = Enumerable.Repeat(-1, 128).ToArray();
        fat[0] = -3; fat[1] = -2;
        for (int s = 2; s < 9; s++) fat[s] = s + 1;
        fat[9] = -2;
        foreach (int f in fat) w.Write(f);
        DirEntry(w, "Root Entry", 5, 1, -2, 0);
        DirEntry(w, "Workbook", 2, -1, 2, workbook.Length);
        w.Write(new byte[256]);
        w.Write(workbook);
        return path;
    }

    private static object[] Values(Field field) =>
        Enumerable.Range(0, field.Length).Select(i => field[i] switch
        {
            Cell.Number n => (object)n.Item,
            Cell.Text t => t.Item,
            var c => c.ToString(),
        }).ToArray();

    [Fact]
    public void A_sheet_imports_with_its_header_row_as_column_names()
    {
        string path = WriteXls();
        var action = new ImportExcelAction(path) { WorksheetNames = new StringCollection { "Data" } };

        using var driver = ExcelImportDriverFactory.OpenFile(path, action, new ParameterCollection(), CancellationToken.None);
        Field[] fields = driver.LoadDatasets(CancellationToken.None).Single();

        Assert.Equal(new[] { "name", "qty" }, fields.Select(f => f.Name).ToArray());
        Assert.Equal(new object[] { "apple", "pear" }, Values(fields[0]));
        Assert.Equal(new object[] { 3m, 5.5m }, Values(fields[1]));
    }

    // DIMENSIONS still spans rows 1..3, but no cell lies below the header row: two empty rows, not three.
    [Fact]
    public void A_sheet_with_no_cell_below_its_header_gets_as_many_rows_as_it_spans()
    {
        string path = WriteXls(headerOnly: true);
        var action = new ImportExcelAction(path) { WorksheetNames = new StringCollection { "Data" } };

        using var driver = ExcelImportDriverFactory.OpenFile(path, action, new ParameterCollection(), CancellationToken.None);
        Field[] fields = driver.LoadDatasets(CancellationToken.None).Single();

        Assert.Equal(new[] { 2, 2 }, fields.Select(f => f.Length).ToArray());
    }

    // The sheet comes from a parameter that the run assigns (ParameterCollection as the engine evaluated it: the
    // assignment is its result, the entered text stays the project's default).
    [Fact]
    public void A_sheet_named_by_a_parameter_is_the_value_the_run_assigned()
    {
        string path = WriteXls();
        var action = new ImportExcelAction(path) { WorksheetSource = ImportExcelWorksheetSource.Parameter, WorksheetParameterName = "sheet" };
        var parameter = new TextParameter("sheet", "Other");
        parameter.AssignText("Data");
        Morph.Engine.Parameters.EvaluateParameter(parameter);

        using var driver = ExcelImportDriverFactory.OpenFile(path, action, new ParameterCollection { parameter }, CancellationToken.None);

        Assert.Equal(new[] { "name", "qty" }, driver.LoadDatasets(CancellationToken.None).Single().Select(f => f.Name).ToArray());
    }

    // The list command as the dispatch runs it; .xlsb goes to the same compound file reader as .xls.
    // Position comes only when one kind of entry is listed.
    [Theory]
    [InlineData(ExcelCommandListSheetsRangesMode.Sheets, "WorksheetName,IsHidden,Position")]
    [InlineData(ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges, "Name,IsHidden")]
    public void The_list_sheets_command_gives_each_sheet(ExcelCommandListSheetsRangesMode mode, string names)
    {
        string path = Path.ChangeExtension(WriteXls(), ".xlsb");
        File.Move(Path.ChangeExtension(path, ".xls"), path);
        var action = new ExcelCommandAction { FileName = new TypifiedPath(path, false) };
        action.CommandListSheetsRanges.Mode = mode;
        action.CommandListSheetsRanges.AddColumnWithSheetPosition = true;
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };
        var context = new EvaluationContext(new Model(project.StartModule), new RunSessionConfig(new DataConnectorCollection(), null, null, null, null, null), CancellationToken.None, null, "test");

        Field[] fields = ExcelCommand.queryActionExcelCommand(context, action).Fields;

        Assert.Equal(names, string.Join(",", fields.Select(f => f.Name)));
        Assert.Equal(new object[] { "Data" }, Values(fields[0]));
    }

    // Rows 1..3 of column A of an .xlsx sheet's XML as the range reader reads them (the driver can't open an .xlsx
    // here: see ExcelExportDriverTests).
    private static object[] ColumnA(string rows)
    {
        string xml = "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + rows + "</sheetData></worksheet>";
        using var stream = new PrefetchProxyStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        using var reader = XmlReader.Create(stream);
        reader.ReadToFollowing("sheetData", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
        var column = new ProtoColumn("A");
        new WorksheetRangeReader(reader, stream, SharedStringsTable.CreateEmpty(), new IProtoColumn[] { column }, false)
            .ReadRange(new[] { -1, 0 }, 1, 3, CancellationToken.None);
        return Values(column.ToField());
    }

    [Fact]
    public void An_inline_string_cell_of_an_xlsx_sheet_keeps_its_text()
    {
        object[] values = ColumnA("<row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>apple</t></is></c></row><row r=\"2\"><c r=\"A2\"><v>3</v></c></row>");

        Assert.Equal(new object[] { "apple", 3m, Cell.Nothing.ToString() }, values);
    }

    [Fact]
    public void A_row_after_an_empty_row_element_of_an_xlsx_sheet_is_read()
    {
        object[] values = ColumnA("<row r=\"1\"><c r=\"A1\"><v>3</v></c></row><row r=\"2\"/><row r=\"3\"><c r=\"A3\"><v>5.5</v></c></row>");

        Assert.Equal(new object[] { 3m, Cell.Nothing.ToString(), 5.5m }, values);
    }

    [Fact]
    public void A_file_that_is_no_compound_file_is_a_wrong_file_format()
    {
        string path = Path.Combine(folder, "text.xls");
        File.WriteAllText(path, new string('x', 1024));

        Assert.Throws<WrongFileFormatException>(() => ExcelImportDriverFactory.OpenFile(path, CancellationToken.None));
    }
}
