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

// The delimited export runner as the dispatch calls it (the delimited import runner is not in the build yet).
public class DelimitedExportRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-export").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ExportDelimitedText_writes_the_input_and_adds_the_separator_extension()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        // No extension given: a semicolon separator gets ".csv".
        string output = Path.Combine(_folder, "totals");
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        export.Separator.SeparatorType = TextSeparatorType.Semicolon;
        table.Actions.Add(export);
        var input = new Dataset(new[]
        {
            new Field("Region", new UncompressedColumn(new[] { Cell.NewText("North"), Cell.NewText("South") })),
            new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(17m), Cell.NewNumber(5m) })),
        });
        export.FirstInput = new ActionMetaDataset(null) { Dataset = input };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        Field[] fields = ExportActions.ExportDelimitedText(context, export);

        Assert.Same(input.Fields, fields);
        string[] lines = File.ReadAllLines(output + ".csv");
        Assert.Equal(new[] { "Region;Amount", "North;17", "South;5" }, lines);
    }

    // A file name taken from the first value of a column: on a table with no rows the export fails saying the column
    // has no first value (MetaDataset.GetFirstValue), rather than reading past the end of the column.
    [Fact]
    public void ExportDelimitedText_to_the_first_value_of_a_column_of_no_rows_fails_naming_the_column()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath("Path", TypifiedPathType.FirstValue) };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Path", Compression.compressCells(CancellationToken.None, Array.Empty<Cell>())),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        var error = Assert.ThrowsAny<Exception>(() => ExportActions.ExportDelimitedText(context, export));

        Assert.Contains("has no rows, so column Path has no first value", error.Message);
    }

    // "No separator" (the fixed-width export: columns laid side by side) writes the values with nothing between them.
    [Fact]
    public void ExportDelimitedText_with_no_separator_writes_the_values_side_by_side()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "fixed.txt");
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        export.Separator.SeparatorType = TextSeparatorType.NoSeparator;
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Code ", new UncompressedColumn(new[] { Cell.NewText("AB   "), Cell.NewText("C    ") })),
            new Field("Qty", new UncompressedColumn(new[] { Cell.NewNumber(17m), Cell.NewNumber(5m) })),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        ExportActions.ExportDelimitedText(context, export);

        Assert.Equal(new[] { "Code Qty", "AB   17", "C    5" }, File.ReadAllLines(output));
    }

    // A multi-character separator: a value ending in its first character ("a|" before "||") is quoted, so the
    // delimited import with the same separator reads every value back.
    [Fact]
    public void ExportDelimitedText_with_a_multi_character_separator_is_read_back_by_the_import()
    {
        var project = new Project();
        var table = new Table("Codes");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "codes.txt");
        var separator = new TextSeparator(TextSeparatorType.Custom, TextSeparator.StringToHexString("||"));
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path), Separator = separator };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Code", new UncompressedColumn(new[] { Cell.NewText("a|"), Cell.NewText("|") })),
            new Field("Next", new UncompressedColumn(new[] { Cell.NewText("|b"), Cell.NewText("c") })),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
        ExportActions.ExportDelimitedText(context, export);

        var import = new ImportDelimitedTextAction(output, TextSeparatorType.Custom) { Separator = separator };
        table.Actions.Add(import);
        var read = new Dataset(ImportHelpers.ExecuteDelimitedTextImport(context, import).Fields);

        Assert.Equal(new[] { "a|", "|b", "|", "c" }, new[] { read.RefCell(0, 0), read.RefCell(1, 0), read.RefCell(0, 1), read.RefCell(1, 1) }.Select(c => c.Content));
    }

    // The plain-text export (its sibling in the dispatch) writes one column, its header and its format.
    [Fact]
    public void ExportPlainText_writes_the_column_with_its_header_and_format()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "amounts");
        var export = new ExportPlainTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path), ColumnName = "Amount",
            WriteColumnHeader = true, PreserveFormatting = true, DecimalSeparator = DecimalSeparator.Comma };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Region", new UncompressedColumn(new[] { Cell.NewText("North"), Cell.NewText("South") })),
            new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(17.5m), Cell.NewNumber(5m) }), new MetaColumn("Amount", ColumnFormat.NumberWithDecimalPoint)),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        ExportActions.ExportPlainText(context, export);

        Assert.Equal(new[] { "Amount", "17,50", "5,00" }, File.ReadAllLines(output + ".txt"));
    }

    // Appended to a file that already holds lines, the column header is not written again in the middle of the data.
    [Fact]
    public void ExportPlainText_appended_to_a_file_with_lines_writes_no_second_header()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "amounts");
        File.WriteAllLines(output + ".txt", new[] { "Amount", "3" });
        var export = new ExportPlainTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path), ColumnName = "Amount",
            WriteColumnHeader = true, ExportMode = ExportPlainTextMode.Append };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(17m), Cell.NewNumber(5m) })),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        ExportActions.ExportPlainText(context, export);

        Assert.Equal(new[] { "Amount", "3", "17", "5" }, File.ReadAllLines(output + ".txt"));
    }

    // The XML export as the dispatch runs it: each cell is written with its kind (f number, l boolean, t text, m missing).
    [Fact]
    public void ExportXml_through_the_dispatch_writes_each_cell_with_its_kind()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "sales");
        var export = new ExportXmlAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Region", new UncompressedColumn(new[] { Cell.NewText("North"), Cell.Nothing })),
            new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(17.5m), Cell.NewBoolean(true) })),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        DispatchedRunnerTests.Dispatch(export, context);

        var rows = System.Xml.Linq.XDocument.Load(output + ".xml").Root.Element("body").Elements("r");
        Assert.Equal(new[] { "t:North f:17.5", "m: l:True" },
            rows.Select(r => string.Join(" ", r.Elements("c").Select(c => c.Attribute("t").Value + ":" + c.Value))));
    }

    // With "Remove the character" the characters XML does not allow are dropped, but a character outside the basic
    // plane (a surrogate pair) is valid XML and stays in the text.
    [Fact]
    public void ExportXml_removing_prohibited_characters_keeps_characters_outside_the_basic_plane()
    {
        var project = new Project();
        var table = new Table("Notes");
        project.StartModule.Groups[0].Tables.Add(table);
        string output = Path.Combine(_folder, "notes");
        var export = new ExportXmlAction { FileName = new TypifiedPath(output, TypifiedPathType.Path),
            ProhibitedCharacterOption = ExportXmlProhibitedCharacterOption.Remove };
        table.Actions.Add(export);
        export.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("Note", new UncompressedColumn(new[] { Cell.NewText("Sunny \U0001F600") })),
        }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        DispatchedRunnerTests.Dispatch(export, context);

        var cell = System.Xml.Linq.XDocument.Load(output + ".xml").Root.Element("body").Element("r").Element("c");
        Assert.Equal("Sunny \U0001F600", cell.Value);
    }
}
