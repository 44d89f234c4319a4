using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The column, table, filter and text runners of the engine, called as the dispatch calls them, on
/// one small table.
/// </summary>
public class TableRunnerTests
{
    private static Dataset NewInput() => new Dataset(new[]
    {
        new Field("Region", Compressed(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") })),
        new Field("Name", Compressed(new[] { Cell.NewText(" x\ty "), Cell.NewText("<b>y</b>"), Cell.NewText("z <i") })),
        new Field("Amount", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m) })),
        new Field("Empty", Compressed(new[] { Cell.Nothing, Cell.Nothing, Cell.Nothing })),
    });

    // The engine holds compressed columns; the runners take no other kind.
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static T WithInput<T>(T action) where T : ActionBase
    {
        action.FirstInput = new ActionMetaDataset(null) { Dataset = NewInput() };
        return action;
    }

    private static Cell[] Column(Field[] fields, string name)
    {
        var result = new Dataset(fields);
        var field = result.GetField(name);
        return Enumerable.Range(0, result.Length).Select(i => field[i]).ToArray();
    }

    [Fact]
    public void Sort_orders_the_rows_by_the_listed_column()
    {
        var action = WithInput(new SortAction(new SortColumnCollection(new[] { new SortColumn("Amount", SortOrder.Descending) })));

        var fields = SortActionMapper.ExecuteSortAction(NewContext(), action);

        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(2m), Cell.NewNumber(1m) }, Column(fields, "Amount"));
        Assert.Equal(new[] { Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("a") }, Column(fields, "Region"));
    }

    [Fact]
    public void Column_runners_move_a_column_and_drop_the_empty_one()
    {
        var reorder = WithInput(new ReorderColumnsAction(new ColumnPositionRuleCollection(new[]
        {
            new ColumnPositionRule(ColumnPosition.Leftmost, "Amount", null),
            new ColumnPositionRule(ColumnPosition.AfterColumn, "Region", "Name"),
        })));
        var removeEmpty = WithInput(new RemoveEmptyColumnsAction { Mode = RemoveEmptyColumnsMode.Empty });

        var reordered = ColumnReorder.ReorderColumns(reorder);
        var kept = EmptyColumnChecks.FilterEmptyColumns(NewContext(), removeEmpty);

        Assert.Equal(new[] { "Amount", "Name", "Region", "Empty" }, reordered.Select(f => f.Name));
        Assert.Equal(new[] { "Region", "Name", "Amount" }, kept.Select(f => f.Name));
    }

    [Fact]
    public void Sanitize_replaces_tabs_trims_and_strips_tags()
    {
        var action = WithInput(new SanitizeAction());
        action.TabsMode = SanitizeMode.ReplaceWithSpaces;

        var fields = TextSanitizers.SanitizeFields(NewContext(), action);

        // An unclosed '<' keeps the rest of the text as it is.
        Assert.Equal(new[] { Cell.NewText("x y"), Cell.NewText("y"), Cell.NewText("z <i") }, Column(fields, "Name"));
    }

    [Fact]
    public void Add_columns_puts_a_constant_column_after_the_named_one()
    {
        var action = WithInput(new AddColumnsAction());
        action.Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Flag", "yes", TypifiedExpressionType.Constant) });
        action.InsertPosition.Position = ColumnPosition.AfterColumn;
        action.InsertPosition.AfterColumnName = "Region";

        var result = ColumnActions.ApplyAddColumns(NewContext(), action);

        Assert.Equal(new[] { "Region", "Flag", "Name", "Amount", "Empty" }, result.Fields.Select(f => f.Name));
        Assert.All(Column(result.Fields, "Flag"), cell => Assert.Equal(Cell.NewText("yes"), cell));
    }

    [Fact]
    public void Running_totals_restart_in_each_group_and_ranks_follow_the_values()
    {
        var sum = WithInput(new RunningTotalAction { NewColumnName = "Total", TargetColumnName = "Amount", Mode = RunningTotalMode.CumulativeSum, ResetInsideGroups = true });
        sum.GroupColumns.Add("Region");
        var rank = WithInput(new RunningTotalAction { NewColumnName = "Rank", TargetColumnName = "Amount", Mode = RunningTotalMode.Rank });

        var sums = ColumnRanking.AddRunningTotalField(NewContext(), sum);
        var ranks = ColumnRanking.AddRunningTotalField(NewContext(), rank);

        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(3m) }, Column(sums, "Total"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m) }, Column(ranks, "Rank"));
    }
}
