namespace Morph.CSContracts
{
    ///<summary>
    /// DatetimeValue type
    ///</summary>
    public enum TypifiedDateType
    {
        ///<summary>
        /// Date
        ///</summary>
        Date,
        ///<summary>
        /// Parameter containing a datetime
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
