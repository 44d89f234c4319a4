namespace Morph.CSContracts
{
    ///<summary>
    /// Power BI report page mode
    ///</summary>
    public enum PowerBiReportPageMode
    {
        ///<summary>
        /// All pages
        ///</summary>
        AllPages,

        ///<summary>
        /// Selected page
        ///</summary>
        SelectedPage
    }
}
