/*
 * Inline table name; with hasLink its link target is a decoded fixed prefix plus the raw text.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

public class TableNameText : ParagraphItemBase
{
    public TableNameText(string text, bool hasLink = true) : base(text)
    {
        if (hasLink)
        {
            LinkTarget = EncodedStrings.Decode(14751384) + text;
        }
    }

    public override string ToString()
    {
        return ContractsUtil.TableName(this.Text);
    }
}
