using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Qvd;
using Morph.Engine.Types;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The Import QlikView step run through the engine's dispatch (as a run session calls it) on .qvd files that the built
// QVD export driver writes: the data of all fields, the top rows of chosen fields in the order chosen, and the header's
// column metadata.
public sealed class QvdImportRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-qvd-import").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static readonly Cell[] Names = { Cell.NewText("Zürich"), Cell.Nothing, Cell.NewText("Bern"), Cell.NewText("Zürich") };
    private static readonly Cell[] Amounts = { Cell.NewNumber(1m), Cell.NewNumber(2.5m), Cell.NewNumber(-1000000m), Cell.Nothing };

    private string Export()
    {
        string path = Path.Combine(_folder, "towns.qvd");
        var fields = new[]
        {
            new Field("Name", new UncompressedColumn(Names)),
            new Field("Amount", new UncompressedColumn(Amounts)),
            new Field("Kind", new ConstantColumn(4, Cell.NewText("town"))),
        };
        QvdExportDriver.RunQuickExport(path, fields, "Towns", "project.morph", CancellationToken.None);
        return path;
    }

    private static ActionResult Run(ImportQlikViewAction action) =>
        DispatchedRunnerTests.Dispatch(action, ConnectorRunnerTests.Place(action, null, null));

    private static Cell[] Column(Field field) => Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();

    [Fact]
    public void A_qvd_file_imports_with_all_its_columns_and_rows_and_its_nulls()
    {
        var import = new ImportQlikViewAction(Export());

        var result = Run(import);

        Assert.Equal(new[] { "Name", "Amount", "Kind" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(Names, Column(result.Fields[0]));
        Assert.Equal(Amounts, Column(result.Fields[1]));
        Assert.Equal(Enumerable.Repeat(Cell.NewText("town"), 4).ToArray(), Column(result.Fields[2]));
    }

    [Fact]
    public void Top_rows_and_chosen_columns_give_those_columns_in_the_order_chosen_cut_to_the_top_rows()
    {
        var import = new ImportQlikViewAction(Export()) { UseTopRows = true, TopRows = new TypifiedNumber(2), LoadAllColumns = false };
        import.ColumnNames.Add("Amount");
        import.ColumnNames.Add("Name");

        var result = Run(import);

        Assert.Equal(new[] { "Amount", "Name" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(Amounts.Take(2).ToArray(), Column(result.Fields[0]));
        Assert.Equal(Names.Take(2).ToArray(), Column(result.Fields[1]));
    }

    [Fact]
    public void A_chosen_column_the_file_has_not_fails_the_step_with_its_name()
    {
        var import = new ImportQlikViewAction(Export()) { LoadAllColumns = false };
        import.ColumnNames.Add("Population");

        var error = Assert.ThrowsAny<Exception>(() => Run(import));

        Assert.Contains("Population", error.ToString());
    }

    [Fact]
    public void The_metadata_mode_gives_a_row_per_field_from_the_header()
    {
        var import = new ImportQlikViewAction(Export()) { Mode = ImportQvdMode.ImportMetadata, ImportColumnMetadata = true };

        var result = Run(import);

        var byName = result.Fields.ToDictionary(f => f.Name);
        Assert.Equal(new[] { Cell.NewText("Name"), Cell.NewText("Amount"), Cell.NewText("Kind") }, Column(byName["FieldName"]));
        Assert.Equal(new[] { Cell.NewNumber(2m), Cell.NewNumber(3m), Cell.NewNumber(1m) }, Column(byName["NoOfSymbols"]));
        Assert.Equal(new[] { Cell.NewText("UNKNOWN"), Cell.NewText("UNKNOWN"), Cell.NewText("UNKNOWN") }, Column(byName["NumberFormat_Type"]));
    }

    // A file as Qlik writes dates: dual symbols (the day number and its text). The day numbers are the cells and the
    // column takes the model's date format whose shape the texts have; a field of one symbol takes no bit of the record.
    [Fact]
    public void Dual_date_symbols_import_as_day_numbers_with_the_date_format_of_their_text()
    {
        string path = Path.Combine(_folder, "dates.qvd");
        var symbols = new MemoryStream();
        var writer = new BinaryWriter(symbols);
        foreach (var (day, text) in new[] { (45351, "2024-02-29"), (45352, "2024-03-01") })
        {
            writer.Write((byte)5);
            writer.Write(day);
            writer.Write(Encoding.UTF8.GetBytes(text));
            writer.Write((byte)0);
        }
        int dayLength = (int)symbols.Length;
        writer.Write((byte)4);
        writer.Write(Encoding.UTF8.GetBytes("x"));
        writer.Write((byte)0);
        int tableOffset = (int)symbols.Length;
        // Rows: day symbol 1, 0, null (the Bias -2 makes a stored 0 no symbol).
        writer.Write(new byte[] { 3, 2, 0 });
        writer.Flush();
        string header =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<QvdTableHeader><TableName>D</TableName><Fields>" +
            "<QvdFieldHeader><FieldName>Day</FieldName><BitOffset>0</BitOffset><BitWidth>2</BitWidth><Bias>-2</Bias>" +
            $"<NoOfSymbols>2</NoOfSymbols><Offset>0</Offset><Length>{dayLength}</Length></QvdFieldHeader>" +
            "<QvdFieldHeader><FieldName>Mark</FieldName><BitOffset>2</BitOffset><BitWidth>0</BitWidth><Bias>0</Bias>" +
            $"<NoOfSymbols>1</NoOfSymbols><Offset>{dayLength}</Offset><Length>{tableOffset - dayLength}</Length></QvdFieldHeader>" +
            $"</Fields><RecordByteSize>1</RecordByteSize><NoOfRecords>3</NoOfRecords><Offset>{tableOffset}</Offset><Length>3</Length>" +
            "</QvdTableHeader>\r\n";
        File.WriteAllBytes(path, Encoding.UTF8.GetBytes(header).Concat(new byte[] { 0 }).Concat(symbols.ToArray()).ToArray());

        var result = Run(new ImportQlikViewAction(path));

        Assert.Equal(new[] { Cell.NewNumber(45352m), Cell.NewNumber(45351m), Cell.Nothing }, Column(result.Fields[0]));
        Assert.Equal(ColumnFormat.DateYYYYMMDD_DashSeparated, result.Fields[0].MetaColumn.Format);
        Assert.Equal(Enumerable.Repeat(Cell.NewText("x"), 3).ToArray(), Column(result.Fields[1]));
        Assert.Equal(ColumnFormat.NoFormat, result.Fields[1].MetaColumn.Format);
    }
}
