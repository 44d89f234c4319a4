namespace Morph.ServerLink;

/// <summary>
/// The sign-in a user picks in ConnectToServerDialog: a server user (the server's internal
/// identity provider), an external account (AD seamless or an interactive external provider),
/// or anonymous.
/// </summary>
internal enum LoginMode
{
    SelectedInternalIdp,
    SelectedExternalIdp,
    SelectedAnonymous,
}
