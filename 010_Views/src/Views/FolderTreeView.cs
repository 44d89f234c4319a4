/*
 * A TreeView that builds its own item visuals. Each header is a horizontal StackPanel holding an
 * optional image and a text block, and GetItemText and SetItemImage find those parts again by
 * type. Per-item mouse handlers record where the left button went down. A later move past the drag
 * threshold raises ItemDragged, and a double click raises ItemDoubleClicked, both carrying the
 * tree's SelectedItem. CreateEmptyItem makes a child with an empty header, and IsEmptyItem counts
 * a node whose only child is such an item as having no children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal class FolderTreeView : TreeView
    {
        public event ObjectEventHandler ItemDoubleClicked;
        public event ObjectEventHandler ItemDragged;

        /// <summary>
        /// Assigned to items that have no tooltip text, instead of leaving their ToolTip unset.
        /// </summary>
        private readonly ToolTip EmptyToolTip = new ToolTip() { Visibility = Visibility.Collapsed };
        /// <summary>
        /// Press position in tree coordinates, or null when no drag is pending. It is cleared as
        /// soon as a drag is raised.
        /// </summary>
        private Point? drag;

        /// <summary>
        /// Constructor
        /// </summary>
        public FolderTreeView() : base()
        {
            this.Style = (Style)FindResource("MorphTreeViewStyle");
        }

        public bool IsEmptyItem(TreeViewItem self)
        {
            if (self.Items.Count == 0)
                return true;

            // For example, a single child whose header is "" counts as empty, while two children
            // never do. The cast throws if the only child is not a TreeViewItem.
            if (self.Items.Count == 1)
                if (string.IsNullOrEmpty(((TreeViewItem)self.Items[0]).Header.ToString()))
                    return true;

            return false;
        }

        public TreeViewItem CreateItem(string header, ImageSource icon, object tag, bool expanded, string toolTip, bool inactive)
        {
            var item = new TreeViewItem() { Tag = tag, IsExpanded = expanded, Style = (Style)FindResource("MorphTreeViewItemStyle") };

            if (!string.IsNullOrEmpty(toolTip))
                item.ToolTip = toolTip;
            else
                item.ToolTip = EmptyToolTip;

            var panel = ControlFactory.CreateStackPanel(Orientation.Horizontal);

            // The handlers are attached to the header panel, so only presses on the icon or text
            // can start a drag or a double click.
            panel.MouseMove += HandleMouseMove;
            panel.MouseLeftButtonDown += new MouseButtonEventHandler((s, ea) =>
            {
                // Reports the tree's SelectedItem rather than this item. Any other click records
                // the drag start point.
                if (ea.ClickCount == 2)
                    RaiseItemDoubleClicked(new ObjectEventArgs(SelectedItem));
                else
                    drag = ea.GetPosition(this);
            });

            if (icon != null)
            {
                var iconImage = ControlFactory.CreateImage(icon, icon.Width, icon.Height, new Thickness(2), HorizontalAlignment.Left, VerticalAlignment.Center);
                // Inactive items get a half-opacity icon and the inactive text brush. A null
                // foreground leaves the text at its default colour.
                if (inactive) iconImage.Opacity = 0.5;
                panel.Children.Add(iconImage);
            }

            var textBlock = ControlFactory.CreateTextBlock(header, margin: new Thickness(0, 2, 2, 2), foreground: inactive ? (Brush)FindResource("MorphTreeviewItemTextInactiveForeground") : null);
            panel.Children.Add(textBlock);

            item.Header = panel;

            return item;
        }

        public TreeViewItem CreateErrorItem(string name, Exception exception)
        {
            var tvi = new TreeViewItem() { Style = (Style)FindResource("MorphTreeViewItemStyle") };
            // The exception is flattened first, so the tooltip and the "..." button both show the
            // flattened message.
            exception = HelperUtil.FlattenException(exception);
            tvi.ToolTip = name + " failure: " + exception.Message;

            var panel = ControlFactory.CreateStackPanel(Orientation.Horizontal);

            var image = ControlFactory.CreateImage(ImageResources.GetImage("Error.bmp"), 16, 16, new Thickness(2), HorizontalAlignment.Left, VerticalAlignment.Center);
            panel.Children.Add(image);

            var textBlock = ControlFactory.CreateTextBlock(name, new Thickness(0, 2, 0, 2), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, foreground: (Brush)FindResource("MorphTreeviewItemTextErrorForeground"));
            panel.Children.Add(textBlock);

            var button = ControlFactory.CreateButton(label: "...", margin: new Thickness(5, 2, 2, 2), (s, ea) => ErrorDisplay.ShowMessage(exception.Message, this), hAlignment: HorizontalAlignment.Left, vAlignment: VerticalAlignment.Center);
            panel.Children.Add(button);

            tvi.Header = panel;

            return tvi;
        }

        public TreeViewItem CreateLabelItem(string path)
        {
            var tvi = new TreeViewItem() { Style = (Style)FindResource("MorphTreeViewItemStyle"), ToolTip = path };

            var panel = ControlFactory.CreateStackPanel(Orientation.Horizontal);

            var image = ControlFactory.CreateImage(ImageResources.GetImage("Folder.bmp"), 16, 16, new Thickness(2), HorizontalAlignment.Left, VerticalAlignment.Center);
            panel.Children.Add(image);

            var textBlock = ControlFactory.CreateTextBlock(path, new Thickness(0, 2, 0, 2), HorizontalAlignment.Stretch, VerticalAlignment.Center, true);
            panel.Children.Add(textBlock);

            tvi.Header = panel;

            return tvi;
        }

        public TreeViewItem CreateEmptyItem()
        {
            // The empty-string header is exactly what IsEmptyItem looks for.
            var dummy = new TreeViewItem()
            {
                Header = string.Empty
            };
            return dummy;
        }

        public string GetItemText(TreeViewItem item)
        {
            try
            {
                // This relies on the panel layout built by the Create methods. A string header,
                // such as one from CreateEmptyItem, fails the cast, so the catch returns
                // Header.ToString(), which is "" for that case.
                var textBlock = ((StackPanel)item.Header).Children.OfType<TextBlock>().First();
                return textBlock.Text;
            }
            catch { return item.Header.ToString(); }
        }

        public void SetItemImage(TreeViewItem item, ImageSource imageSource)
        {
            try
            {
                // Non-panel headers are left alone. A panel without an Image (CreateItem with a
                // null icon) makes First throw, and the empty catch swallows it, so nothing
                // changes.
                var panel = item.Header as StackPanel;
                if (panel != null)
                {
                    var image = panel.Children.OfType<Image>().First();
                    image.Source = imageSource;
                }
            }
            catch { }
        }

        public void AddItems(TreeViewItem[] items)
        {
            foreach (var item in items)
                Items.Add(item);
        }

        public TreeViewItem GetSelectedTreeItem()
        {
            return SelectedItem as TreeViewItem;
        }

        public void HandleMouseMove(object sender, MouseEventArgs left)
        {
            // A drag needs three things: the button still pressed, a recorded press position and a
            // current selection. The position is reset to null before raising, so one press raises
            // ItemDragged at most once.
            if (left.LeftButton == MouseButtonState.Pressed && drag != null)
                if (SelectedItem != null)
                    if (DragGesture.ExceedsDragThreshold(drag.Value, left.GetPosition(this), null, null))
                    {
                        drag = null;
                        RaiseItemDragged(new ObjectEventArgs(SelectedItem));
                    }
        }

        /// <summary>
        /// Virtual, so subclasses can change how the events are raised.
        /// </summary>
        protected virtual void RaiseItemDoubleClicked(ObjectEventArgs e)
        {
            ItemDoubleClicked?.Invoke(this, e);
        }

        protected virtual void RaiseItemDragged(ObjectEventArgs e)
        {
            ItemDragged?.Invoke(this, e);
        }
    }
}
