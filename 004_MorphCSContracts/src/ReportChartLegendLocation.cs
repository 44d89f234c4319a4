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
        None,

        /// <summary>
        /// None under the name the chart report page reads.
        /// </summary>
        Hidden = None
    }
}
