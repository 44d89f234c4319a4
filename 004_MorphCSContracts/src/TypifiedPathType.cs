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
        FirstValue,
        ///<summary>
        /// A path taken as the text it is, not made absolute
        ///</summary>
        Text,
        ///<summary>
        /// Parameter of the environment the project runs in, not resolved when the project is read
        ///</summary>
        EnvironmentParameter
    }
}
