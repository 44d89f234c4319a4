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
        InvalidPerUserConfiguration = 4,

        /// <summary>
        /// The names the capsule projection gives these states: the user capsule resolved (usable), the user not
        /// yet authorized, and a per-user credential asked for in a scope without a user (a job's).
        /// </summary>
        UserCredentialResolved = Available,

        NotAuthorized = AuthorizationRequired,

        NotAvailableForJobScope = UnavailableInSharedOnlyScope,

        /// <summary>
        /// A per-user connector whose capsule state tells nothing (the capsule projection gives it where the
        /// capsule does not apply).
        /// </summary>
        Unknown = 5
    }
}
