/*
 * A menu item whose icon is an Image built from an ImageSource. The icon fades to 30% opacity
 * while the item is disabled, and a header setter can drop the mnemonic marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
        {
            // Both this handler and the IconSource getter cast Icon to Image, which holds as long
            // as the icon is set through IconSource.
            this.IsEnabledChanged += (sender, e) =>
            {
                if (Icon != null)
                {
                    ((Image)Icon).Opacity = this.IsEnabled ? 1d : 0.3;
                }
            };
        }

        public ImageSource IconSource
        {
            get
            {
                if (Icon == null)
                {
                    return null;
                }

                return ((Image)Icon).Source;
            }
            set
            {
                if (value != null)
                {
                    // The image takes the source's own width and height, and a null value clears
                    // the icon.
                    Icon = new Image { Source = value, Width = value.Width, Height = value.Height };
                    return;
                }

                Icon = null;
            }
        }

        public void SetHeader(string header, bool keepMnemonic)
        {
            // Without keepMnemonic, the header goes through WpfUtil.RemoveMnemonic before it is
            // shown.
            if (!keepMnemonic)
            {
                this.Header = WpfUtil.RemoveMnemonic(header);
                return;
            }

            this.Header = header;
        }
    }
}
