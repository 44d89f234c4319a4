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

// The delimited import runner as the dispatch calls it, and an aggregate step on what it imported.
public class DelimitedImportRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-import").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ExecuteDelimitedTextImport_reads_the_file_and_an_aggregate_sums_it()
    {
        string path = Path.Combine(_folder, "sales.csv");
        File.WriteAllLines(path, new[] { "Region;Amount", "North;17", "South;5", "North;3" });
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction(path, TextSeparatorType.Semicolon);
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var imported = ImportHelpers.ExecuteDelimitedTextImport(context, import);

        var dataset = new Dataset(imported.Fields);
        Assert.Equal(new[] { "Region", "Amount" }, imported.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(3, dataset.Length);
        Assert.Equal(Cell.NewText("South"), dataset.GetField("Region")[1]);

        var aggregate = new AggregateAction(
            new AggregateColumnCollection(new[] { new AggregateColumn("Amount", Aggregation.Sum) }),
            new StringCollection("Region"));
        aggregate.FirstInput = new ActionMetaDataset(null) { Dataset = dataset };
        var totals = new Dataset(Aggregate.RunAggregate(context, aggregate).Fields);
        var byRegion = Enumerable.Range(0, totals.Length)
            .ToDictionary(i => totals.GetField("Region")[i], i => totals.GetField("Amount")[i]);
        Assert.Equal(Cell.NewNumber(20m), byRegion[Cell.NewText("North")]);
        Assert.Equal(Cell.NewNumber(5m), byRegion[Cell.NewText("South")]);
    }

    [Fact]
    public void ExecuteDelimitedTextImport_adds_a_column_for_every_value_past_the_headers()
    {
        string path = Path.Combine(_folder, "wide.csv");
        File.WriteAllLines(path, new[] { "A,B", "1,2", "3,4,5,6,7" });
        var project = new Project();
        var table = new Table("Wide");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction(path, TextSeparatorType.Comma) { AddColumnsWhenRowsHaveMoreValuesThanHeaders = true };
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var imported = ImportHelpers.ExecuteDelimitedTextImport(context, import);

        Assert.Equal(5, imported.Fields.Length);
        Assert.Equal(new[] { Cell.NewNumber(5m), Cell.NewNumber(6m), Cell.NewNumber(7m) }, imported.Fields.Skip(2).Select(f => f[1]));
    }

    // With a comma decimal and a point thousands separator, "1.234,5" is a number; a point after the decimal
    // comma makes no number (the value stays text rather than turning into 1.2345).
    [Fact]
    public void ExecuteDelimitedTextImport_reads_thousands_only_before_the_decimal_separator()
    {
        string path = Path.Combine(_folder, "amounts.csv");
        File.WriteAllLines(path, new[] { "Amount", "1.234,5", "1,234.5" });
        var project = new Project();
        var table = new Table("Amounts");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction(path, TextSeparatorType.Semicolon) { DecimalSeparator = DecimalSeparator.Comma, ThousandSeparator = ThousandSeparator.Point };
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var imported = ImportHelpers.ExecuteDelimitedTextImport(context, import);

        Assert.Equal(new[] { Cell.NewNumber(1234.5m), Cell.NewText("1,234.5") }, new[] { imported.Fields[0][0], imported.Fields[0][1] });
    }

    // "Guess type" (listed by the import editor) keeps the values as text, as the fixed-width drivers read it.
    [Fact]
    public void ExecuteDelimitedTextImport_with_guess_type_keeps_the_values_as_text()
    {
        string path = Path.Combine(_folder, "guess.csv");
        File.WriteAllLines(path, new[] { "Amount", "17" });
        var project = new Project();
        var table = new Table("Guess");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction(path, TextSeparatorType.Semicolon) { NumericValuesTreatmentOption = NumericValuesTreatmentOption.GuessType };
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var imported = ImportHelpers.ExecuteDelimitedTextImport(context, import);

        Assert.Equal(Cell.NewText("17"), imported.Fields[0][0]);
    }

    [Fact]
    public void ExecuteDelimitedTextImport_fails_when_a_file_selection_finds_no_file()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        // A selection of files (not the single-file mode) that names none is an error, not an empty import.
        var import = new ImportDelimitedTextAction(_folder, Array.Empty<string>(), TextSeparatorType.Semicolon);
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var error = Assert.Throws<Exception>(() => ImportHelpers.ExecuteDelimitedTextImport(context, import));
        Assert.Equal(StringLookup.LookupString(-1667722231), error.Message);
    }

    // A folder search imports every file of the extension, one after the other, with each row's file in a column.
    [Fact]
    public void ExecuteDelimitedTextImport_appends_the_files_a_folder_search_finds_with_their_paths()
    {
        File.WriteAllLines(Path.Combine(_folder, "north.csv"), new[] { "Amount", "17" });
        File.WriteAllLines(Path.Combine(_folder, "south.csv"), new[] { "Amount", "5", "3" });
        File.WriteAllLines(Path.Combine(_folder, "notes.txt"), new[] { "Amount", "99" });
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition.Mode = InputFileDefinitionMode.MultipleSearch;
        import.InputFileDefinition.FolderPath = new TypifiedPath(_folder, true);
        import.InputFileDefinition.SearchExtension = "*.csv";
        import.InputFileDefinition.IncludeFilePaths = true;
        table.Actions.Add(import);
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var dataset = new Dataset(ImportHelpers.ExecuteDelimitedTextImport(context, import).Fields);

        var rows = Enumerable.Range(0, dataset.Length).Select(i => (Path.GetFileName(dataset.Fields[0][i].ToString()), dataset.GetField("Amount")[i]));
        Assert.Equal(new[] { ("north.csv", Cell.NewNumber(17m)), ("south.csv", Cell.NewNumber(5m)), ("south.csv", Cell.NewNumber(3m)) }, rows.OrderBy(r => r.Item1));
    }
}
