namespace Morph.CSContracts
{
    ///<summary>
    /// Sorting order with none
    ///</summary>
    public enum SortOrderWithNone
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
