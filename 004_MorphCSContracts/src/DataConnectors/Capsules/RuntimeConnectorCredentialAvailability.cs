namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// Diagnostic result for a connector credential authorization snapshot.
    /// </summary>
    public enum RuntimeConnectorCredentialAvailability
    {
        /// <summary>
        /// The configured credential source contains usable credentials for the non interactive run.
        /// </summary>
        Available = 0,

        /// <summary>
        /// The caller must establish authorization before the connector can run.
        /// </summary>
        AuthorizationRequired = 1,

        /// <summary>
        /// A stored credential or authorization state is stale and requires refresh.
        /// </summary>
        Stale = 2,

        /// <summary>
        /// The selected credential scope cannot be used in this context.
        /// </summary>
        UnavailableInSharedOnlyScope = 3,

        /// <summary>
        /// The persisted connector shape is not valid for the selected scope.
        /// </summary>
        InvalidPerUserConfiguration = 4
    }
}
