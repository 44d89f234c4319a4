/// <summary>
/// The state of a connector's credential capsule as the desktop's editor policy keeps it (CredentialSettings):
/// the server's capsule status (DataConnectorRepositoryManager.ParseStatus) or the desktop presets.
/// </summary>
internal enum CredentialKind
{
    Default,
    Available,
    Preview,
    Disabled,
    Unavailable,
    Persisted
}
