namespace Morph.CSContracts
{
    ///<summary>
    /// Tableau export modes
    ///</summary>
    public enum TableauExportMode
    {
        ///<summary>
        /// File
        ///</summary>
        File,

        ///<summary>
        /// Tableau server
        ///</summary>
        Server
    }
}
