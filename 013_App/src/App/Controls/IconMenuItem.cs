/*
 * Menu item that takes its icon as an ImageSource, wraps it in an Image element and fades it while
 * the item is disabled. Its header is either plain text or a width-capped text label, and a flag
 * decides whether mnemonics are stripped.
 */
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Controls
{
    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
        {
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(OnIsEnabledChanged);
        }

        public ImageSource IconImage
        {
            get
            {
                // Assumes Icon holds the Image element that the setter creates; any other object
                // placed directly in Icon would fail this cast.
                return this.Icon == null ? null : ((Image)this.Icon).Source;
            }
            set
            {
                // Bitmaps are sized by pixel dimensions and other sources by Width and Height, so
                // a 32×32-pixel bitmap saved at 192 DPI gets 32×32 rather than its 16×16 Width and
                // Height.
                if (value is BitmapSource bitmapSource)
                {
                    this.Icon = Morph.Util.ControlFactories.CreateImage(bitmapSource, bitmapSource.PixelWidth, bitmapSource.PixelHeight, new Thickness?(), HorizontalAlignment.Left, VerticalAlignment.Center);
                }
                else
                {
                    if (value != null)
                    {
                        this.Icon = Morph.Util.ControlFactories.CreateImage(value, value.Width, value.Height, new Thickness?(), HorizontalAlignment.Left, VerticalAlignment.Center);
                    }
                    else
                    {
                        this.Icon = null;
                    }
                }
            }
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the icon is dimmed, to 0.3 opacity, and re-enabling the item restores full
            // opacity.
            if (this.Icon == null)
                return;
            ((Image)this.Icon).Opacity = this.IsEnabled ? 1d : 0.3d;
        }

        public void SetHeaderText(string value, bool noMnemonics)
        {
            // Mnemonics are removed when noMnemonics is false; when it is true the text is kept as
            // given.
            this.Header = (!noMnemonics ? WpfUtil.RemoveMnemonic(value) : value);
        }

        public void SetHeaderTextWithWidth(string value, double maxWidth, bool noMnemonics)
        {
            if (!noMnemonics)
                value = WpfUtil.RemoveMnemonic(value);
            // Unlike SetHeaderText, this makes the header a text element so that MaxWidth can cap
            // it.
            var textBlock = ControlFactory.CreateTextLabel(value, new Thickness?(), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, 11d);
            textBlock.MaxWidth = maxWidth;
            this.Header = textBlock;
        }
    }

}
