using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The interval merge runner, called as the dispatch calls it: each main row takes the listed
/// columns of every lookup row whose [lower, upper) interval holds its value.
/// </summary>
public class IntervalMergeTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static ActionMetaDataset Input(params Field[] fields) => new ActionMetaDataset(null) { Dataset = new Dataset(fields) };

    private static Cell[] Numbers(params decimal[] values) => values.Select(Cell.NewNumber).ToArray();

    private static Cell[] Texts(params string[] values) => values.Select(Cell.NewText).ToArray();

    private static Cell[] Column(Field[] fields, string name)
    {
        var result = new Dataset(fields);
        var field = result.GetField(name);
        return Enumerable.Range(0, result.Length).Select(i => field[i]).ToArray();
    }

    private static IntervalMergeAction NewAction()
    {
        var action = new IntervalMergeAction
        {
            MatchColumnName = "Amount",
            LowerBoundaryColumnName = "From",
            UpperBoundaryColumnName = "To",
        };
        action.Columns.Add("Band");
        return action;
    }

    [Fact]
    public void Each_row_takes_the_band_whose_half_open_interval_holds_it()
    {
        var action = NewAction();
        action.FirstInput = Input(new Field("Amount", Compressed(Numbers(5m, 10m, 25m))));
        action.SecondInput = Input(
            new Field("From", Compressed(Numbers(0m, 10m))),
            new Field("To", Compressed(Numbers(10m, 20m))),
            new Field("Band", Compressed(Texts("low", "mid"))));

        var fields = IntervalMerge.intervalMerge(NewContext(), action);

        Assert.Equal(new[] { "Amount", "Band" }, fields.Select(f => f.Name));
        Assert.Equal(Numbers(5m, 10m, 25m), Column(fields, "Amount"));
        // 10 is the upper bound of "low" (excluded) and the lower bound of "mid" (included); 25
        // lies in no interval and keeps its row with an empty band.
        Assert.Equal(new[] { Cell.NewText("low"), Cell.NewText("mid"), Cell.Nothing }, Column(fields, "Band"));
    }

    [Fact]
    public void Direct_matching_conditions_limit_the_intervals_to_rows_with_the_same_key()
    {
        var action = NewAction();
        action.AddDirectMatchingConditions = true;
        action.MatchingColumns.Add(new NamePair("Region", "Area"));
        action.FirstInput = Input(
            new Field("Region", Compressed(Texts("north", "south"))),
            new Field("Amount", Compressed(Numbers(5m, 5m))));
        action.SecondInput = Input(
            new Field("Area", Compressed(Texts("south", "north"))),
            new Field("From", Compressed(Numbers(0m, 0m))),
            new Field("To", Compressed(Numbers(10m, 10m))),
            new Field("Band", Compressed(Texts("south band", "north band"))));

        var fields = IntervalMerge.intervalMerge(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("north band"), Cell.NewText("south band") }, Column(fields, "Band"));
    }

    [Fact]
    public void A_row_in_two_overlapping_intervals_is_repeated_once_per_interval()
    {
        var action = NewAction();
        action.FirstInput = Input(new Field("Amount", Compressed(Numbers(7m, 1m))));
        action.SecondInput = Input(
            new Field("From", Compressed(Numbers(0m, 5m))),
            new Field("To", Compressed(Numbers(10m, 20m))),
            new Field("Band", Compressed(Texts("wide", "upper"))));

        var fields = IntervalMerge.intervalMerge(NewContext(), action);

        Assert.Equal(Numbers(7m, 7m, 1m), Column(fields, "Amount"));
        Assert.Equal(new[] { Cell.NewText("wide"), Cell.NewText("upper"), Cell.NewText("wide") }, Column(fields, "Band"));
    }
}
