/*
 * A 24-by-24 image button with a localized tooltip whose image is a StatusIconImage, which callers
 * show or hide through the button.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Localization;
using Microsoft.Win32;

namespace App
{
    internal sealed class StatusIconButton : ImageButton
    {
        private StatusIconImage icon;
        public StatusIconButton()
        {
            Width = 24;
            Height = 24;
            ToolTip = Localizer.Localize(StringTable.Get(1471715082));
        }

        protected override System.Windows.Controls.Image CreateImage()
        {
            // Kept so ShowIcon and HideIcon can reach the image; icon stays null until CreateImage
            // runs.
            icon = new StatusIconImage();
            return icon;
        }

        public void ShowIcon()
        {
            icon.ShowIcon();
        }
        public void HideIcon()
        {
            icon.HideIcon();
        }
    }
}
