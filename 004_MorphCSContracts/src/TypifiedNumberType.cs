namespace Morph.CSContracts
{
    ///<summary>
    /// NumberValue type
    ///</summary>
    public enum TypifiedNumberType
    {
        ///<summary>
        /// Number
        ///</summary>
        Number,
        ///<summary>
        /// Parameter containing a number
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
