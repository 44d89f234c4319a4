namespace Morph.CSContracts
{
    ///<summary>
    /// What the lines of a filter are sorted by: nothing, their value, or their count
    ///</summary>
    public enum FilterSortColumn
    {
        ///<summary>
        /// None
        ///</summary>
        None,

        ///<summary>
        /// Value
        ///</summary>
        Value,

        ///<summary>
        /// Count
        ///</summary>
        Count
    }
}
