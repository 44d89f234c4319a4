namespace Morph.CSContracts
{
    ///<summary>
    /// Task type
    ///</summary>
    public enum TableauTaskType
    {
        ///<summary>
        /// Datasource
        ///</summary>
        Datasource,

        ///<summary>
        /// Workbook
        ///</summary>
        Workbook
    }
}
