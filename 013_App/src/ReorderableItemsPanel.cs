/*
 * A scrollable vertical list that lets the user reorder the items of an IList<T>. SetItems builds
 * one IconTextItem entry and one DraggableItemBorder for each item, and RefreshLayout places those
 * borders in the stack panel. Move-up, move-down and drag moves change entries and the item list
 * together at the same index, so the two stay aligned and the caller's list ends up in the new
 * order. Each successful button move sets the dirty flag. Drags show a single dashed insert
 * adorner and drive the auto-scroll that the base viewer provides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts.Util;

internal sealed partial class ReorderableItemsPanel<T> : DragScrollViewer
{
    private Func<T, ImageSource> imageSelector;
    private Func<T, string> textSelector;
    private bool isDirty;
    private readonly StackPanel itemsPanel;
    /// <summary>
    /// The caller's list itself; moves change it in place.
    /// </summary>
    private IList<T> items;
    /// <summary>
    /// The entry last selected by a click, kept so RefreshLayout can restore the selection after
    /// rebuilding the children.
    /// </summary>
    private IconTextItem selectedEntry;
    private readonly FastPropertyGetter propertyGetter;
    private DashedLineAdorner insertAdorner;
    /// <summary>
    /// Set when a drag enters any item border and cleared when it leaves, so a deferred hide can
    /// tell whether the drag has moved on to another item.
    /// </summary>
    private bool isDragOverItem;
    private ItemEventHandler reordered;
    private string emptyItemLabel = StringTable.Get(-1182757078);
    private string displayMemberPath = StringTable.Get(-1182743528);
    /// <summary>
    /// Kept in the same order as items: entries[i] always stands for items[i].
    /// </summary>
    private readonly List<IconTextItem> entries = new List<IconTextItem>();
    /// <summary>
    /// The borders are built once for each SetItems call and reused by every RefreshLayout, so
    /// moving an item does not recreate its control.
    /// </summary>
    private readonly Dictionary<IconTextItem, DraggableItemBorder> bordersByEntry = new Dictionary<IconTextItem, DraggableItemBorder>();

    public ReorderableItemsPanel()
    {
        Focusable = false;
        Orientation orientation = Orientation.Vertical;
        Brush background = (Brush)FindResource(StringTable.Get(-1182742828));
        itemsPanel = ControlFactory.CreateStackPanel(orientation, null, background,
            HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        Content = itemsPanel;
        CanContentScroll = false;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        StartAutoScroll();
        // The property reader for T that BuildEntries uses to read the display member from each
        // item.
        propertyGetter = new FastPropertyGetter(typeof(T));
    }

    public string GetEmptyItemLabel()
    {
        return emptyItemLabel;
    }

    public void SetEmptyItemLabel(string value)
    {
        emptyItemLabel = value;
    }

    public string GetDisplayMemberPath()
    {
        return displayMemberPath;
    }

    public void SetDisplayMemberPath(string value)
    {
        displayMemberPath = value;
    }

    public Func<T, ImageSource> GetImageSelector()
    {
        return imageSelector;
    }

    public void SetImageSelector(Func<T, ImageSource> value)
    {
        imageSelector = value;
    }

    public Func<T, string> GetTextSelector()
    {
        return textSelector;
    }

    public void SetTextSelector(Func<T, string> value)
    {
        textSelector = value;
    }

    public bool GetIsDirty()
    {
        return isDirty;
    }

    public void SetIsDirty(bool value)
    {
        isDirty = value;
    }

    /// <summary>
    /// Rebuilds entries and their borders from the current items. Each item is shown by its display
    /// member, or by the item itself when no path is set.
    /// </summary>
    private void BuildEntries()
    {
        entries.Clear();
        bordersByEntry.Clear();

        // Counts empty items so that each placeholder gets its own number: if the first and third
        // items are empty, they become placeholders 1 and 2.
        int emptyIndex = 0;
        foreach (T item in GetItems())
        {
            object displayValue = string.IsNullOrEmpty(GetDisplayMemberPath())
                ? item
                : propertyGetter.Get(item, GetDisplayMemberPath());

            IconTextItem entry;
            // A null value or a value whose text is blank becomes a numbered placeholder carrying
            // the empty-item label instead of a blank row.
            if (displayValue == null || string.IsNullOrWhiteSpace(displayValue.ToString()))
            {
                entry = new IconTextItem(++emptyIndex, GetEmptyItemLabel());
            }
            else
            {
                entry = new IconTextItem(displayValue.ToString());
            }

            if (GetImageSelector() != null)
            {
                entry.Image = GetImageSelector().Invoke(item);
            }

            if (GetTextSelector() != null)
            {
                entry.SetSubText(GetTextSelector().Invoke(item));
            }

            entries.Add(entry);

            var border = new DraggableItemBorder { Tag = entry };
            border.SetText(entry.GetText());
            border.Image = entry.Image;
            border.SetToolTip(entry.GetSubText());

            // Placeholder rows are drawn in italics with a separate resource brush so they stand
            // apart from real values.
            if (entry.GetPlaceholderIndex().HasValue)
            {
                border.SetTextForeground((Brush)FindResource(StringTable.Get(-1182741808)));
                border.SetFontStyle(FontStyles.Italic);
            }

            border.AddMouseDragHandler(OnItemMouseDrag);
            border.AddSelectedHandler(OnItemSelected);
            border.AddMoveUpHandler(OnItemMoveUp);
            border.AddMoveDownHandler(OnItemMoveDown);
            border.AddDragRequestedHandler(OnItemDragRequested);
            border.DragEnter += OnItemDragEnter;
            border.DragLeave += OnItemDragLeave;
            border.DragOver += OnItemDragOver;
            border.Drop += OnItemDrop;

            // Add throws if the same entry is added twice; Clear at the top of the method keeps
            // rebuilds from hitting this.
            bordersByEntry.Add(entry, border);
        }
    }

    /// <summary>
    /// Puts the built borders into the panel in list order, restores the selection mark and then
    /// updates the move buttons. It needs BuildEntries to have run for the current items, because
    /// it indexes entries with the item count.
    /// </summary>
    public void RefreshLayout()
    {
        itemsPanel.Children.Clear();

        if (CollectionUtil.IsListNullOrEmpty((IList)GetItems()))
        {
            return;
        }

        for (int i = 0; i <= GetItems().Count - 1; i++)
        {
            IconTextItem entry = entries[i];
            // Only the first row gets a 5-pixel top margin; the 4-pixel bottom margin spaces the
            // rows below it.
            double top = itemsPanel.Children.Count == 0 ? 5 : 0;
            DraggableItemBorder border = bordersByEntry[entry];
            border.Margin = new Thickness(5d, top, 5d, 4d);
            border.SetSelected(entry.Equals(selectedEntry));
            itemsPanel.Children.Add(border);
        }

        // Run after every child is added, because the button states depend on the final first and
        // last positions.
        UpdateMoveButtons();
    }

    /// <summary>
    /// Records the clicked entry and clears the selection mark on every other border.
    /// </summary>
    private void OnItemSelected(object sender, EventArgs e)
    {
        var border = (DraggableItemBorder)sender;
        selectedEntry = (IconTextItem)border.Tag;

        itemsPanel.Children.OfType<DraggableItemBorder>()
            .Except([border])
            .ToList()
            .ForEach(x => x.SetSelected(false));
    }

    private void OnItemMoveUp(object sender, EventArgs e)
    {
        try
        {
            var border = (DraggableItemBorder)sender;
            var entry = (IconTextItem)border.Tag;

            // MoveUp returns false for the first row, in which case the layout and dirty flag stay
            // as they are.
            if (MoveUp(entry))
            {
                RefreshLayout();

                // The border is found again by its entry after the relayout so it can be scrolled
                // into view and keep the keyboard focus on its move-up button.
                border = FindBorder(entry);
                if (border != null)
                {
                    border.BringIntoView();
                    border.FocusMoveUp();
                }

                SetIsDirty(true);
            }
        }
        catch (Exception ex)
        {
            // An exception is not thrown out of the click handler; it goes to the reordered
            // handlers as error arguments instead.
            ReportError(ex, null);
        }
    }

    private void OnItemMoveDown(object sender, EventArgs e)
    {
        try
        {
            var border = (DraggableItemBorder)sender;
            var entry = (IconTextItem)border.Tag;

            if (MoveDown(entry))
            {
                RefreshLayout();

                border = FindBorder(entry);
                if (border != null)
                {
                    border.BringIntoView();
                    border.FocusMoveDown();
                }

                SetIsDirty(true);
            }
        }
        catch (Exception ex)
        {
            ReportError(ex, null);
        }
    }

    /// <summary>
    /// Swaps the entry with the one above it in both entries and items. With [A, B, C], moving B
    /// gives [B, A, C].
    /// </summary>
    private bool MoveUp(IconTextItem entry)
    {
        int index = entries.IndexOf(entry);
        // An index of -1 (entry not found) and an index of 0 (already first) both end here.
        if (index <= 0)
        {
            return false;
        }

        entries.RemoveAt(index);
        entries.Insert(index - 1, entry);

        // The item is taken by the entry's index, which works only because entries and items share
        // one order.
        T item = GetItems()[index];
        GetItems().RemoveAt(index);
        GetItems().Insert(index - 1, item);

        return true;
    }

    private bool MoveDown(IconTextItem entry)
    {
        int index = entries.IndexOf(entry);
        // An unknown entry or the last row cannot move down; with three rows, index 2 returns
        // false.
        if (index == -1 || index == entries.Count - 1)
        {
            return false;
        }

        entries.RemoveAt(index);
        entries.Insert(index + 1, entry);

        T item = GetItems()[index];
        GetItems().RemoveAt(index);
        GetItems().Insert(index + 1, item);

        return true;
    }

    /// <summary>
    /// Moves an entry to any index in both lists. With [A, B, C], TryMoveTo(A, 2) removes A to give
    /// [B, C] and inserts it at 2 to give [B, C, A].
    /// </summary>
    public bool TryMoveTo(IconTextItem entry, int targetIndex)
    {
        int index = entries.IndexOf(entry);
        // A target past the last index is refused: with three items, any target above 2 returns
        // false.
        if (index == -1 || targetIndex > GetItems().Count - 1)
        {
            return false;
        }

        entries.RemoveAt(index);
        entries.Insert(targetIndex, entry);

        T item = GetItems()[index];
        GetItems().RemoveAt(index);
        GetItems().Insert(targetIndex, item);

        return true;
    }

    /// <summary>
    /// A row can move up unless it is first and down unless it is last, and a single row can move
    /// neither way.
    /// </summary>
    private void UpdateMoveButtons()
    {
        foreach (DraggableItemBorder border in itemsPanel.Children.OfType<DraggableItemBorder>())
        {
            bool isFirst = border == itemsPanel.Children[0];
            bool isLast = border == itemsPanel.Children[itemsPanel.Children.Count - 1];
            bool isOnly = itemsPanel.Children.Count == 1;
            bool canMoveDown = !isLast && !isOnly;
            bool canMoveUp = !isFirst && !isOnly;

            // The arguments are passed down first, then up.
            border.SetMoveButtonsEnabled(canMoveDown, canMoveUp);
        }
    }

    /// <summary>
    /// SingleOrDefault returns null when no child has this entry as its Tag.
    /// </summary>
    private DraggableItemBorder FindBorder(IconTextItem entry)
    {
        return itemsPanel.Children.OfType<DraggableItemBorder>()
            .SingleOrDefault(x => x.Tag == entry);
    }

    public IList<T> GetItems()
    {
        return items;
    }

    /// <summary>
    /// Replacing the list rebuilds every entry and border and clears the dirty flag; the panel
    /// shows the new items only after RefreshLayout.
    /// </summary>
    public void SetItems(IList<T> value)
    {
        items = value;
        BuildEntries();
        SetIsDirty(false);
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
        ResumeAutoScroll();
        base.OnDragEnter(e);
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        PauseAutoScroll();
        base.OnDragLeave(e);
    }

    /// <summary>
    /// Drags that carry no IconTextItem return here without calling the base handler, so they do
    /// not move the auto-scroll zone.
    /// </summary>
    protected override void OnPreviewDragOver(DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(typeof(IconTextItem)))
        {
            return;
        }

        UpdateScrollZone(e);
        base.OnPreviewDragOver(e);
    }

    private void OnItemMouseDrag(object sender, MouseEventArgs e)
    {
        OnItemDragRequested(sender, e);
    }

    private void OnItemDragRequested(object sender, EventArgs e)
    {
        var border = (DraggableItemBorder)sender;
        // The entry itself is the drag payload, which is why the drag handlers test for
        // IconTextItem data.
        DragDrop.DoDragDrop(border, border.Tag, DragDropEffects.Move);
    }

    private void OnItemDragEnter(object sender, DragEventArgs e)
    {
        isDragOverItem = true;
    }

    private void OnItemDragLeave(object sender, DragEventArgs e)
    {
        PauseAutoScroll();

        if (e.Data.GetDataPresent(typeof(IconTextItem)))
        {
            var border = (DraggableItemBorder)sender;
            isDragOverItem = false;
            // The hide is queued on the dispatcher rather than run now. A DragEnter on a
            // neighbouring border that arrives before the queued call runs sets isDragOverItem
            // again, and the adorner stays up.
            border.Dispatcher.BeginInvoke(new Action(HideInsertAdornerIfLeft));
            e.Handled = true;
        }
    }

    /// <summary>
    /// Only one insert adorner exists at a time; while one is shown, later calls do nothing until
    /// HideInsertAdorner removes it.
    /// </summary>
    public void ShowInsertAdorner(DraggableItemBorder border, bool after)
    {
        if (insertAdorner == null)
        {
            // The line is shifted 2 pixels below the border when inserting after it and 2 pixels
            // above when inserting before.
            insertAdorner = new DashedLineAdorner(border, after, 0d, after ? 2 : -2, null);
            border.BringIntoView();
            AdornerLayer.GetAdornerLayer(this).Add(insertAdorner);
        }
    }

    public void HideInsertAdorner()
    {
        if (insertAdorner != null)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(insertAdorner);
            insertAdorner = null;
        }
    }

    /// <summary>
    /// Adds a handler without a lock. If another thread changes the field between the read and the
    /// swap, CompareExchange returns the other value and the loop combines again.
    /// </summary>
    public void AddReordered(ItemEventHandler handler)
    {
        ItemEventHandler current = reordered;
        ItemEventHandler previous;
        do
        {
            previous = current;
            var combined = (ItemEventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref reordered, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveReordered(ItemEventHandler handler)
    {
        ItemEventHandler current = reordered;
        ItemEventHandler previous;
        do
        {
            previous = current;
            var remaining = (ItemEventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref reordered, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Errors are sent through the reordered handler list, with ErrorWithMessageEventArgs as the
    /// event arguments.
    /// </summary>
    protected void RaiseFailed(ErrorWithMessageEventArgs e)
    {
        reordered?.Invoke(this, e);
    }

    protected void ReportError(Exception ex, string message)
    {
        RaiseFailed(new ErrorWithMessageEventArgs(ex, message));
    }

    /// <summary>
    /// Runs after the queued DragLeave and hides the adorner only if no item has been entered
    /// since.
    /// </summary>
    private void HideInsertAdornerIfLeft()
    {
        if (!isDragOverItem)
        {
            HideInsertAdorner();
        }
    }
}
