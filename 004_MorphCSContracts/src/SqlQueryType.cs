namespace Morph.CSContracts
{
    ///<summary>
    /// Query type
    ///</summary>
    public enum SqlQueryType
    {
        ///<summary>
        /// Query builder
        ///</summary>
        QueryBuilder,

        ///<summary>
        /// Custom SQL
        ///</summary>
        CustomSql
    }
}
