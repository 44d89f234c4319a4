using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;

/// <summary>
/// A list box that reports a double-click on one of its items (the column picker takes the
/// double-clicked name as its choice; the mapping grid lists its target columns in it).
/// </summary>
internal class MappingListBox : ListBox
{
    public MappingListBox()
    {
        AddHandler(MouseDoubleClickEvent, new MouseButtonEventHandler(OnListMouseDoubleClick));
    }

    /// <summary>Raised with the double-clicked item.</summary>
    public event ObjectEventHandler ItemDoubleClick;

    protected virtual void OnItemDoubleClick(ObjectEventArgs e)
    {
        ItemDoubleClick?.Invoke(this, e);
    }

    private void OnListMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Only a double-click on an item counts; one on the empty area or the scroll bar does not.
        var container = ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) as ListBoxItem;
        if (container != null)
        {
            OnItemDoubleClick(new ObjectEventArgs(ItemContainerGenerator.ItemFromContainer(container)));
        }
    }
}
