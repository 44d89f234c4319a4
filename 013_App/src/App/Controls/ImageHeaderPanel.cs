/*
 * Sets up an image-and-text header with a fixed icon inside a bordered frame with 5-unit padding;
 * its background and border brushes come from resource lookups.
 */
using System.Windows;
using System.Windows.Media;

namespace App.Controls;

internal sealed class ImageHeaderPanel : ImageTextControl
{
    public ImageHeaderPanel()
    {
        Image = IconLoader.Load(ResourceStrings.Get(-1182742152));
        ContentBorder.Background = (Brush)FindResource(ResourceStrings.Get(-1182742203));
        ContentBorder.BorderBrush = (Brush)FindResource(ResourceStrings.Get(-1182742177));
        ContentBorder.BorderThickness = new Thickness(1);
        ContentBorder.Padding = new Thickness(5);
    }
}
