using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;
using static Morph.Tests.Engine.DispatchedRunnerTests;

namespace Morph.Tests.Engine;

// Transform steps brought back into the engine's dispatch (issue 53), each run through the dispatch step on a small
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
}
