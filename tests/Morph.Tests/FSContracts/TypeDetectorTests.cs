using System.Linq;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.FSContracts;

public class TypeDetectorTests
{
    private static Field Column(params Cell[] cells) => new Field("C", new UncompressedColumn(cells));

    [Fact]
    public void Suggested_type_follows_the_sampled_cells()
    {
        Assert.Equal(ColumnType.Integer, TypeDetector.SuggestColumnType(Column(Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m))));
        Assert.Equal(ColumnType.Number, TypeDetector.SuggestColumnType(Column(Cell.NewNumber(1m), Cell.NewNumber(2.5m))));
        Assert.Equal(ColumnType.Date, TypeDetector.SuggestColumnType(Column(Cell.NewNumber(45000m), Cell.NewNumber(45001m))));
        Assert.Equal(ColumnType.Text, TypeDetector.SuggestColumnType(Column(Cell.NewText("a"), Cell.NewText("b"))));
    }

    // Below 80% agreement (here 1 number of 2 cells) no type wins.
    [Fact]
    public void A_column_without_a_dominant_type_is_mixed()
    {
        Assert.Equal(ColumnType.Mixed, TypeDetector.SuggestColumnType(Column(Cell.NewNumber(1m), Cell.NewText("a"))));
        Assert.Equal(ColumnType.Mixed, TypeDetector.SuggestColumnType(Column(Enumerable.Repeat(Cell.NewText("x"), 7).Concat(Enumerable.Repeat(Cell.NewNumber(1m), 3)).ToArray())));
    }
}
