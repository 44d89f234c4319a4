/*
 * Holds one process-wide session repository, authenticator and connection provider, all backed by
 * the global credential vault. It exposes them along with shortcuts that open or reuse a server
 * connection, one for the space selected in the server link manager and one for a given data
 * connector's settings. Session info requests pass straight to the provider.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using System.Threading;
using System.Threading.Tasks;

public sealed class ServerConnections
{
    private static readonly IPersistentSessionRepository _sessionRepository = new CredVaultSessionRepository(Morph.Global.CredentialVault, SessionConsumer.Desktop);
    private static readonly IPersistentAuthenticator _authenticator = new CredVaultNoninteractiveAuthenticator(Morph.Global.CredentialVault);
    /// <summary>
    /// Declared after the two fields it reads. Static field initializers run in textual order, so
    /// moving this line above them would hand null to the provider.
    /// </summary>
    private static readonly ServerConnectionProvider _connectionProvider = new ServerConnectionProvider(GetSessionRepository(), GetAuthenticator(), AutoSignInMigration.GetInstance());

    public static IPersistentSessionRepository GetSessionRepository()
    {
        return _sessionRepository;
    }

    public static IPersistentAuthenticator GetAuthenticator()
    {
        return _authenticator;
    }

    public static ServerConnectionProvider GetConnectionProvider()
    {
        return _connectionProvider;
    }

    public static async Task<IServerConnection> GetConnectionAsync(CancellationToken cancellationToken)
    {
        return await GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancellationToken);
    }

    public static async Task<IServerConnection> GetConnectionFromConnectorAsync(MorphServerDataConnector connector, CancellationToken cancellationToken)
    {
        return await GetConnectionProvider().GetOrOpenConnectionAsync(ConnectorConnectionSpec.From(connector), cancellationToken);
    }

    public static Task<ServerSessionInfo> GetServerSessionInfoAsync(ApiSession session, ServerIdentifier serverIdentifier, CancellationToken cancellationToken)
    {
        return GetConnectionProvider().GetSessionInfoAsync(session, serverIdentifier, cancellationToken);
    }
}
