namespace Morph.DataServices.Expressions.Parsing
{
    public abstract partial class AstNode
    {
        /// <summary>
        /// True for a literal argument, a value written in the formula itself; the functions whose
        /// last argument must be constant (InvalidFunctionUsageVisitor) ask this.
        /// </summary>
        public bool IsConstNum => this.IsArgument;
    }
}
