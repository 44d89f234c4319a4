/*
 * A MenuItem whose icon is an Image that ControlFactory builds from an ImageSource. The icon is
 * dimmed to 0.3 opacity while the item is disabled and restored to full opacity when it is enabled
 * again. Headers can be set as plain text, with or without the mnemonic removed, or as a text
 * label capped at a given width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using wpf = Morph.Wpf.Common.Utils.WpfUtil;

namespace Views
{
    /// <summary>
    /// A <see cref="MenuItem"/> that has an icon.
    /// </summary>
    /// <remarks>
    /// Externally must call <see cref="IconImage"/> property to set the menu icon.
    /// </remarks>
    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
            : base()
        {
            // Opacity is adjusted only when IsEnabled changes, not when IconImage is assigned.
            this.IsEnabledChanged += this.IconMenuItemOnIsEnabledChanged;
        }

        /// <summary>
        /// The <see cref="MenuItem"/> icon.
        /// </summary>
        public ImageSource IconImage
        {
            get
            {
                if (this.Icon == null)
                {
                    return null;
                }

                // The cast relies on Icon holding the Image that the setter creates; any other
                // object in Icon throws InvalidCastException here.
                return ((Image)this.Icon).Source;
            }
            set
            {
                if (value is BitmapSource bitmapSource)
                {
                    // Bitmaps are sized in pixels. For example, a 32x32 pixel bitmap at 192 DPI
                    // has a Width of 16 but gets a 32x32 image.
                    this.Icon = ControlFactory.CreateImage(bitmapSource, bitmapSource.PixelWidth, bitmapSource.PixelHeight,
                        null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                }
                else if (value != null)
                {
                    // Other sources, such as drawings, use their device-independent Width and
                    // Height.
                    this.Icon = ControlFactory.CreateImage(value, value.Width, value.Height, null, HorizontalAlignment.Left,
                        VerticalAlignment.Center, null);
                }
                else
                {
                    this.Icon = null;
                }
            }
        }

        private void IconMenuItemOnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Icon != null)
            {
                ((Image)this.Icon).Opacity = this.IsEnabled ? 1.0 : 0.3;
            }
        }

        public void SetHeader(string header, bool containsMnemonic)
        {
            // RemoveMnemonic is applied only when containsMnemonic is false.
            this.Header = containsMnemonic ? header : wpf.RemoveMnemonic(header);
        }

        public void SetHeader(string header, double width, bool containsMnemonic)
        {
            if (!containsMnemonic)
            {
                header = wpf.RemoveMnemonic(header);
            }
            var textBlock = ControlFactory.CreateTextLabel(header, null, HorizontalAlignment.Stretch,
                VerticalAlignment.Center, false, true, false, 11);
            // MaxWidth limits how wide the header text can grow.
            textBlock.MaxWidth = width;
            this.Header = textBlock;
        }
    }
}
