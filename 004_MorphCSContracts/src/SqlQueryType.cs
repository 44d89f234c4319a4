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
        CustomSql,
        // The names the database readers and drivers use for a query-builder query
        Select = QueryBuilder,
        SingleSourceTable = QueryBuilder,
        Sql = QueryBuilder,
        Model = QueryBuilder
    }
}
