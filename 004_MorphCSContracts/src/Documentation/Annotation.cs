namespace Morph.CSContracts.Documentation;

/// <summary>
/// Annotation displayed at the bottom of sections.
/// </summary>
public class Annotation : SectionItemBase
{
    public Annotation(string text)
    {
        Text = text;
    }

    public Annotation(string text, Link link) : this(text)
    {
        Link = link;
    }

    string _text = string.Empty;
    public string Text {
        get { return _text; }
        set { _text = value; }
    }

    Link? _link;
    public Link? Link
    {
        get { return _link; }
        set { _link = value; }
    }

    /// <summary>
    /// Returns true if the annotation has no text or link
    /// </summary>
    public bool IsEmpty
    {
        // Empty only when there is no text and either no link or a link without a URL, so a link
        // carrying only a label still counts as empty.
        get { return string.IsNullOrEmpty(Text) && (Link == null || string.IsNullOrEmpty(Link.Url)); }
    }
}
