namespace Morph.CSContracts
{
    ///<summary>
    /// Typified expression type.
    ///</summary>
    public enum TypifiedExpressionType
    {
        ///<summary>
        /// Calculation expression
        ///</summary>
        Expression,

        ///<summary>
        /// Constant
        ///</summary>
        Constant
    }
}
