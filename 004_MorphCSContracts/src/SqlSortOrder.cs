namespace Morph.CSContracts
{
    ///<summary>
    /// Sorting order options
    ///</summary>
    public enum SqlSortOrder
    {
        ///<summary>
        /// None
        ///</summary>
        None,

        ///<summary>
        /// Ascending
        ///</summary>
        Ascending,

        ///<summary>
        /// Descending
        ///</summary>
        Descending
    }
}
