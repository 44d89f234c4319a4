namespace Morph.CSContracts
{
    ///<summary>
    /// Result set entity condition type.
    ///</summary>
    public enum QueryConditionType
    {
        ///<summary>
        /// Query builder
        ///</summary>
        ConditionBuilder,

        ///<summary>
        /// Custom SQL
        ///</summary>
        Custom,
        // The names the database readers and dialects use for the condition tree (no SQL text)
        Complex = ConditionBuilder,
        None = ConditionBuilder,
        CustomExpression = ConditionBuilder
    }
}
