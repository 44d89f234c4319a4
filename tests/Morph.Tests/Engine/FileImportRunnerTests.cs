using System;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Tests.Drivers;
using Xunit;

namespace Morph.Tests.Engine;

// The file import runners (and the plain text export) as the dispatch calls them, each on a file the test writes.
public class FileImportRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-imports").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static EvaluationContext Context<T>(T action) where T : ActionBase
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        return new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
    }

    private string Write(string name, string text)
    {
        string path = Path.Combine(_folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    private static Cell[] Column(Field field) => Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();

    [Fact]
    public void A_column_exported_as_plain_text_imports_back_as_its_lines()
    {
        string output = Path.Combine(_folder, "notes");
        var export = new ExportPlainTextAction { ColumnName = "Note", FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        var exportContext = Context(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Note", new UncompressedColumn(new[] { Cell.NewText("one"), Cell.NewText("two") })) }) };
        ExportActions.ExportPlainText(exportContext, export);

        var import = new ImportPlainTextAction { ColumnName = "Line" };
        import.InputFileDefinition = new InputFileDefinition(import, output + ".txt");
        var result = ImportHelpers.ExecutePlainTextImport(Context(import), import);

        Assert.Equal("Line", result.Fields.Single().Name);
        Assert.Equal(new[] { Cell.NewText("one"), Cell.NewText("two") }, Column(result.Fields[0]));
    }

    [Fact]
    public void Fixed_width_import_cuts_each_line_at_the_column_widths()
    {
        var import = new ImportFixedWidthTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Write("fixed.txt", "ab12\ncd34\n"));
        import.FirstLineContainsHeaders = false;
        import.Columns.Add(new FixedWidthColumn { Name = "Code", Width = 2 });
        import.Columns.Add(new FixedWidthColumn { Name = "Qty", Width = 2 });

        var result = ImportHelpers.ExecuteFixedWidthTextImport(Context(import), import);

        Assert.Equal(new[] { "Code", "Qty" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(new[] { Cell.NewText("ab"), Cell.NewText("cd") }, Column(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(12m), Cell.NewNumber(34m) }, Column(result.Fields[1]));
    }

    // "Always as text": the numbers of a fixed-width file import as the text they are, leading zeros kept.
    [Fact]
    public void Fixed_width_import_always_as_text_keeps_the_numbers_as_text()
    {
        var import = new ImportFixedWidthTextAction { NumericValuesTreatmentOption = NumericValuesTreatmentOption.AlwaysAsText };
        import.InputFileDefinition = new InputFileDefinition(import, Write("codes.txt", "ab012\ncd034\n"));
        import.FirstLineContainsHeaders = false;
        import.Columns.Add(new FixedWidthColumn { Name = "Code", Width = 2 });
        import.Columns.Add(new FixedWidthColumn { Name = "Qty", Width = 3 });

        var result = ImportHelpers.ExecuteFixedWidthTextImport(Context(import), import);

        Assert.Equal(new[] { Cell.NewText("012"), Cell.NewText("034") }, Column(result.Fields[1]));
    }

    // "Import selected columns": only the named columns come in, in the order they are named.
    [Fact]
    public void Delimited_import_of_selected_columns_takes_them_in_the_order_named()
    {
        var import = new ImportDelimitedTextAction { Separator = new TextSeparator(TextSeparatorType.Comma), LoadAllColumns = false };
        import.InputFileDefinition = new InputFileDefinition(import, Write("abc.csv", "a,b,c\n1,x,3\n4,y,6\n"));
        import.ColumnNames = new StringCollection { "c", "a" };

        var result = ImportHelpers.ExecuteDelimitedTextImport(Context(import), import);

        Assert.Equal(new[] { "c", "a" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(6m) }, Column(result.Fields[0]));
    }

    [Fact]
    public void Json_import_reads_an_array_of_objects_as_rows()
    {
        var import = new ImportJsonAction(Write("rows.json", "[{\"name\":\"apple\",\"qty\":3},{\"name\":\"pear\",\"qty\":5}]"))
        {
            JsonPath = new TypifiedText("$", TypifiedTextType.Text),
            ColumnNamesMode = ParseJsonColumnNamesMode.PropertyName,
        };

        var result = ImportHelpers.ExecuteJsonImport(Context(import), import);

        // Columns are matched by their ends: the path separator in their names is a hidden string.
        Assert.Equal(new[] { Cell.NewText("apple"), Cell.NewText("pear") }, Column(result.Fields.Single(f => f.Name.EndsWith("name"))));
        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(5m) }, Column(result.Fields.Single(f => f.Name.EndsWith("qty"))));
    }

    [Fact]
    public void Excel_import_reads_the_named_sheet_of_an_xls_workbook()
    {
        using var book = new ExcelImportTests();
        var import = new ImportExcelAction(book.WriteXls()) { WorksheetNames = new StringCollection { "Data" } };

        var result = ImportHelpers.ExecuteExcelImport(Context(import), import);

        Assert.Equal(new[] { "name", "qty" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(5.5m) }, Column(result.Fields[1]));
    }

    [Fact]
    public void Spss_import_reads_a_system_file_with_its_value_labels()
    {
        string path = Path.Combine(_folder, "answers.sav");
        File.WriteAllBytes(path, SpssImportDriverTests.LabelledFile());
        var import = new ImportSpssAction(path) { UseValueLabels = true };

        var result = ImportHelpers.ExecuteSpssImport(Context(import), import);

        Assert.Equal(new[] { "Answer", "BirthDate" }, result.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(new[] { Cell.NewText("Yes"), Cell.NewNumber(3m) }, Column(result.Fields[0]));
    }

    // Import dataset (the engine's own file format) from a file: the table the file holds, through the dispatch.
    [Fact]
    public void Import_dataset_reads_the_table_of_a_dataset_file()
    {
        string path = Path.Combine(_folder, "shops.dset");
        var written = new Dataset(new[] { new Field("Shop", new UncompressedColumn(new[] { Cell.NewText("a"), Cell.NewText("b") })), new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(1.5m), Cell.Nothing })) });
        new Morph.DataDrivers.Hibc.DatasetExportDriver(written).ExportToFile(path, FileExistsOptionWithRename.Overwrite, CancellationToken.None);
        var import = new ImportDatasetAction();
        import.InputFileDefinition = new InputFileDefinition(import, path);

        var result = DispatchedRunnerTests.Dispatch(import, Context(import));

        Assert.Equal(new[] { "Shop", "Amount" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b") }, Column(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(1.5m), Cell.Nothing }, Column(result.Fields[1]));
    }

    // Export dataset to a file: the run writes the input table in the engine's own format, which Import dataset reads
    // back (both through the dispatch).
    [Fact]
    public void Export_dataset_writes_the_input_table_to_a_dataset_file()
    {
        string path = Path.Combine(_folder, "shops");
        var export = new ExportDatasetAction { FileName = new TypifiedPath(path, TypifiedPathType.Path) };
        var config = new RunSessionConfig(new Morph.CSContracts.DataConnectors.DataConnectorCollection(), null, EngineClient.NewDesktop(new RunEnv(null)), null, null, null);
        var context = new EvaluationContext(Context(export).Model, config, CancellationToken.None, null, "test");
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Shop", new UncompressedColumn(new[] { Cell.NewText("a"), Cell.NewText("b") })), new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(1.5m), Cell.Nothing })) }) };

        var exported = DispatchedRunnerTests.Dispatch(export, context);
        var import = new ImportDatasetAction();
        import.InputFileDefinition = new InputFileDefinition(import, path + ".sh");
        var result = DispatchedRunnerTests.Dispatch(import, Context(import));

        Assert.Equal(new[] { "Shop", "Amount" }, exported.Fields.Select(f => f.Name));
        Assert.Equal(new[] { "Shop", "Amount" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b") }, Column(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(1.5m), Cell.Nothing }, Column(result.Fields[1]));
    }
}
