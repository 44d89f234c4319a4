namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// Per-connector contract that participates in the capsule mechanism. It names where the
    /// connector's capsule lives, how it is identified and how it maps to the connector.
    /// </summary>
    public interface IDataConnectorCapsuleRouter
    {
        /// <summary>CLR type of the shared connector this router handles.</summary>
        Type ConnectorType { get; }

        /// <summary>CLR type of the capsule payload this router handles.</summary>
        Type CapsuleType { get; }

        /// <summary>
        /// Version of the capsule schema owned by this router.
        /// </summary>
        string CapsuleSchemaVersion { get; }

        /// <summary>
        /// Value that distinguishes one connector profile from another.
        /// Returns <see cref="String.Empty"/> when the connector has a single profile.
        /// </summary>
        string GetUiProfileKey(DataConnectorBase sharedConnector);

        /// <summary>
        /// True when this connector may store its credentials in a capsule that belongs to a server
        /// account.
        /// </summary>
        bool SupportsPerUser(DataConnectorBase sharedConnector);

        /// <summary>
        /// Opaque token for the part of the connector that requires shared authorization to be re-run
        /// when it changes.
        /// </summary>
        string ComputeAuthShapeFingerprint(DataConnectorBase sharedConnector);

        /// <summary>Constructs an empty capsule payload.</summary>
        object CreateEmptyCapsule();

        /// <summary>Projects shared and capsule settings into one connector object used by the UI and runtime.</summary>
        CapsuleProjectionResult Project(DataConnectorBase sharedConnectorClone, object capsule, bool hasUsableCapsule);

        /// <summary>Splits an edited connector object at save time.</summary>
        CapsuleSplitResult SplitForSave(DataConnectorBase currentSharedConnector, object currentCapsule, DataConnectorBase editedProjection);

        /// <summary>
        /// Tells SplitForSave and projection whether mutable fields belong to the repository or the
        /// capsule.
        /// </summary>
        CapsuleMutableStateMode GetMutableStateMode(DataConnectorBase sharedConnector);

        /// <summary>
        /// Converts submitted account-scope credential values into a new capsule payload.
        /// </summary>
        object MaterializeFromForm(
            DataConnectorBase sharedConnector,
            IReadOnlyDictionary<string, string> submittedValues,
            object currentCapsule);

        /// <summary>
        /// Extracts the values of the connector's credential fields, keyed by field name.
        /// </summary>
        IReadOnlyDictionary<string, string> ExtractFormValues(DataConnectorBase sharedConnector);

        /// <summary>Reads the editor field values of a connector, keyed by field name.</summary>
        IReadOnlyDictionary<string, string> ReadEditorFields(DataConnectorBase connector);

        /// <summary>Writes editor field values, keyed by field name, into a connector.</summary>
        void WriteEditorFields(DataConnectorBase connector, IReadOnlyDictionary<string, string> values);
    }
}
