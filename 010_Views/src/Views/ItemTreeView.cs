/*
 * Builds an explorer-style tree whose items use a horizontal StackPanel header holding an optional
 * image and a text block. The Create methods build these headers, and GetItemText and SetItemImage
 * read them back. Mouse handlers on each image item's header turn a double-click into
 * ItemDoubleClicked. They turn a left press followed by movement past the drag threshold into
 * ItemDragged. Both events carry the tree's current SelectedItem rather than the item under the
 * mouse. HasNoContent treats a lone child with an empty header, as CreateBlankItem makes, the same
 * as having no children.
 */
#nullable disable

using System.Linq;
using System.Windows.Controls;

namespace Views;

internal class ItemTreeView : TreeView
{
    /// <summary>
    /// Holds where the last non-double press landed, in this tree's coordinates. It is cleared once
    /// a drag is raised, so one press yields at most one ItemDragged.
    /// </summary>
    private System.Nullable<System.Windows.Point> dragStartPoint;

    /// <summary>
    /// One collapsed instance is shared by every image item that has no tooltip text, so those
    /// items show nothing on hover.
    /// </summary>
    private readonly ToolTip hiddenToolTip = new()
    {
        Visibility = System.Windows.Visibility.Collapsed
    };

    public ItemTreeView()
    {
        // FindResource throws if the style key cannot be found in the reachable resources.
        Style = (System.Windows.Style)FindResource("TreeViewStyleExplorer");
    }

    public System.Boolean HasNoContent(TreeViewItem item)
    {
        if (item.Items.Count == 0)
        {
            return true;
        }
        // A lone child with an empty header, such as a blank item, counts as no content. An image
        // item's StackPanel header yields its type name from ToString, so it never counts as empty
        // here. The cast assumes the child is a TreeViewItem.
        if (item.Items.Count == 1 && System.String.IsNullOrEmpty(((TreeViewItem)item.Items[0]).Header.ToString()))
        {
            return true;
        }
        return false;
    }

    public TreeViewItem CreateImageItem(System.String text, System.Windows.Media.ImageSource imageSource, System.Object tag, System.Boolean isExpanded, System.String toolTip, System.Boolean isDimmed)
    {
        TreeViewItem treeViewItem = new TreeViewItem { Tag = tag, IsExpanded = isExpanded };
        treeViewItem.Style = (System.Windows.Style)FindResource("TreeViewItemExplorer");
        TreeViewItem me = treeViewItem;
        if (!System.String.IsNullOrEmpty(toolTip))
        {
            me.ToolTip = toolTip;
        }
        else
        {
            me.ToolTip = hiddenToolTip;
        }
        var stackPanel = ControlFactory.CreateStackPanel(System.Windows.Controls.Orientation.Horizontal, null, null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Stretch);
        // The handlers sit on the header panel rather than the item, so only presses within the
        // panel start a double-click or a drag.
        stackPanel.MouseMove += OnItemMouseMove;
        stackPanel.MouseLeftButtonDown += OnItemMouseDown;
        if (imageSource != null)
        {
            // The image takes its size from the source's own width and height.
            var image = ControlFactory.CreateImage(imageSource, imageSource.Width, imageSource.Height, new System.Windows.Thickness(2), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
            if (isDimmed)
            {
                // Dimmed items show the image at half opacity and the text in the gray foreground
                // brush.
                image.Opacity = .5;
            }

            stackPanel.Children.Add(image);
        }

        var textBlock = ControlFactory.CreateTextBlock(text, new System.Windows.Thickness(0, 2, 2, 2), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, isDimmed ? (System.Windows.Media.Brush)FindResource("TextBlockForegroundColorGray") : null, null);
        stackPanel.Children.Add(textBlock);
        me.Header = stackPanel;
        return me;
    }

    public TreeViewItem CreateErrorItem(string header, System.Exception exception)
    {
        var treeViewItem = new TreeViewItem
        {
            Style = (System.Windows.Style)FindResource("TreeViewItemExplorer")
        };
        // The exception is flattened before use, and the link's handler captures this flattened
        // instance, so the tooltip and the error dialog show the same message.
        exception = Morph.CSContracts.Util.HelperUtil.FlattenException(exception, null);
        treeViewItem.ToolTip = header + PathUtil.NewLine + exception.Message;
        var stackPanel = ControlFactory.CreateStackPanel(System.Windows.Controls.Orientation.Horizontal, null, null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Stretch);
        var image = ControlFactory.CreateImage(ResourceLoader.GetImage("morph_error_16"), 16, 16, new System.Windows.Thickness(2), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
        stackPanel.Children.Add(image);
        var textBlock = ControlFactory.CreateTextBlock(header, new System.Windows.Thickness(0, 2, 0, 2), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, (System.Windows.Media.Brush)FindResource("TextBlockForegroundColorRed"), null);
        stackPanel.Children.Add(textBlock);
        // The link has empty text; clicking it opens an error dialog with the exception message,
        // owned by this tree.
        var link = ControlFactory.CreateLinkTextBlock("", new System.Windows.Thickness(5, 2, 2, 2), (_, _) =>
        {
            MessageDialogs.ShowError(exception.Message, this);
        }, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, false, false, null);
        stackPanel.Children.Add(link);
        treeViewItem.Header = stackPanel;
        return treeViewItem;
    }

    public TreeViewItem CreatePlaceholderItem(System.String text)
    {
        TreeViewItem treeViewItem = new TreeViewItem
        {
            Style = (System.Windows.Style)FindResource("TreeViewItemExplorer"),
            ToolTip = text
        };
        System.Windows.Controls.StackPanel stackPanel = ControlFactory.CreateStackPanel(System.Windows.Controls.Orientation.Horizontal, null, null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Stretch);
        // Placeholder rows reuse the error icon but keep the default text color, and their text
        // doubles as the tooltip.
        System.Windows.Controls.Image image = ControlFactory.CreateImage(ResourceLoader.GetImage("morph_error_16"), 16, 16, new System.Windows.Thickness(2), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
        stackPanel.Children.Add(image);
        System.Windows.Controls.TextBlock textBlock = ControlFactory.CreateTextBlock(text, new System.Windows.Thickness(0, 2, 0, 2), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, null, null);
        stackPanel.Children.Add(textBlock);
        treeViewItem.Header = stackPanel;
        return treeViewItem;
    }

    public TreeViewItem CreateBlankItem() => new TreeViewItem { Header = string.Empty };

    public static System.String GetItemText(TreeViewItem item)
    {
        try
        {
            // Returns the first TextBlock in a StackPanel header. If the header is not a
            // StackPanel or holds no TextBlock, the cast or First throws and the header's ToString
            // is returned instead, such as the empty string of a blank item.
            return ((System.Windows.Controls.StackPanel)item.Header).Children.OfType<System.Windows.Controls.TextBlock>().First().Text;
        }

        catch
        {
            return item.Header.ToString();
        }
    }

    public static void SetItemImage(TreeViewItem item, System.Windows.Media.ImageSource imageSource)
    {
        try
        {
            // Non-StackPanel headers are left as they are. An exception, such as a panel with no
            // Image making First throw, is swallowed, so the call has no effect.
            System.Windows.Controls.StackPanel stackPanel = item.Header as System.Windows.Controls.StackPanel;

            if (stackPanel != null)
            {
                stackPanel.Children.OfType<System.Windows.Controls.Image>().First().Source = imageSource;
            }
        }
        catch
        {
        }
    }

    public void AddItems(TreeViewItem[] items)
    {
        foreach (TreeViewItem item in items)
        {
            Items.Add(item);
        }
    }

    public TreeViewItem GetSelectedItem() => SelectedItem as TreeViewItem;

    public void OnItemMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The event carries SelectedItem, not the header that was clicked.
        if (e.ClickCount == 2)
        {
            OnItemDoubleClicked(new Morph.CSContracts.ObjectEventArgs(SelectedItem));
        }
        else
        {
            // Any other click count, whether 1 or 3 and up, records the start point for drag
            // detection.
            this.dragStartPoint = new System.Nullable<System.Windows.Point>(e.GetPosition(this));
        }
    }

    public void OnItemMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // A drag requires the left button still held, a recorded start, a selected item, and
        // movement past the threshold between the two points.
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.dragStartPoint.HasValue && SelectedItem != null && WpfHelpers.IsDragBeyondThreshold(this.dragStartPoint.Value, e.GetPosition(this), null, null))
        {
            // Cleared before raising, so further moves during the same press do not fire the event
            // again.
            this.dragStartPoint = null;
            OnItemDragged(new Morph.CSContracts.ObjectEventArgs(SelectedItem));
        }
    }

    public event Morph.CSContracts.ObjectEventHandler ItemDoubleClicked;

    public event Morph.CSContracts.ObjectEventHandler ItemDragged;

    /// <summary>
    /// Overridable hook; no handler runs when nobody has subscribed.
    /// </summary>
    protected virtual void OnItemDoubleClicked(Morph.CSContracts.ObjectEventArgs e)
    {
        this.ItemDoubleClicked?.Invoke(this, e);
    }

    protected virtual void OnItemDragged(Morph.CSContracts.ObjectEventArgs e)
    {
        this.ItemDragged?.Invoke(this, e);
    }
}
