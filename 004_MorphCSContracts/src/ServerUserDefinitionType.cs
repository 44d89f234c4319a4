namespace Morph.CSContracts
{
    ///<summary>
    /// EWS impersonation definition mode
    ///</summary>
    public enum ServerUserDefinitionType
    {
        ///<summary>
        /// Server user
        ///</summary>
        Explicit,
        ///<summary>
        /// Parameter containing server user
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
