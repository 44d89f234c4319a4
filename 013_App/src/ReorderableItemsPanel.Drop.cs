using System.Windows;

/// <summary>
/// Dragging an item over another shows where it would go; dropping it moves it there (written from the panel,
/// which wires these handlers to each border).
/// </summary>
internal sealed partial class ReorderableItemsPanel<T>
{
    private void OnItemDragOver(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(typeof(IconTextItem)))
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        var border = (DraggableItemBorder)sender;
        bool after = e.GetPosition(border).Y > border.ActualHeight / 2;
        ShowInsertAdorner(border, after);
        e.Effects = DragDropEffects.Move;
        e.Handled = true;
    }

    /// <summary>
    /// The dragged entry goes before or after the entry it is dropped on, as the marker showed.
    /// </summary>
    private void OnItemDrop(object sender, DragEventArgs e)
    {
        HideInsertAdorner();
        if (!e.Data.GetDataPresent(typeof(IconTextItem)))
        {
            return;
        }

        try
        {
            var dragged = (IconTextItem)e.Data.GetData(typeof(IconTextItem));
            var border = (DraggableItemBorder)sender;
            var target = (IconTextItem)border.Tag;
            int from = entries.IndexOf(dragged);
            int to = entries.IndexOf(target);
            if (from == -1 || to == -1)
            {
                return;
            }

            if (e.GetPosition(border).Y > border.ActualHeight / 2)
            {
                to++;
            }

            if (from < to)
            {
                to--;
            }

            if (from != to && TryMoveTo(dragged, to))
            {
                RefreshLayout();
                SetIsDirty(true);
            }

            e.Handled = true;
        }
        catch (System.Exception ex)
        {
            ReportError(ex, null);
        }
    }
}
