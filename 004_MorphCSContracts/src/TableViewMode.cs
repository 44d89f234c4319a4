namespace Morph.CSContracts
{
    ///<summary>
    /// Table view mode
    ///</summary>
    public enum TableViewMode
    {
        ///<summary>
        /// Table
        ///</summary>
        Table,

        ///<summary>
        /// Chart
        ///</summary>
        Chart,

        ///<summary>
        /// CrossTable
        ///</summary>
        CrossTable
    }
}
