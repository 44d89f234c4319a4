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
        CrossTable,

        ///<summary>
        /// The table shows its actions only (the workspace then offers the abandon and apply buttons); set by nothing yet
        ///</summary>
        ActionsOnly,

        // The names the workspace table and the column bar read for the table mode
        DataGrid = Table,
        Plain = Table,
        // The name the workflow app control derives a plain table with (beside Chart)
        File = Table,
        // The name the side bar reads for the cross table view
        CrossTableChart = CrossTable,
        // The names the workspace menu derives with: its three derive pairs (data, columns, chart) match the
        // table's own derive menu (table, cross table, chart)
        Data = Table,
        Columns = CrossTable
    }
}
