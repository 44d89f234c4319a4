using System.Windows;
using System.Windows.Markup;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
    internal sealed class RecentItemsGrid : Grid
    {
        public RecentItemsGrid()
        {
            WpfUtil.AddGridColumns(this, new GridLength(21, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));
        }

        private RecentItemSource source = null;

        private FavoriteStore favorites = null;

        public void Populate(RecentItemSource d, FavoriteStore e)
        {
            source = d;
            favorites = e;
            RowDefinitions.Clear();
            Children.Clear();
            // An empty or null list leaves the grid with no rows.
            if (CollectionUtil.IsListNullOrEmpty(d.ctm()))
            {
                return;
            }
            // Only the first five recent items get a row, and each row is 26 pixels high.
            foreach (RecentItem item in d.ctm().Take(5))
            {
                WpfUtil.AddGridRow(this, null, 26);
                WpfUtil.AddToGrid(ControlFactory.lsf(item.Text, new Thickness(0, 5, 0, 5), OnItemClick, HorizontalAlignment.Left, VerticalAlignment.Center, LocalizedStrings.mal(977358439), item, true, true, item.ltr()?.ToString()), this, 1, RowDefinitions.Count - 1, 1, 1);
                // The 16x16 image goes into the narrow first column only for items that jdh
                // reports false for.
                if (!favorites.jdh(item.Id))
                {
                    WpfUtil.AddToGrid(ControlFactory.lsh(ImageResources.hic(LocalizedStrings.mal(977358429)), 16, 16, new Thickness(0, 7, 5, 3), HorizontalAlignment.Left, VerticalAlignment.Top, LocalizedStrings.mal(977358412)), this, 0, RowDefinitions.Count - 1, 1, 1);
                }
            }
        }

        private void OnItemClick(object d, RoutedEventArgs e)
        {
            RecentItem body = (RecentItem)((ColumnMessageBlock)d).Tag;
            if (body.ltr() != null)
            {
                Launcher.fle(body.ltr().ToString());
            }
            if (!favorites.jdh(body.Id))
            {
                // When jdl is 5 or more, jdk is called with jdl minus one before jdj adds the new
                // Id.
                if (favorites.jdl() >= 5)
                {
                    favorites.jdk(favorites.jdl() - 1);
                }
                favorites.jdj(body.Id);
                // Rebuilding the grid refreshes the marks after the store changes.
                Populate(source, favorites);
            }
        }
    }
}
