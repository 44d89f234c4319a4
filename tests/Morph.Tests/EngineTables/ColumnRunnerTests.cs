using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.Json;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The split, anonymize/hash and JSON column runners, called as the dispatch calls them.
/// </summary>
public class ColumnRunnerTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(new Model(new Project().StartModule), null, CancellationToken.None, null, "test");

    private static ActionMetaDataset Input(params Field[] fields) => new ActionMetaDataset(null) { Dataset = new Dataset(fields) };

    private static Cell[] Column(Field[] fields, int index)
    {
        var dataset = new Dataset(fields);
        return Enumerable.Range(0, dataset.Length).Select(i => fields[index][i]).ToArray();
    }

    private static Cell[] Numbers(params decimal[] values) => values.Select(Cell.NewNumber).ToArray();

    [Fact]
    public void Split_delimited_text_puts_the_parts_in_place_of_the_source_column()
    {
        var action = new SplitDelimitedTextAction { ColumnName = "A", Separator = new TextSeparator(TextSeparatorType.Comma) };
        action.SplitColumnNames = new StringCollection { "P", "Q" };
        action.FirstInput = Input(
            new Field("Id", Compressed(new[] { Cell.NewText("i"), Cell.NewText("j") })),
            new Field("A", Compressed(new[] { Cell.NewText("x,y"), Cell.NewText("z") })));

        var fields = SplitActionFields.GetDelimitedSplitFields(NewContext(), action);

        Assert.Equal(new[] { "Id", "P", "Q" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("x"), Cell.NewText("z") }, Column(fields, 1));
        Assert.Equal(new[] { Cell.NewText("y"), Cell.Nothing }, Column(fields, 2));
    }

    // "Always as text": the fixed-width parts of a column that look like numbers stay the text they are.
    [Fact]
    public void Split_fixed_width_text_always_as_text_keeps_the_numbers_as_text()
    {
        var action = new SplitFixedWidthTextAction { ColumnName = "A", NumericValuesTreatmentOption = NumericValuesTreatmentOption.AlwaysAsText };
        action.Columns.Add(new FixedWidthColumn { Name = "P", Width = 2 });
        action.Columns.Add(new FixedWidthColumn { Name = "Q", Width = 3 });
        action.FirstInput = Input(new Field("A", Compressed(new[] { Cell.NewText("ab012"), Cell.NewText("cd034") })));

        var fields = SplitActionFields.GetFixedWidthSplitFields(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("012"), Cell.NewText("034") }, Column(fields, fields.ToList().FindIndex(f => f.Name == "Q")));
    }

    [Fact]
    public void Anonymize_hash_gives_equal_rows_equal_hashes_and_places_the_column_leftmost()
    {
        var action = new AnonymizeHashAction { NewColumnName = "H", Position = new ColumnPositionRule(ColumnPosition.Leftmost, null, null) };
        action.ColumnNames = new StringCollection { "K", "V" };
        action.FirstInput = Input(
            new Field("K", Compressed(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a"), Cell.Nothing })),
            new Field("V", Compressed(new[] { Cell.NewNumber(2.50m), Cell.NewNumber(1m), Cell.NewNumber(2.5m), Cell.Nothing })));

        var fields = CellHashing.ExecuteAnonymizeHash(NewContext(), action).Fields;

        Assert.Equal(new[] { "H", "K", "V" }, fields.Select(f => f.Name));
        var hashes = Column(fields, 0);
        Assert.Equal(hashes[0], hashes[2]);
        Assert.NotEqual(hashes[0], hashes[1]);
        // A row of empty cells stays empty unless empty values are to be hashed.
        Assert.Equal(Cell.Nothing, hashes[3]);
    }

    [Fact]
    public void Anonymize_hash_after_a_missing_column_fails_naming_it()
    {
        var action = new AnonymizeHashAction { NewColumnName = "H", Position = new ColumnPositionRule(ColumnPosition.AfterColumn, null, "Nope") };
        action.ColumnNames = new StringCollection { "K" };
        action.FirstInput = Input(new Field("K", Compressed(new[] { Cell.NewText("a") })));

        var error = Assert.ThrowsAny<System.Exception>(() => CellHashing.ExecuteAnonymizeHash(NewContext(), action));

        Assert.Contains("Nope", error.Message);
    }

    [Fact]
    public void Extract_json_properties_puts_the_new_columns_leftmost_or_rightmost_as_asked()
    {
        Field[] Extract(ColumnPosition position)
        {
            var action = new ExtractJsonPropertiesAction { ColumnName = "J", ColumnNamesMode = ExtractJsonColumnNamesMode.Explicit, InsertPosition = new ColumnPositionRule(position, null, null) };
            action.ColumnNames.Add("d", "D");
            action.FirstInput = Input(
                new Field("Id", Compressed(new[] { Cell.NewText("i") })),
                new Field("J", Compressed(new[] { Cell.NewText("{\"d\":\"x\"}") })));
            return Morph.Engine.TextParser.ExtractJsonProperties(NewContext(), action);
        }

        Assert.Equal(new[] { "D", "Id" }, Extract(ColumnPosition.Leftmost).Select(f => f.Name));
        Assert.Equal(new[] { "Id", "D" }, Extract(ColumnPosition.Rightmost).Select(f => f.Name));
    }

    [Fact]
    public void Modify_json_renames_the_node_under_each_array_item_to_the_name_in_another_column()
    {
        var action = new ModifyJsonAction { ColumnName = "J", CommandType = ModifyJsonCommandType.RenameNode };
        action.CommandRenameNode.JsonPath = "$.a[].x";
        action.CommandRenameNode.NewName = new TypifiedText("N", TypifiedTextType.Column);
        action.FirstInput = Input(
            new Field("J", Compressed(new[] { Cell.NewText("{\"a\":[{\"x\":1},{\"x\":2}]}"), Cell.NewText("{\"a\":[]}") })),
            new Field("N", Compressed(new[] { Cell.NewText("y"), Cell.NewText("z") })));

        var fields = TextParser.ModifyJson(NewContext(), action);

        var json = Column(fields, 0).Select(c => c.Content.Replace(" ", "").Replace("\n", "").Replace("\r", ""));
        Assert.Equal(new[] { "{\"a\":[{\"y\":1},{\"y\":2}]}", "{\"a\":[]}" }, json);
    }

    [Fact]
    public void Split_json_array_gives_a_row_per_item_and_keeps_a_row_with_an_empty_array()
    {
        var action = new SplitJsonArrayAction { ColumnName = "J" };
        action.FirstInput = Input(
            new Field("Id", Compressed(new[] { Cell.NewText("i"), Cell.NewText("j") })),
            new Field("J", Compressed(new[] { Cell.NewText("[1,\"a\"]"), Cell.NewText("[]") })));

        var fields = TextParser.SplitJsonArray(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("i"), Cell.NewText("i"), Cell.NewText("j") }, Column(fields, 0));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewText("a"), Cell.Nothing }, Column(fields, 1));
    }

    [Fact]
    public void Construct_json_makes_an_array_per_column_for_each_group_leaving_out_empty_values()
    {
        var action = new ConstructJsonAction { Mode = ConstructJsonMode.ArrayPerColumn, GroupByColumns = true, ExcludeNullsFromArrays = true };
        action.GroupColumns.Add("G");
        action.FirstInput = Input(
            new Field("G", Compressed(new[] { Cell.NewText("x"), Cell.NewText("x"), Cell.NewText("y") })),
            new Field("N", Compressed(new[] { Cell.NewNumber(1m), Cell.Nothing, Cell.NewNumber(3m) })));

        var fields = TextParser.ConstructJson(NewContext(), action);

        Assert.Equal(new[] { "G", "N" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("x"), Cell.NewText("y") }, Column(fields, 0));
        Assert.Equal(new[] { Cell.NewText("[1]"), Cell.NewText("[3]") }, Column(fields, 1));
    }

    [Fact]
    public void Construct_json_preview_of_a_table_of_fewer_rows_than_the_preview_takes_all_its_rows()
    {
        var input = new Dataset(new[] { new Field("N", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) })) });
        var driver = new JsonConstructDriver(input, CancellationToken.None) { Mode = ConstructJsonMode.ArrayPerColumn };

        var (full, _) = driver.Preview();

        Assert.Equal(Cell.NewText("[1,2]"), full.Fields[0][0]);
    }

    // Make date/time columns adds the chosen parts of each date (an OLE serial) after the input's columns.
    [Fact]
    public void Make_date_time_columns_adds_the_year_quarter_and_month_of_each_date_after_the_input()
    {
        var action = new MakeDateTimeColumnsAction { ColumnName = "Date", Year = true, Quarter = true, Month = true };
        action.FirstInput = Input(new Field("Date", Compressed(Numbers(43905m, 44502m))));

        var fields = Morph.Tests.Engine.DispatchedRunnerTests.Dispatch(action, NewContext()).Fields;

        Assert.Equal(4, fields.Length);
        Assert.Equal("2020 Q1 Mar|2021 Q4 Nov", string.Join("|", Enumerable.Range(0, 2).Select(r => string.Join(" ", fields.Skip(1).Select(f => f[r].ToString())))));
    }
}
