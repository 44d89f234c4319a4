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
        PanelBorder.Background = (Brush)FindResource(ResourceStrings.ResolveString(548476914));
        PanelBorder.BorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548476823));
        PanelBorder.BorderThickness = new Thickness(1);
        PanelBorder.Padding = new Thickness(5);
        Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548664447));
    }
}
