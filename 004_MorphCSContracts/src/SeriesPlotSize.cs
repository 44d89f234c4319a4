namespace Morph.CSContracts
{
    ///<summary>
    /// Series plot size
    ///</summary>
    public enum SeriesPlotSize
    {
        ///<summary>
        /// Small
        ///</summary>
        Small,
        ///<summary>
        /// Medium
        ///</summary>
        Medium,
        ///<summary>
        /// Big
        ///</summary>
        Big
    }
}
