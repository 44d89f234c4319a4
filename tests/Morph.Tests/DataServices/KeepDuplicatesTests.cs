using System.Linq;
using System.Threading;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.DataServices;

public class KeepDuplicatesTests
{
    // 257 distinct values and Nothing: the packed indexes are 9 bits wide. Values 0..127 occur twice
    // (rows 0..127 and 257..384), the rest once; two columns take the hash-grouping path.
    [Fact]
    public void Keeps_the_rows_whose_values_repeat_and_deduplicate_keeps_one_of_each()
    {
        var a = Enumerable.Range(0, 385).Select(i => Cell.NewText("a" + i % 257)).ToArray();
        var b = Enumerable.Range(0, 385).Select(i => i == 3 ? Cell.Nothing : Cell.NewText("b")).ToArray();
        var dataset = new Dataset(new[]
        {
            new Field("A", Compression.compressCells(CancellationToken.None, a)),
            new Field("B", Compression.compressCells(CancellationToken.None, b)),
        });

        var kept = KeepDuplicates.execute(CancellationToken.None, KeepDuplicateFields.All, dataset);
        var unique = Deduplicate.AllColumns(CancellationToken.None, dataset);

        var expected = Enumerable.Range(0, 128).Where(i => i != 3).SelectMany(i => new[] { Cell.NewText("a" + i), Cell.NewText("a" + i) });
        Assert.Equal(expected.OrderBy(c => c.ToString()), Enumerable.Range(0, kept[0].Length).Select(i => kept[0][i]).OrderBy(c => c.ToString()));
        Assert.Equal(258, unique[0].Length);
    }
}
