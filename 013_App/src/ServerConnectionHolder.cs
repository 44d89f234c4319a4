using Morph.CSContracts.Encryption;
using Morph.DataDrivers.MorphServer;
using Microsoft.FSharp.Core;

/// <summary>
/// Holds the credential repositories and the single server connection provider
/// that are shared by the Launcher.
/// </summary>
public sealed partial class ServerConnectionHolder
{
    /// <summary>
    /// Static fields initialize in declaration order, so both credential vault objects exist before
    /// the connection provider below is built.
    /// </summary>
    private static readonly IPersistentSessionRepository CredVaultSessionRepo =
        new CredVaultSessionRepository(AppState.GetMorphEncryptionCertificate(),
            SessionConsumer.Launcher);
    private static readonly IPersistentAuthenticator CredVaultNonInteractiveAuthenticator =
        new CredVaultNoninteractiveAuthenticator(AppState.GetMorphEncryptionCertificate());

    /// <summary>
    /// Only one connection to the server is created, and it is kept
    /// throughout the lifetime of this process.
    /// </summary>
    private static readonly ServerConnectionProvider ServerConnectionProvider =
        new(BuildSignInPagePersistentCreds(),
            CreateInteractiveAuthenticator(),
            NoAutoSignInMigrationRepository.Instance);
}
