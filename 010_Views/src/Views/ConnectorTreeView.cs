/*
 * Builds a tree whose items have a horizontal header panel holding an optional icon and a text
 * block. Mouse input on those panels becomes two events. A double click raises ItemActivated for
 * the selected item. Moving with the left button held past the drag threshold raises
 * ItemDragStarted once per press. The text and icon helpers expect headers built by CreateTreeItem
 * and quietly fall back or do nothing for any other header.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.CSContracts.Util;

using Point = System.Windows.Point;

namespace Views
{
    internal sealed class ConnectorTreeView : TreeView
    {

        /// <summary>
        /// Shared by every item created without tooltip text; being hidden, it shows nothing for
        /// those items.
        /// </summary>
        private ToolTip hiddenToolTip = new ToolTip() { Visibility = Visibility.Hidden };

        /// <summary>
        /// Null when no press is pending or a drag has already been raised, so one press yields at
        /// most one ItemDragStarted.
        /// </summary>
        private Nullable<Point> dragStartPoint;

        public event ObjectEventHandler ItemActivated;

        public event ObjectEventHandler ItemDragStarted;

        public ConnectorTreeView()
        {
            Style = (Style)FindResource(StringTable.Lookup(1419689276));
        }

        /// <summary>
        /// A node counts as empty with no children, or with a single child whose header text is
        /// empty, as with a placeholder child; that child is cast to TreeViewItem.
        /// </summary>
        public System.Boolean IsEmptyNode(TreeViewItem item)
        {
            if (item.Items.Count == 0)
            {
                return true;
            }
            if (item.Items.Count == 1 && System.String.IsNullOrEmpty(((TreeViewItem)item.Items[0]).Header.ToString()))
            {
                return true;
            }
            return false;
        }

        public TreeViewItem CreateTreeItem(
        System.String text,
        ImageSource icon,
        System.Object tag,
        System.Boolean isExpanded,
        System.String toolTip)
        {
            TreeViewItem item = new TreeViewItem() { Tag = tag, IsExpanded = isExpanded, Style = (Style)FindResource(StringTable.Lookup(1419689435)) };
            if (!System.String.IsNullOrEmpty(toolTip))
            {
                item.ToolTip = toolTip;
            }
            else
            {
                item.ToolTip = this.hiddenToolTip;
            }
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            // Handlers go on the header panel, not the item, so only presses and moves over the
            // icon or text count.
            panel.MouseMove += new MouseEventHandler(HandleItemMouseMove);
            panel.MouseLeftButtonDown += new MouseButtonEventHandler(HandleItemMouseDown);
            // Without an icon no Image is added, so SetItemIcon can never give this item one
            // later.
            if (icon != null)
            {
                Image image = new Image() { Source = icon, Width = icon.Width, Height = icon.Height, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                panel.Children.Add(image);
            }
            TextBlock textBlock = new TextBlock() { Text = text, Margin = new Thickness(0, 2, 2, 2), VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(textBlock);
            item.Header = panel;
            return item;
        }

        public System.String GetItemText(TreeViewItem item)
        {
            try
            {
                // A header not built by CreateTreeItem throws here and falls back to the header's
                // own string.
                return ((StackPanel)item.Header).Children.OfType<TextBlock>().First().Text;
            }
            catch
            {
                return item.Header.ToString();
            }
        }

        public void SetItemIcon(TreeViewItem item, ImageSource icon)
        {
            try
            {
                ((StackPanel)item.Header).Children.OfType<Image>().First().Source = icon;
            }
            catch
            {
            }
        }

        public void HandleItemMouseDown(object sender, MouseButtonEventArgs args)
        {
            // A double click activates the tree's current SelectedItem; only other clicks record a
            // start point, in tree coordinates, matching the moves measured later.
            if (args.ClickCount == 2)
            {
                this.RaiseItemActivated(new ObjectEventArgs(this.SelectedItem));
            }
            else
            {
                this.dragStartPoint = args.GetPosition(this);
            }
        }

        public void HandleItemMouseMove(object sender, MouseEventArgs args)
        {
            if (args.LeftButton == MouseButtonState.Pressed && this.dragStartPoint != null && this.SelectedItem != null)
            {
                if (WpfHelpers.IsDragBeyondThreshold(this.dragStartPoint.Value, args.GetPosition(this), null, null))
                {
                    // Cleared before raising, so further moves in the same press do nothing.
                    this.dragStartPoint = null;
                    this.RaiseItemDragStarted(new ObjectEventArgs(this.SelectedItem));
                }
            }
        }

        protected void RaiseItemActivated(ObjectEventArgs args)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave null to invoke.
            ObjectEventHandler handler = ItemActivated;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void RaiseItemDragStarted(ObjectEventArgs args)
        {
            ObjectEventHandler handler = ItemDragStarted;

            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

}
