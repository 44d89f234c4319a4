/*
 * Sets up a 24 by 24 image button with a 16 by 16 image and a 1-unit image margin, adds four
 * loaded images to its image list, sets a separate default image, and sets a tooltip from a
 * looked-up resource string.
 */
namespace Views
{
    // Small square image button for refreshing
    internal sealed class RefreshButton : ImageButtonBase
    {
        // Sets size, images and tooltip
        public RefreshButton()
        {
            this.Width = 24;
            this.Height = 24;
            ImageMargin = 1;
            ImageWidth = 16;
            ImageHeight = 16;
            // Each image comes from AppServices.LoadImage on a looked-up resource string, and the
            // four are added to the list in this order.
            GetImages().Add(AppServices.LoadImage(ResourceStrings.Lookup(1419652887)));
            GetImages().Add(AppServices.LoadImage(ResourceStrings.Lookup(1419652904)));
            GetImages().Add(AppServices.LoadImage(ResourceStrings.Lookup(1419653057)));
            GetImages().Add(AppServices.LoadImage(ResourceStrings.Lookup(1419653082)));
            SetDefaultImage(AppServices.LoadImage(ResourceStrings.Lookup(1419653107)));
            ToolTipText = ResourceStrings.Lookup(1419652999);
        }
    }
}
