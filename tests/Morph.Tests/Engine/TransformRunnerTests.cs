using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;
using static Morph.Tests.Engine.DispatchedRunnerTests;

namespace Morph.Tests.Engine;

// Transform steps brought back into the engine's dispatch, each run through the dispatch step on a small
// input table.
public class TransformRunnerTests
{
    // Create buckets: each number falls into its width-wide range from the bottom to the top threshold; a number at
    // or above the top (lower boundary inclusive) goes to the top bucket, which has no upper bound.
    [Fact]
    public void Create_buckets_gives_each_number_the_bounds_of_its_bucket()
    {
        var buckets = new CreateBucketsAction
        {
            ColumnName = "Amount", BucketColumnName = "Bucket", AddColumnsWithLowerUpperBoundaries = true,
            BottomThreshold = new TypifiedNumber(0), BucketWidth = new TypifiedNumber(5), UpperThreshold = new TypifiedNumber(10),
        };

        var result = Dispatch(buckets, Place(buckets, Column("Amount", Cell.NewNumber(1m), Cell.NewNumber(7m), Cell.NewNumber(12m))));

        Assert.Equal(4, result.Fields.Length);
        Assert.Equal("Bucket", result.Fields[1].Name);
        Assert.Equal(new[] { Cell.NewNumber(0m), Cell.NewNumber(5m), Cell.NewNumber(10m) }, Cells(result.Fields[2]));
        Assert.Equal(new[] { Cell.NewNumber(5m), Cell.NewNumber(10m), Cell.Nothing }, Cells(result.Fields[3]));
    }

    // Statistical aggregation by groups: one row per group, its group column first, then the chosen statistics of
    // the column in the order median ... variance.
    [Fact]
    public void Statistical_aggregation_gives_the_median_and_population_variance_of_each_group()
    {
        var statistics = new StatisticalAggregationAction { ColumnName = "Amount", Median = true, Variance = true, SamplingType = StatisticalSamplingType.Population };
        statistics.GroupColumns.Add("Shop");
        var shop = Column("Shop", Cell.NewText("a"), Cell.NewText("a"), Cell.NewText("b"));
        var amount = Column("Amount", Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(10m));

        var result = Dispatch(statistics, Place(statistics, shop, amount));

        Assert.Equal(3, result.Fields.Length);
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b") }, Cells(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(2m), Cell.NewNumber(10m) }, Cells(result.Fields[1]));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(0m) }, Cells(result.Fields[2]));
    }

    // Sample variance over a constant column by groups: each group counts its own rows, so a one-row group has too
    // few values (an error cell) instead of the variance 0 of the whole column's three rows.
    [Fact]
    public void Statistical_aggregation_of_a_constant_column_counts_the_rows_of_each_group()
    {
        var statistics = new StatisticalAggregationAction { ColumnName = "Amount", Variance = true, SamplingType = StatisticalSamplingType.Sample };
        statistics.GroupColumns.Add("Shop");
        var shop = Column("Shop", Cell.NewText("a"), Cell.NewText("a"), Cell.NewText("b"));
        var amount = new Field("Amount", new ConstantColumn(3, Cell.NewNumber(5m)));

        var result = Dispatch(statistics, Place(statistics, shop, amount));

        Assert.Equal(Cell.NewNumber(0m), result.Fields[1][0]);
        Assert.True(result.Fields[1][1].IsError);
    }

    // Exclusive percentile (Excel's PERCENTILE.EXC): the rank p * (count + 1) - 1 runs from 0, the smallest value,
    // to count - 1; 20 percent of four values is rank 0, and 90 percent (rank 3.5) is past the largest.
    [Fact]
    public void Exclusive_percentile_takes_ranks_from_the_smallest_to_the_largest_value()
    {
        var amount = Column("Amount", Cell.NewNumber(4m), Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m));
        Cell PercentileOf(int threshold)
        {
            var statistics = new StatisticalAggregationAction { ColumnName = "Amount", Percentile = true, PercentileThreshold = new TypifiedNumber(threshold), PercentileMode = PercentileMode.Exclusive };
            var result = Dispatch(statistics, Place(statistics, amount));
            return result.Fields[result.Fields.Length - 1][0];
        }

        Assert.Equal(Cell.NewNumber(1m), PercentileOf(20));
        Assert.True(PercentileOf(90).IsError);
    }

    // Compare tables: a row per column found in one table only, then per shared column the values each table has and
    // the other not (counts), the measures of its profile that differ (here the largest
    // number) and the first row where the two differ, with the first table's value on the left.
    [Fact]
    public void Compare_tables_lists_the_columns_values_bounds_and_first_row_that_differ()
    {
        var compare = new CompareTablesAction();
        var context = Place(compare, Column("A", Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m)), Column("B", Cell.NewText("x"), Cell.NewText("y"), Cell.NewText("z")));
        compare.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { Column("A", Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(5m)), Column("C", Cell.NewText("x"), Cell.NewText("y"), Cell.NewText("z")) }),
        };

        var result = Dispatch(compare, context);

        Assert.Equal(new[] { "B", "C", "A", "A", "A", "A" }, Array.ConvertAll(Cells(result.Fields[1]), c => c.ToString()));
        Assert.Equal(new[] { Cell.Nothing, Cell.Nothing, Cell.NewNumber(0m), Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(3m) }, Cells(result.Fields[2]));
        Assert.Equal(new[] { Cell.Nothing, Cell.Nothing, Cell.NewNumber(1m), Cell.NewNumber(0m), Cell.NewNumber(5m), Cell.NewNumber(5m) }, Cells(result.Fields[3]));
        Assert.Equal(Cell.NewText(nameof(ColumnProfile.MaxNumber)), result.Fields[0][4]);
    }
}
