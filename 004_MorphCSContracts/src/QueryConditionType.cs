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
        Custom
    }
}
