namespace Morph.CSContracts
{
    ///<summary>
    /// Salesforce export modes
    ///</summary>
    public enum SalesforceUpdateMode
    {
        ///<summary>
        /// Update exsiting records
        ///</summary>
        Update,
        ///<summary>
        /// Update or Insert records
        ///</summary>
        Upsert
    }
}
