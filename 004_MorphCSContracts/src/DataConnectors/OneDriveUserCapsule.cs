namespace Morph.CSContracts.DataConnectors
{
    using System;

    /// <summary>
    /// Per-user capsule for OneDrive.
    /// Holds the per-user MSAL string, UPN and issue date.
    /// </summary>
    public sealed class OneDriveUserCapsule
    {
        /// <summary>
        /// Defaults to empty rather than null, so a new capsule never holds a null token.
        /// </summary>
        public string MsalString { get; set; } = string.Empty;

        public string UserPrincipalName { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a capsule can exist before any issue date is set.
        /// </summary>
        public DateTime? IssueDate { get; set; }
    }
}
