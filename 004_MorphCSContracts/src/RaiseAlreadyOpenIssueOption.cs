namespace Morph.CSContracts
{
    ///<summary>
    /// Option defining what to do when another instance of RaiseDesiredState is found with the same client and key assigned values
    ///</summary>
    public enum RaiseAlreadyOpenIssueOption
    {
        ///<summary>
        /// No
        ///</summary>
        No,
        ///<summary>
        /// Yes
        ///</summary>
        Yes,
        ///<summary>
        /// Use Idempotency Key
        ///</summary>
        UseIdempotencyKey,
    }
}
