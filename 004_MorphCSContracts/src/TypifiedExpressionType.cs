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
        Constant,

        ///<summary>
        /// The name the desktop reads for a precalculated expression: its value is stored as is (a constant)
        ///</summary>
        percalculated = Constant
    }
}
