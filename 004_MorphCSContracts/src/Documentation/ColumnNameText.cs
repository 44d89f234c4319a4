/*
 * A documentation paragraph item whose ToString formats its text through ContractsUtil.ColumnName.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation
{
    public class ColumnNameText : ParagraphItemBase
    {
        public ColumnNameText(string text)
            : base(text)
        { }

        public override string ToString()
        {
            return ContractsUtil.ColumnName(this.Text);
        }
    }
}
