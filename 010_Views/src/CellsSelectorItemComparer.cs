/*
 * Orders cell selector items under a mode fixed at construction: by cell alone, or by usage count
 * with higher counts first and the cell as tiebreak. Null items sort before non-null ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

using Morph.Controls.CellSelectors;

sealed class CellsSelectorItemComparer : IComparer<CellsSelectorItem>
{
    readonly CellSortMode tableSortOrder;

    public CellsSelectorItemComparer(CellSortMode tableSortOrder)
    {
        this.tableSortOrder = tableSortOrder;
    }

    public int Compare(CellsSelectorItem item1, CellsSelectorItem item2)
    {
        if (item1 is null && item2 is null)
        {
            return 0;
        }
        if (item1 is null)
        {
            return -1;
        }
        if (item2 is null)
        {
            return 1;
        }

        switch (tableSortOrder)
        {
            case CellSortMode.NAME:
                return item1.Cell.CompareTo(item2.Cell);

            case CellSortMode.USAGE:
                // Counts 5 and 2 give -1, so the higher count goes first; a null count on either
                // side counts as a tie.
                var i = item1.Count is null || item2.Count is null || item1.Count == item2.Count ? 0 : item1.Count < item2.Count ? 1 : -1;
                return (i == 0) ? item1.Cell.CompareTo(item2.Cell) : i;
        }
        // Any other mode treats every pair as equal.
        return 0;
    }
}
