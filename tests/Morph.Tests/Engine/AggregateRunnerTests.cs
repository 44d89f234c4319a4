using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

public class AggregateRunnerTests
{
    private static readonly Dataset Input = new Dataset(new[]
    {
        // The service groups over compressed columns, as the engine holds them.
        new Field("Region", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") })),
        new Field("Name", new UncompressedColumn(new[] { Cell.NewText("x"), Cell.NewText("y"), Cell.NewText("z") })),
        new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) })),
    });

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static T WithInput<T>(T action) where T : ActionBase
    {
        action.FirstInput = new ActionMetaDataset(null) { Dataset = Input };
        return action;
    }

    private static System.Collections.Generic.Dictionary<Cell, Cell> ByGroup(Field[] fields, string valueColumn)
    {
        var result = new Dataset(fields);
        var groups = result.GetField("Region");
        var values = result.GetField(valueColumn);
        return Enumerable.Range(0, result.Length).ToDictionary(i => groups[i], i => values[i]);
    }

    [Fact]
    public void RunAggregate_sums_each_group()
    {
        var action = WithInput(new AggregateAction(
            new AggregateColumnCollection(new[] { new AggregateColumn("Amount", Aggregation.Sum) }),
            new StringCollection("Region")));

        var result = Aggregate.RunAggregate(NewContext(), action);

        var sums = ByGroup(result.Fields, "Amount");
        Assert.Equal(2, sums.Count);
        Assert.Equal(Cell.NewNumber(4m), sums[Cell.NewText("a")]);
        Assert.Equal(Cell.NewNumber(2m), sums[Cell.NewText("b")]);
    }

    // Count takes the cells that are neither empty nor blank, Max the number cells only (AggregateFunctions).
    [Fact]
    public void RunAggregate_counts_and_takes_the_max_of_each_group()
    {
        var action = WithInput(new AggregateAction(
            new AggregateColumnCollection(new[] { new AggregateColumn("Name", Aggregation.Count), new AggregateColumn("Amount", Aggregation.Max) }),
            new StringCollection("Region")));

        var result = Aggregate.RunAggregate(NewContext(), action);

        Assert.Equal(Cell.NewNumber(2m), ByGroup(result.Fields, "Name")[Cell.NewText("a")]);
        Assert.Equal(Cell.NewNumber(3m), ByGroup(result.Fields, "Amount")[Cell.NewText("a")]);
    }

    [Fact]
    public void RunConcatenateText_joins_each_group_with_its_separator()
    {
        var column = new ConcatenateTextColumn("Name");
        column.Separator.SeparatorType = TextSeparatorType.Comma;
        var action = WithInput(new ConcatenateTextAction(new ConcatenateTextColumnCollection(new[] { column })));
        action.ConcatenateRowsSettings.GroupColumns = new StringCollection("Region");

        var result = Aggregate.RunConcatenateText(NewContext(), action);

        var joined = ByGroup(result.Fields, "Name");
        Assert.Equal(Cell.NewText("x,z"), joined[Cell.NewText("a")]);
        Assert.Equal(Cell.NewText("y"), joined[Cell.NewText("b")]);
    }

    // The group column of a table filtered down to no rows can be a constant column of no rows.
    [Fact]
    public void RunAggregate_of_no_rows_gives_as_many_group_rows_as_aggregated_rows()
    {
        var action = new AggregateAction(
            new AggregateColumnCollection(new[] { new AggregateColumn("Amount", Aggregation.Sum) }),
            new StringCollection("Region"));
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Region", new ConstantColumn(0, Cell.NewText("a"))),
                new Field("Amount", Compression.compressCells(CancellationToken.None, new Cell[0])),
            }),
        };

        var result = Aggregate.RunAggregate(NewContext(), action);

        Assert.Equal(new[] { 0, 0 }, result.Fields.Select(f => f.Length));
    }

    [Fact]
    public void RunConcatenateText_leaves_out_the_empty_values_when_asked()
    {
        var column = new ConcatenateTextColumn("Name") { IgnoreEmptyValues = true };
        column.Separator.SeparatorType = TextSeparatorType.Comma;
        var action = new ConcatenateTextAction(new ConcatenateTextColumnCollection(new[] { column }));
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Name", new UncompressedColumn(new[] { Cell.NewText("x"), Cell.Nothing, Cell.NewText("z") })) }),
        };

        var result = Aggregate.RunConcatenateText(NewContext(), action);

        Assert.Equal(Cell.NewText("x,z"), result.Fields[0][0]);
    }
}
