/*
 * Sets up an icon-and-text row as a header: the image and the border's background and border
 * brushes come from resources, and the border gets a one-pixel edge and five-pixel padding.
 */
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class IconHeaderView : IconTextRow
    {
        public IconHeaderView()
        {
            Image = ImageLoader.GetImage(ResourceStrings.Get(-1197712086));
            ContentBorder.Background = (Brush)FindResource(ResourceStrings.Get(-1197712105));
            ContentBorder.BorderBrush = (Brush)FindResource(ResourceStrings.Get(-1197712115));
            ContentBorder.BorderThickness = new Thickness(1);
            ContentBorder.Padding = new Thickness(5);
        }
    }
}
