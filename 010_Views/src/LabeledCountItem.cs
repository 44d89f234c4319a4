/*
 * Holds a list entry that shows either plain text or a labelled count, with an optional image and
 * tooltip.
 */
using System.Windows.Media;

internal sealed class LabeledCountItem
{
    private ImageSource? _image;
    private string? _imageToolTip;
    private int? _count;
    private string _countLabel = ResourceStrings.ResolveString(548420423);
    private string _text = string.Empty;

    /// <summary>
    /// This constructor leaves Text empty, and the text constructor leaves the count null with the
    /// default label.
    /// </summary>
    public LabeledCountItem(int count, string countLabel)
    {
        SetCount(count);
        SetCountLabel(countLabel);
    }

    public LabeledCountItem(string text)
    {
        Text = text;
    }

    public string GetCountLabel()
    {
        return _countLabel;
    }

    public void SetCountLabel(string value)
    {
        _countLabel = value;
    }

    public ImageSource? Image
    {
        get => _image;
        set => _image = value;
    }

    public string? ImageToolTip
    {
        get => _imageToolTip;
        set => _imageToolTip = value;
    }

    public string Text
    {
        get => _text;
        set => _text = value;
    }

    public int? GetCount()
    {
        return _count;
    }

    public void SetCount(int? value)
    {
        _count = value;
    }

    public string DisplayText
    {
        get
        {
            var count = GetCount();
            // A null count makes the entry show its text. Otherwise it shows the label, a
            // separator string and the count, so the text is ignored whenever a count is set.
            if (!count.HasValue)
                return Text;

            return $"{GetCountLabel()}{ResourceStrings.ResolveString(548604189)}{GetCount()!.Value}";
        }
    }
}
