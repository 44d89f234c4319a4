/*
 * Sets up an IconTextPanel with an image loaded from a resource key and a bordered content area
 * whose brushes come from theme resources, with a one-unit border and five-unit padding.
 */
namespace Views;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Media;

internal class ThemedImageControl : IconTextPanel
{
    public ThemedImageControl()
    {
        base.Image = ImageLoader.Load(ResourceStrings.Lookup(1419665860));
        this.contentBorder.Background = (Brush)base.FindResource(ResourceStrings.Lookup(1419689836));
        this.contentBorder.BorderBrush = (Brush)base.FindResource(ResourceStrings.Lookup(1419689743));
        this.contentBorder.BorderThickness = new Thickness(1.0);
        this.contentBorder.Padding = new Thickness(5.0);
    }
}
