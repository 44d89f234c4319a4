using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The enumerate rows, enumerate groups and generate ids runners, called as the dispatch calls them.
/// The new columns come first.
/// </summary>
public class EnumerateRunnerTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(new Model(new Project().StartModule), null, CancellationToken.None, null, "test");

    private static ActionMetaDataset Input(params string[] keys) =>
        new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("K", Compressed(keys.Select(Cell.NewText).ToArray())) }) };

    private static Cell[] Numbers(params int[] values) => values.Select(v => Cell.NewNumber(v)).ToArray();

    private static Cell[] Column(Field[] fields, int index)
    {
        var dataset = new Dataset(fields);
        return Enumerable.Range(0, dataset.Length).Select(i => fields[index][i]).ToArray();
    }

    [Fact]
    public void Enumerate_rows_repeating_after_two_restarts_the_count_and_numbers_the_repetitions()
    {
        var action = new EnumerateRowsAction { Repeat = true, RepeatAfter = new TypifiedNumber(2), AddRepetitionCountColumn = true };
        action.FirstInput = Input("a", "b", "c", "d", "e");

        var fields = ActionColumnBuilder.BuildRowFields(NewContext(), action);

        Assert.Equal(3, fields.Length);
        Assert.Equal(Numbers(1, 2, 1, 2, 1), Column(fields, 0));
        Assert.Equal(Numbers(1, 1, 2, 2, 3), Column(fields, 1));
        Assert.Equal("K", fields[2].Name);
    }

    // Repeating after every row: each row is 1 and the repetitions count the rows.
    [Fact]
    public void Enumerate_rows_repeating_after_one_numbers_each_row_as_its_own_repetition()
    {
        var action = new EnumerateRowsAction { Repeat = true, RepeatAfter = new TypifiedNumber(1), AddRepetitionCountColumn = true };
        action.FirstInput = Input("a", "b", "c");

        var fields = ActionColumnBuilder.BuildRowFields(NewContext(), action);

        Assert.Equal(Numbers(1, 1, 1), Column(fields, 0));
        Assert.Equal(Numbers(1, 2, 3), Column(fields, 1));
    }

    // Without Repeat the action holds no RepeatAfter (it is neither set nor saved then).
    [Fact]
    public void Enumerate_rows_without_repeat_numbers_every_row()
    {
        var action = new EnumerateRowsAction();
        action.FirstInput = Input("a", "b", "c");

        var fields = ActionColumnBuilder.BuildRowFields(NewContext(), action);

        Assert.Equal(Numbers(1, 2, 3), Column(fields, 0));
    }

    [Fact]
    public void Enumerate_rows_in_groups_counts_within_each_key()
    {
        var action = new EnumerateRowsAction { EnumerateInGroups = true };
        action.GroupColumns.Add("K");
        action.FirstInput = Input("a", "b", "a", "a", "b");

        var fields = ActionColumnBuilder.BuildRowFields(NewContext(), action);

        Assert.Equal(Numbers(1, 1, 2, 3, 2), Column(fields, 0));
    }

    [Fact]
    public void Enumerate_rows_refuses_a_cycle_of_zero()
    {
        var action = new EnumerateRowsAction { Repeat = true, RepeatAfter = new TypifiedNumber(0) };
        action.FirstInput = Input("a", "b");

        Assert.ThrowsAny<Exception>(() => ActionColumnBuilder.BuildRowFields(NewContext(), action));
    }

    [Fact]
    public void Enumerate_groups_numbers_keys_in_order_of_first_appearance()
    {
        var action = new EnumerateGroupsAction();
        action.ColumnNames.Add("K");
        action.FirstInput = Input("b", "a", "b", "c");

        var fields = ActionColumnBuilder.BuildGroupFields(NewContext(), action);

        Assert.Equal(Numbers(1, 2, 1, 3), Column(fields, 0));
    }

    [Fact]
    public void Generate_uids_gives_each_row_its_own_guid()
    {
        var action = new GenerateUidsAction { FirstInput = Input("a", "b", "c") };

        var fields = ActionColumnBuilder.BuildUidFields(NewContext(), action);

        var ids = Column(fields, 0).Select(c => Guid.Parse(((Cell.Text)c).Item)).ToArray();
        Assert.Equal(3, ids.Distinct().Count());
    }
}
