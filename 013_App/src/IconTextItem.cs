/*
 * Holds an item's text, optional index, image, default text and tooltip; one constructor takes
 * index and text, the other a key.
 */
using System.Windows.Media;

internal sealed partial class IconTextItem
{
    private string text;
    private int? index;
    private string defaultText = StringTable.Get(-1182757078);
    private string toolTip = string.Empty;

    public IconTextItem(int index, string text)
    {
        SetIndex(index);
        SetText(text);
    }

    public IconTextItem(string key)
    {
        SetKey(key);
    }

    public ImageSource Image { get; set; }
}
