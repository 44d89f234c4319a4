/*
 * Inline module name; with hasLink its link target is a decoded fixed prefix plus the raw text.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

public class ModuleNameText : ParagraphItemBase
{
    public ModuleNameText(string text, bool hasLink = true) : base(text)
    {
        if (hasLink)
        {
            LinkTarget = EncodedStrings.Decode(14774127) + text;
        }
    }

    public override string ToString()
    {
        return ContractsUtil.ModuleName(this.Text);
    }
}
