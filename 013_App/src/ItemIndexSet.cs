using System.Collections.Generic;

internal sealed partial class ItemIndexSet
{
    private ScrollingGridControl _grid;
    System.Collections.Generic.SortedSet<int> _sortedList = new System.Collections.Generic.SortedSet<int>();

    public ItemIndexSet(ScrollingGridControl Grid, SortedSet<int> Values)
    {
        this.Grid = Grid;
        this.Values = Values;
    }
}
