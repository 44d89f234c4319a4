/*
 * Builds a header panel with an icon and a bordered, padded content area whose brushes come from
 * resource lookups.
 */
namespace Views
{
    using System.Windows;
    using System.Windows.Media;
    using Morph.CSContracts.Util;

    internal sealed class ParameterHeader : IconTextPanel
    {
        public ParameterHeader()
        {
            this.Image = ImageLoader.Load(ResourceStrings.Lookup(1419656292));
            // FindResource throws when a key is absent, so both brush keys must resolve from this
            // element.
            this.contentBorder.Background = (Brush)this.FindResource(ResourceStrings.Lookup(1419656305));
            this.contentBorder.BorderBrush = (Brush)this.FindResource(ResourceStrings.Lookup(1419656207));
            this.contentBorder.BorderThickness = new Thickness(1);
            this.contentBorder.Padding = new Thickness(5);
        }
    }
}
