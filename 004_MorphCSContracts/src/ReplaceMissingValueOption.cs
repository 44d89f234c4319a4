namespace Morph.CSContracts
{
    ///<summary>
    /// The Replace missing values option
    ///</summary>
    public enum ReplaceMissingValueOption
    {
        ///<summary>
        /// Fail
        ///</summary>
        Fail,

        ///<summary>
        /// Ignore
        ///</summary>
        Ignore
    }
}
