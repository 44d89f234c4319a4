using System.Collections.Generic;
using System.Windows;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

/// <summary>
/// The drop handlers OnDrop runs: dragged header columns (a list of this grid's columns) are handed to the
/// columns-reordered callback, dragged rows (a TableSelection of this grid) to the rows-dropped callback, each with
/// the index after which they go (-1: before the first). Each handler ignores data that is not its own.
/// </summary>
internal sealed partial class VirtualGrid
{
    private void HandleColumnDrop(ref DropPayload payload)
    {
        DragEventArgs e = payload.DropArgs;
        if (!GetAllowRowSelect() || !(e.Data.GetData(typeof(List<DataGridColumn>)) is List<DataGridColumn> dropped) || dropped.Count == 0 || dropped[0].DataGrid != host)
        {
            return;
        }

        e.Handled = true;
        HideColumnAdorner();
        Point point = e.GetPosition(this);
        int target = GetColumnAt(point.X + HorizontalOffset, true);
        if (target == -1)
        {
            return;
        }

        bool after = point.X > GetColumnOffset(target) - HorizontalOffset + columns[target].DisplayWidth / 2;
        GetOnColumnsReordered()?.Invoke(dropped, after ? target : target - 1);
    }

    private void HandleRowDrop(ref DropPayload payload)
    {
        DragEventArgs e = payload.DropArgs;
        if (!GetAllowResize() || !(e.Data.GetData(typeof(TableSelection)) is TableSelection dropped) || dropped.GetTable() != host)
        {
            return;
        }

        e.Handled = true;
        HideRowAdorner();
        Point point = e.GetPosition(this);
        int target = GetRowAt(point.X, point.Y);
        if (target < 0 || GetScrollToColumn() == 0)
        {
            return;
        }

        if (target > GetScrollToColumn() - 1)
        {
            target = GetScrollToColumn() - 1;
        }

        bool after = point.Y > GetRowOffset(target) - VerticalOffset + GetRowHeight() / 2;
        GetOnRowsDropped()?.Invoke(dropped, after ? target : target - 1);
    }
}
