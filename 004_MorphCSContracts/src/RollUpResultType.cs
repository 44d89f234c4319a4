namespace Morph.CSContracts
{
    ///<summary>
    /// Result type
    ///</summary>
    public enum RollUpResultType
    {
        ///<summary>
        /// Update an existing column with the result
        ///</summary>
        UpdateColumn,

        ///<summary>
        /// Create a new column for the result
        ///</summary>
        NewColumn
    }
}
