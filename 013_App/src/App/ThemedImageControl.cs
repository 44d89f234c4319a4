using Morph.Server.Sdk.Helper_Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App
{
    /// <summary>
    ///     image panel with a themed border and the play image
    /// </summary>
    internal sealed class ThemedImageControl : ImageTextPanel
    {
        /// <summary>
        ///     create a new ThemedImageControl - sets the border colors, spacing and image
        /// </summary>
        public ThemedImageControl()
        {
            // FindResource throws if the key is missing, unlike TryFindResource in
            // AutoTooltipTextBlock.
            this.ContentBorder.Background = (Brush)this.FindResource(ResourceKeysTheme.ControlDefaultBackgroundKey);
            this.ContentBorder.BorderBrush = (Brush)this.FindResource(ResourceKeysTheme.ControlDefaultForegroundKey);
            this.ContentBorder.BorderThickness = new Thickness(1);
            this.ContentBorder.Padding = new Thickness(5);
            // The image is loaded by its embedded-resource name; renaming the file breaks this
            // path.
            this.Image = ImageLoader.GetResource("Morph.Server.Sdk.images.play_box.png");
        }
    }
}
