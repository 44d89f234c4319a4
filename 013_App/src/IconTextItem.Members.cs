/// <summary>
/// The text, placeholder number and sub text of an item of ReorderableItemsPanel (written from the panel, which
/// makes an item of a display value, or a numbered placeholder of the empty item label for a blank one).
/// </summary>
internal sealed partial class IconTextItem
{
    private void SetIndex(int value)
    {
        index = value;
    }

    private void SetText(string value)
    {
        text = value;
    }

    /// <summary>
    /// An item made of a display value shows that value.
    /// </summary>
    private void SetKey(string key)
    {
        text = key;
    }

    /// <summary>
    /// A placeholder shows its label (the default label where none is given) and its number.
    /// </summary>
    public string GetText()
    {
        if (!index.HasValue)
        {
            return text;
        }

        return (string.IsNullOrEmpty(text) ? defaultText : text) + " " + index.Value;
    }

    public int? GetPlaceholderIndex()
    {
        return index;
    }

    public string GetSubText()
    {
        return toolTip;
    }

    public void SetSubText(string value)
    {
        toolTip = value;
    }
}
