namespace Morph.CSContracts
{
    ///<summary>
    /// Sorting order
    ///</summary>
    public enum SortOrder
    {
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
