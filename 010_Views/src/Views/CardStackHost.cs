/*
 * Shows file task status cards in a vertical stack panel inside a scroller that scrolls vertically
 * only, and all methods act on that one panel's children.
 */
using System.Windows;
using System.Windows.Controls;


// ReSharper disable InconsistentNaming


namespace Views;

/// <summary>
/// Scrollable vertical stack of file task status cards.
/// </summary>
internal sealed class CardStackHost : UserControl
{
    private readonly StackPanel stackPanel;

    public CardStackHost()
    {
        stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        Content = ControlFactory.CreateContentScroller(stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
    }

    public void AddItem(FileTaskStatusView item)
    {
        // Every added card gets a uniform 10-unit margin on all sides, which replaces any margin
        // it already had.
        item.Margin = new Thickness(10d);
        stackPanel.Children.Add(item);
    }

    public void RemoveItem(FileTaskStatusView item)
    {
        stackPanel.Children.Remove(item);
    }

    public void MoveItemToFront(FileTaskStatusView item)
    {
        // The card is removed before it is inserted because a WPF element can have only one
        // parent, so inserting it while it is still a child would throw.
        stackPanel.Children.Remove(item);
        stackPanel.Children.Insert(0, item);
    }

    public int GetItemCount()
        => stackPanel.Children.Count;
}
