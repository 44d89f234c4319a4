/*
 * A vertical, vertically scrolling list of GalleryItem controls whose add, remove, move and count
 * calls all act directly on one inner StackPanel.
 */
using System.Windows;
using System.Windows.Controls;

namespace CatalogBrowser
{
    internal sealed class ScrollableItemList : UserControl
    {
        private readonly StackPanel pnlMain;

        public ScrollableItemList()
        {
            pnlMain = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Disabling horizontal scrolling keeps items within the control's width instead of
            // letting them extend past it.
            Content = new ScrollViewer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = pnlMain
            };
        }

        public void AddItem(GalleryItem s)
        {
            // Every added item gets a 10-unit margin on all sides, replacing any margin it had.
            s.Margin = new Thickness(10);

            pnlMain.Children.Add(s);
        }

        public void RemoveItem(GalleryItem s)
        {
            pnlMain.Children.Remove(s);
        }

        public void MoveItemToFront(GalleryItem s)
        {
            // A WPF element can have only one parent, so it is removed before being inserted at
            // the top.
            pnlMain.Children.Remove(s);
            pnlMain.Children.Insert(0, s);
        }

        public int GetItemCount()
        {
            return pnlMain.Children.Count;
        }
    }
}
