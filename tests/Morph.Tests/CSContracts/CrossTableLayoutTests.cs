using Morph.CSContracts.CrossTables;
using Xunit;

namespace Morph.Tests.CSContracts;

// The cross table editor's drop of grid columns onto the row axis (010 ColumnDropHandler) inserts the dropped
// names into the cross table's row columns at the drop position (after the target: its index + 1).
public class CrossTableLayoutTests
{
    [Fact]
    public void Columns_dropped_before_the_last_row_column_go_before_it()
    {
        var rows = new CrossTableRowsColumnCollection();
        rows.Add("Region");
        rows.Add("Year");

        rows.InsertRange(new[] { "Product", "Channel" }, 1);

        Assert.Equal(new[] { "Region", "Product", "Channel", "Year" }, rows.Names);
    }
}
