using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// Distribute total without grouping: the one total of the totals table (second input) is spread
/// over the weights column of the first input in proportion to each weight. No dispatch line names
/// a runner for the action, so the test goes through the engine's own two steps (read the inputs,
/// distribute).
/// </summary>
public class DistributeTotalTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static ActionMetaDataset Input(params Field[] fields) => new ActionMetaDataset(null) { Dataset = new Dataset(fields) };

    private static Cell[] Numbers(params decimal[] values) => values.Select(Cell.NewNumber).ToArray();

    [Fact]
    public void The_total_is_spread_in_proportion_to_the_weights_and_text_weights_get_nothing()
    {
        var action = new DistributeTotalAction { TotalsColumnName = "Total", WeightsColumnName = "Weight" };
        action.FirstInput = Input(new Field("Weight", Compressed(new[] { Cell.NewNumber(1m), Cell.NewText("n/a"), Cell.NewNumber(3m) })));
        action.SecondInput = Input(new Field("Total", Compressed(Numbers(100m))));

        var info = DistributeTotal.GetDistributeOneInfo(action);
        Assert.True(info.IsOk);
        var column = DistributeTotal.DistributeOne(CancellationToken.None, info.ResultValue);

        Assert.True(column.IsOk);
        Assert.Equal(new[] { Cell.NewNumber(25m), Cell.Nothing, Cell.NewNumber(75m) },
            Enumerable.Range(0, column.ResultValue.Length).Select(i => column.ResultValue.GetItem(i)).ToArray());
    }
}
