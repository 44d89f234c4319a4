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
        Dash,

        ///<summary>
        /// Area: a line with the area down to the baseline filled
        ///</summary>
        Area,

        ///<summary>
        /// Scatter: the values as points, drawn as dots
        ///</summary>
        Scatter
    }
}
