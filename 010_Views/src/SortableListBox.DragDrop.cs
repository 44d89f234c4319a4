using System.Windows;

/// <summary>
/// The drag and drop half of the sortable list: a row dragged onto another row moves there, above it when dropped on
/// the row's upper half and below it on its lower half; the drop indicator marks that edge, and the list scrolls at
/// its edges while a row is dragged over it.
/// </summary>
internal sealed partial class SortableListBox<T>
{
    private void InitialiseDragAndDropManipulations()
    {
        AllowDrop = true;
        EnableDragScrolling();
    }

    /// <summary>A drag entered the list or one of its rows: the list scrolls while the pointer stays near an edge.</summary>
    private void ToggleDropInsidicators()
    {
        BeginAutoScroll();
    }

    /// <summary>The drag left or was dropped: no indicator, no edge scrolling.</summary>
    private void ClearDropIndicators()
    {
        HideDropIndicator();
        EndAutoScroll();
    }

    private void Calculate(DragEventArgs e)
    {
        UpdateAutoScroll(e);
    }

    private static bool IsAbove(SelectableListItem bei, DragEventArgs e) => e.GetPosition(bei).Y < bei.ActualHeight / 2;

    private void bei_DragOver(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(typeof(LabeledCountItem)))
        {
            return;
        }
        SelectableListItem bei = (SelectableListItem)sender;
        // The indicator is built anew, so it follows the pointer from the upper to the lower edge of the row.
        HideDropIndicator();
        ShowDropIndicator(bei, IsAbove(bei, e));
        e.Effects = DragDropEffects.Move;
        e.Handled = true;
    }

    private void bei_Drop(object sender, DragEventArgs e)
    {
        ClearDropIndicators();
        if (!e.Data.GetDataPresent(typeof(LabeledCountItem)))
        {
            return;
        }
        e.Handled = true;
        SelectableListItem target = (SelectableListItem)sender;
        LabeledCountItem dragged = (LabeledCountItem)e.Data.GetData(typeof(LabeledCountItem));
        int from = myPIUlist.IndexOf(dragged);
        int to = myPIUlist.IndexOf((LabeledCountItem)target.Tag);
        if (from == -1 || to == -1 || from == to)
        {
            return;
        }
        if (!IsAbove(target, e))
        {
            to++;
        }
        // MoveItemTo counts positions after the entry is removed.
        if (from < to)
        {
            to--;
        }
        if (to != from && MoveItemTo(dragged, to))
        {
            RefreshPanel();
            FindListItem(dragged)?.BringIntoView();
            SetIsModified(true);
        }
    }
}
