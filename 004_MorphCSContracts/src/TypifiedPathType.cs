namespace Morph.CSContracts
{
    ///<summary>
    /// Typified path type
    ///</summary>
    public enum TypifiedPathType
    {
        ///<summary>
        /// Path
        ///</summary>
        Path,
        ///<summary>
        /// Parameter containing a path
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
