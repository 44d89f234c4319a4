using System.Linq;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.FSContracts;

public class GapTypesTests
{
    // Count skips blank cells (Nothing and empty text) but counts whitespace text and errors.
    [Fact]
    public void Count_skips_blank_cells()
    {
        var cells = new[] { Cell.NewNumber(1m), Cell.NewText(""), Cell.Nothing, Cell.NewText(" "), Cell.NewError("e") };
        int? count = cells.Aggregate((int?)null, AggregateFunctions.Count);
        Assert.Equal(3, count);
        Assert.Null(new[] { Cell.NewText(""), Cell.Nothing }.Aggregate((int?)null, AggregateFunctions.Count));
    }
}
