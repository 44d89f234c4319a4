using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.FSContracts;

public class DatasetTests
{
    private static Dataset Sample() => new Dataset(new[]
    {
        new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(2m) })),
        new Field("Name", new UncompressedColumn(new[] { Cell.NewText("a"), Cell.Nothing, Cell.NewError("bad") })),
        new Field("Flag", new ConstantColumn(3, Cell.NewBoolean(true))),
    });

    // The profile counts each case, is computed once and kept on the column.
    [Fact]
    public void Profile_counts_the_cases_and_is_kept_on_the_column()
    {
        Dataset dataset = Sample();
        ColumnProfile id = dataset.GetField("Id").GetProfile(CancellationToken.None);
        Assert.Equal(3, id.NumCount);
        Assert.Equal(2, id.UniqueCount);
        Assert.False(id.IsUnique);
        Assert.Equal(5m, id.NumSum);
        Assert.Equal(2, id.MaxCount);
        ColumnProfile name = dataset.GetProfile("Name", CancellationToken.None).Value;
        Assert.Equal((1, 1, 1), (name.TextCount, name.NullCount, name.ErrorCount));
        Assert.Null(name.NumAvg);
        Assert.Same(id, dataset.GetField("Id").GetProfile(CancellationToken.None));
    }

    // Entries of 5 bits cross the 64-bit word boundary at index 12.
    [Fact]
    public void Packed_vectors_read_back_across_word_boundaries()
    {
        var values = new int[30];
        for (int i = 0; i < values.Length; i++) values[i] = (i * 7) % 20;
        CompressedBitArray vector = ColumnVector.fromArray(true, 19, values);
        Assert.Equal(5, vector.BitWidth);
        for (int i = 0; i < values.Length; i++) Assert.Equal(values[i], vector[i]);
        Assert.Equal(values[12], CompressedBitArray.item(12, vector));
        Assert.Equal(1, ColumnVector.fromArray(false, 19, new[] { 0, 1, 1 }).BitWidth);
    }
}
