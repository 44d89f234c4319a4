using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

public class SearchFilterTests
{
    // Fewer distinct values than rows, so the filter tests the vocabulary entries, as the engine does
    // for repeated values.
    private static readonly Dataset Input = new Dataset(new[]
    {
        new Field("Fruit", Compression.compressCells(CancellationToken.None, new[]
        {
            Cell.NewText("Apple"), Cell.NewText("apple pie"), Cell.NewText("Banana"),
            Cell.NewText("Apple"), Cell.NewText("Cherry"), Cell.NewText("Banana"),
        })),
        new Field("Row", new UncompressedColumn(Enumerable.Range(1, 6).Select(i => Cell.NewNumber(i)).ToArray())),
    });

    private static decimal[] Rows(Field[] fields)
    {
        var row = new Dataset(fields).GetField("Row");
        return Enumerable.Range(0, row.Length).Select(i => ((Cell.Number)row[i]).Item).ToArray();
    }

    [Fact]
    public void RunWith_keeps_the_rows_that_contain_the_text_ignoring_case()
    {
        var result = SearchFilter.RunWith("Fruit", "APPLE", false, SearchType.Contains, false, CancellationToken.None, Input);

        Assert.Equal(new[] { 1m, 2m, 4m }, Rows(result));
    }

    [Fact]
    public void RunWith_removes_the_case_sensitive_matches_when_asked()
    {
        // "apple pie" does not start with "Apple" when case counts, so it stays.
        var result = SearchFilter.RunWith("Fruit", "Apple", true, SearchType.StartsWith, true, CancellationToken.None, Input);

        Assert.Equal(new[] { 2m, 3m, 5m, 6m }, Rows(result));
    }
}
