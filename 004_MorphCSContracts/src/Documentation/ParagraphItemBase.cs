/*
 * Base for inline paragraph pieces: text (null becomes empty), an optional link target and an
 * external-link flag. ToString returns the raw text unless a subclass formats it.
 */
namespace Morph.CSContracts.Documentation;

public abstract class ParagraphItemBase
{
    public ParagraphItemBase()
    {
    }

    public ParagraphItemBase(string text)
    {
        Text = text ?? string.Empty;
    }

    public ParagraphItemBase(string text, string? linkTarget, bool isLinkExternal = false)
    {
        Text = text ?? string.Empty;
        LinkTarget = linkTarget;
        IsLinkExternal = isLinkExternal;
    }

    public string Text { get; set; } = string.Empty;
    public virtual string? LinkTarget { get; set; }
    public bool IsLinkExternal { get; set; }

    public override string ToString()
    {
        return this.Text;
    }
}
