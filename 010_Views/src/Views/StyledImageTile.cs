using System.Windows;
using System.Windows.Media;

namespace Views;

/// <summary>
/// Image tile with a bordered background taken from the application resources.
/// </summary>
internal class StyledImageTile : ImageTextPanel
{
    public StyledImageTile()
    {
        // The background and border brushes are looked up by resource key, so each key must exist
        // in reachable resources or the lookup throws.
        border.Background = (Brush)FindResource(ResourceStrings.ResolveString(548476914));
        border.BorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548476823));
        border.BorderThickness = new Thickness(1);
        border.Padding = new Thickness(5);
        Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548664447));
    }
}
