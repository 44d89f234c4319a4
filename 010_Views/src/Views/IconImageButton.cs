/*
 * A 24×24 image button with a localized tooltip whose image is an AssetTypeIcon created in the
 * CreateImage override, so ActivateIcon and DeactivateIcon can start and stop its animation.
 */
using Morph.Controls;

namespace Views
{
    internal sealed class IconImageButton : ImageButton
    {
        private AssetTypeIcon _svg;

        public IconImageButton()
        {
            Width = 24;
            Height = 24;
            ToolTip = Morph.CSContracts.Localization.Localizer.Localize("Common.DashboardItemsMenu");
        }

        protected override System.Windows.Controls.Image CreateImage()
        {
            _svg = new AssetTypeIcon();
            return _svg;
        }

        public void ActivateIcon()
        {
            _svg.StartAnimation();
        }

        public void DeactivateIcon()
        {
            _svg.StopAnimation();
        }
    }
}
