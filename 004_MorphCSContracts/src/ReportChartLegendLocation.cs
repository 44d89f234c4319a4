namespace Morph.CSContracts
{
    ///<summary>
    /// Chart legend location
    ///</summary>
    public enum ReportChartLegendLocation
    {
        ///<summary>
        /// Bottom
        ///</summary>
        Bottom,

        ///<summary>
        /// None
        ///</summary>
        None
    }
}
