using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// The database editors' mapping grid (010 Views.MappingGrid.AutoMatchColumns) pairs the dataset's columns with the
// table's columns it has read: each name both lists hold is paired with itself, in the dataset's order, compared as
// written; names of one side only stay unpaired.
public class MatchingColumnNamesTests
{
    [Fact]
    public void Names_both_lists_hold_pair_with_themselves_in_the_first_order()
    {
        var pairs = MorphUtil.InitializeMatchingColumns(new List<string> { "Id", "Name", "city", "Total" },
                                                        new List<string> { "Total", "City", "Id", "Extra" });

        Assert.Equal(new[] { "Id", "Total" }, pairs.Names1);
        Assert.Equal(new[] { "Id", "Total" }, pairs.Names2);
    }
}
