/*
 * The plain inline text item; it only forwards its constructors to the base.
 */
namespace Morph.CSContracts.Documentation;

public class Text : ParagraphItemBase
{
    public Text()
    {
    }

    public Text(string text) : base(text)
    {
    }

    public Text(string text, string? linkTarget, bool isLinkExternal = false) : base(text, linkTarget, isLinkExternal)
    {
    }
}
