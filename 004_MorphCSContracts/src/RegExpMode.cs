namespace Morph.CSContracts
{
    ///<summary>
    /// Regular expression extraction mode enum
    ///</summary>
    public enum RegExpMode
    {
        ///<summary>
        /// First match
        ///</summary>
        FirstMatch = 0,

        ///<summary>
        /// All matches
        ///</summary>
        AllMatches = 1
    }
}
