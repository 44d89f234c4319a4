/// <summary>
/// How the connector editor may be used under the editor policy (CredentialSettings): the desktop presets
/// (Default, Prompt), the server's editor modes (DataConnectorRepositoryManager.ParseEditorMode) and the modes
/// the connector dialog checks (DataConnectorDialogBase).
/// </summary>
internal enum CredentialMode
{
    Default,
    Prompt,
    Open,
    Controlled,
    Protected,
    ProvisionDialog,
    RestrictedEditor
}
