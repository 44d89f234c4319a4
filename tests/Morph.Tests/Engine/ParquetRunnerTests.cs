using System;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The Parquet export and import runners as the dispatch calls them, on a file the test writes.
public class ParquetRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-parquet").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static EvaluationContext Context<T>(T action) where T : ActionBase
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        return new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
    }

    private static Cell[] Column(Field field) => Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();

    private string Export(Cell[] qty, ExportApacheParquetCellMismatchOption mismatch)
    {
        string output = Path.Combine(_folder, "items");
        var export = new ExportApacheParquetAction
        {
            FileName = new TypifiedPath(output, TypifiedPathType.Path),
            ColumnsMode = ExportApacheParquetColumnsMode.Selected,
            CellMismatchOption = mismatch,
            FileExistsOption = FileExistsOptionWithRename.Overwrite,
        };
        export.Columns.Add(new ExportApacheParquetColumn("Name", ApacheParquetColumnType.Text) { CanBeNull = true });
        export.Columns.Add(new ExportApacheParquetColumn("Qty", ApacheParquetColumnType.Int64) { CanBeNull = true });
        var context = Context(export);
        export.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Name", new UncompressedColumn(new[] { Cell.NewText("apple"), Cell.NewText("pear") })),
                new Field("Qty", new UncompressedColumn(qty)),
            })
        };
        ExportActions.ExportParquet(context, export);
        return output + ".parquet";
    }

    [Fact]
    public void Selected_columns_exported_to_parquet_import_back_with_their_values()
    {
        string path = Export(new[] { Cell.NewNumber(3m), Cell.Nothing }, ExportApacheParquetCellMismatchOption.Fail);

        var import = new ImportApacheParquetAction(path);
        var result = ImportHelpers.ExecuteParquetImport(Context(import), import);

        Assert.Equal(new[] { "Name", "Qty" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(new[] { Cell.NewText("apple"), Cell.NewText("pear") }, Column(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.Nothing }, Column(result.Fields[1]));
    }

    [Fact]
    public void Text_in_an_integer_column_fails_the_export_unless_nulls_are_chosen()
    {
        var qty = new[] { Cell.NewNumber(3m), Cell.NewText("many") };
        Assert.Throws<InvalidOperationException>(() => Export(qty, ExportApacheParquetCellMismatchOption.Fail));

        string path = Export(qty, ExportApacheParquetCellMismatchOption.WriteNull);
        var import = new ImportApacheParquetAction(path);
        var result = ImportHelpers.ExecuteParquetImport(Context(import), import);
        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.Nothing }, Column(result.Fields[1]));
    }

    // All columns, their types detected: texts with separators, quotes, a line break and spaces, an empty text beside a
    // missing cell, whole numbers at the 64-bit edges and logical values read back as written, under their names.
    [Fact]
    public void All_columns_exported_to_parquet_import_back_with_detected_types()
    {
        string output = Path.Combine(_folder, "all");
        var export = new ExportApacheParquetAction
        {
            FileName = new TypifiedPath(output, TypifiedPathType.Path),
            ColumnsMode = ExportApacheParquetColumnsMode.All,
            FileExistsOption = FileExistsOptionWithRename.Overwrite,
        };
        var text = new[] { Cell.NewText("a \"b\";c,\td"), Cell.NewText("line1\nline2"), Cell.NewText("  Größe "), Cell.NewText(""), Cell.Nothing };
        var whole = new[] { Cell.NewNumber(long.MaxValue), Cell.NewNumber(long.MinValue), Cell.NewNumber(0m), Cell.Nothing, Cell.NewNumber(-1m) };
        var logical = new[] { Cell.NewBoolean(true), Cell.NewBoolean(false), Cell.Nothing, Cell.NewBoolean(true), Cell.NewBoolean(false) };
        var context = Context(export);
        export.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Full name", new UncompressedColumn(text)),
                new Field("qty.ü", new UncompressedColumn(whole)),
                new Field("flag", new UncompressedColumn(logical)),
            })
        };
        ExportActions.ExportParquet(context, export);

        var import = new ImportApacheParquetAction(output + ".parquet");
        var result = ImportHelpers.ExecuteParquetImport(Context(import), import);

        Assert.Equal(new[] { "Full name", "qty.ü", "flag" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(text, Column(result.Fields[0]));
        Assert.Equal(whole, Column(result.Fields[1]));
        Assert.Equal(logical, Column(result.Fields[2]));
    }

    // A file written by another program: dates, timestamps and times import as day numbers, unsigned and nullable
    // whole numbers as numbers, a missing value as an empty cell.
    [Fact]
    public void Date_time_and_unsigned_columns_of_a_parquet_file_import_as_numbers()
    {
        string path = Path.Combine(_folder, "typed.parquet");
        var columns = new ParquetSharp.Column[]
        {
            new ParquetSharp.Column<ParquetSharp.Date>("day"), new ParquetSharp.Column<DateTime?>("at"),
            new ParquetSharp.Column<TimeSpan>("time"), new ParquetSharp.Column<ulong>("big"),
        };
        using (var writer = new ParquetSharp.ParquetFileWriter(path, columns))
        {
            using var group = writer.AppendRowGroup();
            using (var c = group.NextColumn().LogicalWriter<ParquetSharp.Date>()) c.WriteBatch(new[] { new ParquetSharp.Date(2024, 2, 29), new ParquetSharp.Date(1970, 1, 1) });
            using (var c = group.NextColumn().LogicalWriter<DateTime?>()) c.WriteBatch(new DateTime?[] { null, new DateTime(2000, 1, 1, 6, 0, 0) });
            using (var c = group.NextColumn().LogicalWriter<TimeSpan>()) c.WriteBatch(new[] { TimeSpan.FromHours(12), TimeSpan.FromMinutes(90) });
            using (var c = group.NextColumn().LogicalWriter<ulong>()) c.WriteBatch(new[] { 18000000000000000000UL, 2UL });
            writer.Close();
        }

        var import = new ImportApacheParquetAction(path);
        var result = ImportHelpers.ExecuteParquetImport(Context(import), import);

        Assert.Equal(new[] { Cell.NewNumber(45351m), Cell.NewNumber(25569m) }, Column(result.Fields[0]));
        Assert.Equal(new[] { Cell.Nothing, Cell.NewNumber(36526.25m) }, Column(result.Fields[1]));
        Assert.Equal(new[] { Cell.NewNumber(0.5m), Cell.NewNumber(0.0625m) }, Column(result.Fields[2]));
        Assert.Equal(new[] { Cell.NewNumber(18000000000000000000m), Cell.NewNumber(2m) }, Column(result.Fields[3]));
    }
}
