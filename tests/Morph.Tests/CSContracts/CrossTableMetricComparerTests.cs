using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Xunit;

namespace Morph.Tests.CSContracts;

// The cross table statistic comparer, as a set or a Distinct uses it (hash first, then Equals).
public sealed class CrossTableMetricComparerTests
{
    [Fact]
    public void Two_separate_but_equal_statistics_count_once()
    {
        var metrics = new[]
        {
            new CrossTableMetric("Sales") { Aggregation = PivotAggregation.Sum },
            new CrossTableMetric("Sales") { Aggregation = PivotAggregation.Sum },
        };

        Assert.Single(metrics.Distinct(new CrossTableMetricComparer()));
    }
}
