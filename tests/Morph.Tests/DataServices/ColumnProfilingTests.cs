using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Xunit;

namespace Morph.Tests.DataServices;

public class ColumnProfilingTests
{
    private static Field CompressedField(Cell[] vocabulary, int[] codes, bool hasNothing, bool exact)
    {
        var compressor = new IntCompressor(codes.Length, vocabulary.Length - 1);
        foreach (int code in codes)
            compressor.Add(code);
        var packed = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        var vector = CompressedBitArray.create(packed.Data, packed.BitWidth, packed.Count);
        return new Field("City", new CompressedColumn(vocabulary, vector, hasNothing, exact));
    }

    // 70 packed codes of a vocabulary with an empty entry: the profile counts each entry.
    [Fact]
    public void Counts_the_values_of_a_column()
    {
        Cell[] vocabulary = { Cell.Nothing, Cell.NewText("Oslo"), Cell.NewText("Rome"), Cell.NewText("Lima") };
        var codes = new int[70];
        for (int i = 0; i < codes.Length; i++)
            codes[i] = i % 10 == 0 ? 0 : i % 3 == 0 ? 2 : 1;

        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, CompressedField(vocabulary, codes, hasNothing: true, exact: true));

        Assert.Same(vocabulary, profile.Vocabulary);
        Assert.Equal(new[] { 7, 42, 21, 0 }, profile.TotalCounts);
        Assert.Equal(profile.TotalCounts, profile.UniqueCounts);
        Assert.False(profile.IsOriginalUnique);
        Assert.Null(profile.VocabularyVector);
    }

    // A vocabulary that is not exact is reported in the order its entries first occur.
    [Fact]
    public void Lists_entries_of_an_inexact_vocabulary_in_order_of_first_use()
    {
        Cell[] vocabulary = { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) };

        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, CompressedField(vocabulary, new[] { 2, 0, 2 }, hasNothing: false, exact: false));

        Assert.Equal(new[] { 1, 0, 2 }, profile.TotalCounts);
        Assert.Equal(new[] { 2, 0 }, profile.VocabularyVector.Value);
        Assert.False(profile.IsOriginalUnique);
    }

    // A view selection (rows in view) narrows the unique counts; the totals stay.
    [Fact]
    public void Counts_only_the_rows_in_view()
    {
        Cell[] vocabulary = { Cell.Nothing, Cell.NewText("x"), Cell.NewText("y") };
        var field = CompressedField(vocabulary, new[] { 1, 2, 2, 1, 2 }, hasNothing: true, exact: true);

        var profile = FieldProfileInfoModule.create(CancellationToken.None, Microsoft.FSharp.Core.FSharpOption<int[]>.Some(new[] { 1, 2, 4 }), field);

        Assert.Equal(new[] { 0, 2, 3 }, profile.TotalCounts);
        Assert.Equal(new[] { 0, 0, 3 }, profile.UniqueCounts);
    }

    [Fact]
    public void Profiles_a_constant_column_as_one_value()
    {
        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, new Field("Flag", new ConstantColumn(4, Cell.NewBoolean(true))));

        Assert.Equal(new[] { Cell.NewBoolean(true) }, profile.Vocabulary);
        Assert.Equal(new[] { 4 }, profile.TotalCounts);
        Assert.False(profile.IsOriginalUnique);
    }
}
