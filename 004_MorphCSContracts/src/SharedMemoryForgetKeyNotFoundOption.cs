namespace Morph.CSContracts
{
    ///<summary>
    /// How to behave when a key doesn't exist in Forget command
    ///</summary>
    public enum SharedMemoryForgetKeyNotFoundOption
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
