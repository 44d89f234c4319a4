using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// Represents the text item within a pragraph that wraps an expression.
/// </summary>
public partial class ExpressionText : ParagraphItemBase
{
    public ExpressionText(string text, bool isConstant) : base(text)
    {
        IsConstant = isConstant;
    }

    /// <summary>
    /// Gets a value indicating whether the expression is constant (atomic) or not.
    /// </summary>
    public bool IsConstant { get; set; }

    /// <summary>
    /// Returns the text quoted if it is of a constant type
    /// (string, sql data time, date), or in its native format otherwise (numbers, booleans).
    /// </summary>
    public override string ToString()
    {
        // The renderer displays items through ToString, so this decides the shown text. Only
        // constants go through FormatValue for quoting, and other expressions appear verbatim.
        if (IsConstant)
            return ContractsUtil.FormatValue(Text);
        else
            return Text;
    }
}
