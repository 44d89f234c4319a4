namespace Morph.CSContracts
{
    ///<summary>
    /// Series style
    ///</summary>
    public enum SeriesStyle
    {
        ///<summary>
        /// Line
        ///</summary>
        Line,

        ///<summary>
        /// Bar
        ///</summary>
        Bar,

        ///<summary>
        /// Dot
        ///</summary>
        Dot,

        ///<summary>
        /// Dash
        ///</summary>
        Dash
    }
}
