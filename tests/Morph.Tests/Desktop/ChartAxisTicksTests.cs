using Xunit;

namespace Morph.Tests.Desktop;

// The chart's value axis (010 ChartAxis) rounds the plotted range out to whole ticks that fit the room it has.
public class ChartAxisTicksTests
{
    [Fact]
    public void The_range_is_rounded_out_to_nice_steps_within_the_tick_count()
    {
        Assert.Equal(new[] { 0m, 20m, 40m, 60m, 80m, 100m }, ChartAxis.ComputeTickValues(3m, 97m, 6));
        // Rounding 1.9..8.1 out in steps of 2.5 would need 5 ticks: the next step, 5, fits in 4.
        Assert.Equal(new[] { 0m, 5m, 10m }, ChartAxis.ComputeTickValues(1.9m, 8.1m, 4));
        // A flat range takes in zero.
        Assert.Equal(new[] { -8m, -6m, -4m, -2m, 0m }, ChartAxis.ComputeTickValues(-8m, -8m, 5));
    }
}
