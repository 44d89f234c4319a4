namespace Morph.CSContracts
{
    ///<summary>
    /// NamedValue type
    ///</summary>
    public enum TypifiedNamedValueType
    {
        ///<summary>
        /// Static name
        ///</summary>
        Text,
        ///<summary>
        /// Parameter containing a name
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
