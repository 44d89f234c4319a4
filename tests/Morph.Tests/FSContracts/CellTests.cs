using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.FSContracts;

public class CellTests
{
    // Cells order by case (Error, Nothing, Boolean, Text, Number), then by item; text is ordinal.
    [Fact]
    public void Cells_sort_by_case_then_by_item()
    {
        var cells = new[]
        {
            Cell.NewNumber(2m), Cell.NewText("b"), Cell.Nothing, Cell.NewError("e"),
            Cell.NewBoolean(true), Cell.NewText("B"), Cell.NewNumber(1.5m), Cell.NewBoolean(false),
        };
        System.Array.Sort(cells);
        var expected = new[]
        {
            Cell.NewError("e"), Cell.Nothing, Cell.NewBoolean(false), Cell.NewBoolean(true),
            Cell.NewText("B"), Cell.NewText("b"), Cell.NewNumber(1.5m), Cell.NewNumber(2m),
        };
        Assert.Equal(expected, cells);
        Assert.True(Cell.NewText("1").CompareTo(Cell.NewNumber(0m)) < 0);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, System.Array.ConvertAll(expected[..2].Concat(expected[3..5]).Concat(expected[7..]).ToArray(), c => c.Tag));
    }

    // The shared comparer set up by the first commit's CellComparerSetup keys 1.0 and 1.00 alike,
    // and keeps a number and its text apart.
    [Fact]
    public void Shared_comparer_keys_equal_numbers_of_any_scale_together()
    {
        var keys = new HashSet<Cell>(CellEqualityComparer.Instance) { Cell.NewNumber(1.00m) };
        Assert.Contains(Cell.NewNumber(1.0m), keys);
        Assert.DoesNotContain(Cell.NewText("1"), keys);
        Assert.Equal(1, CellEqualityComparer.InitFlag);
    }

    [Fact]
    public void ParseNew_reads_numbers_with_the_given_separator_and_keeps_other_text()
    {
        var invariant = CultureInfo.InvariantCulture;
        Assert.Equal(Cell.NewNumber(1.5m), Cell.ParseNew("1,5", invariant, ','));
        Assert.Equal(Cell.NewNumber(-3.25m), Cell.ParseNew("-3.25", invariant, '.'));
        Assert.Equal(Cell.NewText("1,5"), Cell.ParseNew("1,5", invariant, '.'));
        Assert.Equal(Cell.NewText("abc"), Cell.ParseNew("abc", invariant, '.'));
        Assert.Same(Cell.Nothing, Cell.ParseNew("", invariant, '.'));
        Assert.Equal("1.50", Cell.NewNumber(1.50m).Content);
        Assert.False(Cell.IsSignificant(Cell.NewText("  ")));
        Assert.True(Cell.IsSignificant(Cell.NewError("x")));
    }
}
