/*
 * A 16-by-16 icon whose constructor registers four image sources in a fixed order, then hands one
 * more image to IconBase through SetTransparentColor.
 */
namespace App.Dialogs
{
    internal sealed class DialogIcon : IconBase
    {
        public DialogIcon()
        {
            this.Width = 16d;
            this.Height = 16d;
            GetSources().Add(ResourceKeys.GetImage("CsvSmall3h.png"));
            GetSources().Add(ResourceKeys.GetImage("DatabaseSmall3h.png"));
            GetSources().Add(ResourceKeys.GetImage("Cogwheel.png"));
            GetSources().Add(ResourceKeys.GetImage("Clipboard.png"));
            SetTransparentColor(ResourceKeys.GetImage("TransparentPink.png"));
        }
    }
}
