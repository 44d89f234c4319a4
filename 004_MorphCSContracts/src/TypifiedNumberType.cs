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
        FirstValue,
        // The names the number's type popup (TypifiedNumberEditor in 010 FileLocationTaskies.cs) reads for its
        // three options: the typed or picked number, a parameter and a first value.
        Local = Number,
        Http = Parameter,
        Ftp = FirstValue
    }
}
