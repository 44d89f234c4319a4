/*
 * Styles an image-text panel as a tile with resource brushes, a one-unit border, five-unit padding
 * and a loaded image.
 */
using System.Windows;
using System.Windows.Media;

namespace Views
{
    internal sealed class ImageTile : ImageTextPanel
    {
        public ImageTile()
        {
            // FindResource throws when a key is missing, so both brush keys must resolve from this
            // element's resource scope.
            border.Background = (Brush)FindResource(ResourceStrings.ResolveString(548576999));
            border.BorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548576909));
            border.BorderThickness = new Thickness(1.0);
            border.Padding = new Thickness(5.0);
            Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548595485));
        }
    }
}
