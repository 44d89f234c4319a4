using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

public class SlidingAggregatorTests
{
    private static readonly Field Amount =
        new Field("Amount", new UncompressedColumn(new[] { 1m, 2m, 3m, 4m }.Select(Cell.NewNumber).ToArray()));

    private static Cell[] Cells(Field field) => Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();

    [Fact]
    public void Average_of_a_window_ending_at_the_row_starts_at_the_last_row_of_the_first_window()
    {
        var result = SlidingAggregator.BuildAggregatedField(CancellationToken.None, 2, "Avg", Amount, null,
            SlidingAggregationOffset.WindowEnd, SlidingAggregation.Average);

        Assert.Equal(new[] { Cell.Nothing, Cell.NewNumber(1.5m), Cell.NewNumber(2.5m), Cell.NewNumber(3.5m) }, Cells(result));
    }

    [Fact]
    public void Sum_of_a_window_starting_at_the_row_leaves_the_last_rows_empty()
    {
        var result = SlidingAggregator.BuildAggregatedField(CancellationToken.None, 3, "Sum", Amount, null,
            SlidingAggregationOffset.WindowStart, SlidingAggregation.Sum);

        Assert.Equal(new[] { Cell.NewNumber(6m), Cell.NewNumber(9m), Cell.Nothing, Cell.Nothing }, Cells(result));
    }
}
