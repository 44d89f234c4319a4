/*
 * Lays out the first five or fewer items of a NewsFeedLoader as link rows, with a 16x16 image in
 * the 21-pixel first column beside each item whose Id is not in the given ListSetting. Clicking a
 * link opens its source page when it has one. If the item's Id is not yet listed, the Id is put at
 * the front of the list and the grid is rebuilt from the stored loader and list. Populate must run
 * before any click, since the handler reads those stored fields.
 */
using System.Windows;
using System.Windows.Markup;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Views
{
    internal sealed class RecentItemsGrid : Grid
    {
        public RecentItemsGrid()
        {
            WpfUtil.AddGridColumns(this, new GridLength(21, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));
        }

        private NewsFeedLoader source = null;

        private ListSetting favorites = null;

        public void Populate(NewsFeedLoader d, ListSetting e)
        {
            source = d;
            favorites = e;
            // Clearing first lets Populate run again, as the click handler does, without stacking
            // old rows. When GetItems gives no items, the grid stays empty.
            RowDefinitions.Clear();
            Children.Clear();
            if (CollectionUtil.IsListNullOrEmpty(d.GetItems()))
            {
                return;
            }
            foreach (ContentRecord item in d.GetItems().Take(5))
            {
                WpfUtil.AddGridRow(this, null, 26);
                // The row is added just before this, so RowDefinitions.Count - 1 is its index. The
                // link goes in column 1, and OnItemClick reads the item back from its Tag.
                WpfUtil.AddToGrid(ControlFactory.CreateLinkTextBlock(item.Text, new Thickness(0, 5, 0, 5), OnItemClick, HorizontalAlignment.Left, VerticalAlignment.Center, LocalizedStrings.mal(977358439), item, true, true, item.GetSourceUri()?.ToString()), this, 1, RowDefinitions.Count - 1, 1, 1);
                // The 16x16 image marks the items not visited yet, in the narrow first column.
                if (!favorites.Contains(item.Id))
                {
                    WpfUtil.AddToGrid(ControlFactory.CreateImage(ResourceLoader.GetImage(LocalizedStrings.mal(977358429)), 16, 16, new Thickness(0, 7, 5, 3), HorizontalAlignment.Left, VerticalAlignment.Top, LocalizedStrings.mal(977358412)), this, 0, RowDefinitions.Count - 1, 1, 1);
                }
            }
        }

        private void OnItemClick(object d, RoutedEventArgs e)
        {
            ContentRecord body = (ContentRecord)((LinkTextBlock)d).Tag;
            if (body.GetSourceUri() != null)
            {
                Morph.Global.OpenPage(body.GetSourceUri().ToString());
            }
            if (!favorites.Contains(body.Id))
            {
                // At five visited items or more the last (oldest) is dropped before the new Id goes
                // first.
                if (favorites.GetCount() >= 5)
                {
                    favorites.RemoveAt(favorites.GetCount() - 1);
                }
                favorites.InsertFirst(body.Id);
                // The rebuild drops the image beside the clicked item, whose Id is now in the
                // list.
                Populate(source, favorites);
            }
        }
    }
}
