namespace Morph.CSContracts
{
    ///<summary>
    /// SharePointListDeleteMode
    ///</summary>
    public enum SharePointListDeleteMode
    {
        ///<summary>
        /// Delete rows with ids in column
        ///</summary>
        RowsWithIdsInColumn,
        ///<summary>
        /// Delete all rows
        ///</summary>
        AllRows
    }
}
