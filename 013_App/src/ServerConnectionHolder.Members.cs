using Morph.DataDrivers.MorphServer;

/// <summary>
/// The accessors of ServerConnectionHolder: its one connection provider, and the session store and authenticator
/// it is built on (both on the credential vault, as the desktop ServerConnections has them).
/// </summary>
public sealed partial class ServerConnectionHolder
{
    public static ServerConnectionProvider GetConnectionService()
    {
        return ServerConnectionProvider;
    }

    private static IPersistentSessionRepository BuildSignInPagePersistentCreds()
    {
        return CredVaultSessionRepo;
    }

    private static IPersistentAuthenticator CreateInteractiveAuthenticator()
    {
        return CredVaultNonInteractiveAuthenticator;
    }
}
