namespace Morph.CSContracts.DataConnectors
{
    using Morph.CSContracts.DataConnectors.Capsules;

    /// <summary>
    /// Declarative capsule router for OneDrive.
    /// Field names are preserved as capsule fields;
    /// the capsule is marked as holding mutable state.
    /// </summary>
    public sealed class OneDriveCapsuleRouter : DeclarativeCapsuleRouter<OneDriveDataConnector, OneDriveUserCapsule>
    {
        /// <summary>
        /// Builds the route: shared sign-in settings stay on the connector, while token, user name
        /// and issue date are copied into the per-user capsule.
        /// </summary>
        protected override void Build(RouteBuilder<OneDriveDataConnector, OneDriveUserCapsule> b)
        {
            // Pin this router to the current capsule shape.
            b.SchemaVersion(614591606);
            b.UiProfile(KnownUiProfiles.MsalOauth);

            // Shared auth shape — values surfaced on the UDC contract.
            b.SharedAuthShape(c => c.ClientId);
            b.SharedAuthShape(c => c.Tenant);
            // Both file permission flags are listed separately, so each one is surfaced on its
            // own.
            b.SharedAuthShape(c => c.FilesReadWrite);
            b.SharedAuthShape(c => c.FilesReadWriteAll);

            // Capsule fields — same names on connector and capsule.
            b.Capsule(c => c.MsalString, e => e.MsalString);
            b.Capsule(c => c.UserPrincipalName, e => e.UserPrincipalName);
            b.Capsule(c => c.IssueDate, e => e.IssueDate);

            // Marks the stored capsule as changeable after it is created.
            b.CapsuleHasMutableState();
        }
    }
}
