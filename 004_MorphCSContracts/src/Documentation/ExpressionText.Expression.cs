namespace Morph.CSContracts.Documentation;

public partial class ExpressionText
{
    /// <summary>
    /// An expression that is not a constant, shown as it is written (new ExpressionText(Expression)).
    /// </summary>
    public ExpressionText(string text) : this(text, false)
    {
    }
}
