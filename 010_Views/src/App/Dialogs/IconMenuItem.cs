/*
 * A WPF menu item whose Icon is always an Image built from an ImageSource. The constructor dims
 * that image to 30% opacity while the item is disabled. Two SetHeader overloads set the header
 * either as a plain string or as a width-limited text block, optionally passing the text through
 * WpfUtil.RemoveMnemonic. The getter and the enabled handler both cast Icon to Image.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;

namespace App.Dialogs
{
    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
        {
            // Keeps icon opacity in step with IsEnabled: 1.0 when enabled, 0.3 when disabled.
            IsEnabledChanged += ( s, e ) =>
            {
                if ( Icon != null )
                {
                    ( (Image)Icon ).Opacity = IsEnabled ? 1.0 : 0.3;
                }
            };
        }

        public ImageSource IconSource
        {
            get
            {
                if ( Icon == null ) return null;
                return ( (Image)Icon ).Source;
            }
            set
            {
                // Bitmaps are sized by pixels, not by Width/Height, which are in
                // device-independent units; a 32×32 bitmap at 192 DPI reports Width 16 but is
                // shown at 32.
                if ( value is BitmapSource bitmap )
                {
                    Icon = ControlFactory.CreateImage( bitmap, bitmap.PixelWidth, bitmap.PixelHeight, null, HorizontalAlignment.Left, VerticalAlignment.Center, null );                
                }
                else if ( value != null )
                {
                    Icon = ControlFactory.CreateImage( value, value.Width, value.Height, null, HorizontalAlignment.Left, VerticalAlignment.Center, null );                
                }
                else
                {
                    // Null clears the icon, and the getter then returns null.
                    Icon = null;
                }
            }
        }

        public void SetHeader( string value, bool withMnemonic )
        {
            Header = withMnemonic ? value : WpfUtil.RemoveMnemonic( value );
        }

        /// <summary>
        /// Unlike the string overload, the text goes into a TextBlock so its width can be capped by
        /// textMaxWidth.
        /// </summary>
        public void SetHeader( string value, double textMaxWidth, bool withMnemonic )
        {
            if ( !withMnemonic ) value = WpfUtil.RemoveMnemonic( value );

            var textBlock = ControlFactory.CreateTextBlock(
                value, null, HorizontalAlignment.Stretch, VerticalAlignment.Center,
                false, true, false, null );

            textBlock.MaxWidth = textMaxWidth;

            Header = textBlock;
        }

    }
}
