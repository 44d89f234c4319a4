using Morph.CSContracts.Encryption;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Drivers;

public class CredVaultSessionRepositoryTests
{
    /// <summary>Keeps session records in memory; the members the repository does not use are not needed.</summary>
    private sealed class MemoryVault : IDesktopCredentialVault
    {
        public Dictionary<string, string> Sessions { get; } = new();

        public string LoadServerSession(ServerIdentifier serverIdentity, SessionConsumer consumer) =>
            Sessions.TryGetValue(serverIdentity.ServerUrl + "|" + consumer, out var s) ? s : null;

        public void SaveServerSession(ServerIdentifier serverIdentity, string session, SessionConsumer consumer) =>
            Sessions[serverIdentity.ServerUrl + "|" + consumer] = session;

        public void DeleteServerSession(ServerIdentifier serverIdentifier, SessionConsumer consumer) =>
            Sessions.Remove(serverIdentifier.ServerUrl + "|" + consumer);

        public void SaveServerCredentials<T>(ServerIdentifier serverIdentity, T credentials) => throw new NotSupportedException();
        public T LoadServerCredentials<T>(ServerIdentifier serverIdentity) where T : class => throw new NotSupportedException();
        public string LoadUserPassword(string repositoryId) => throw new NotSupportedException();
        public void SaveUserPassword(string repositoryId, string password) => throw new NotSupportedException();
        public string LoadSpacePassword(string serverUrl, string spaceName) => throw new NotSupportedException();
        public void SaveSpacePassword(string serverUrl, string spaceName, string password) => throw new NotSupportedException();
        public bool SaveCredentialRecord<T>(string key, T value, string usage) => throw new NotSupportedException();
        public T LoadCredentialRecord<T>(string key, string usage) => throw new NotSupportedException();
        public T LoadGlobalCredentialRecord<T>(string key, string usage) => throw new NotSupportedException();
        public bool SaveGlobalCredentialRecord<T>(string key, T value, string usage) => throw new NotSupportedException();
        public void DeleteServerCredentials(ServerIdentifier serverIdentifier) => throw new NotSupportedException();
    }

    /// <summary>
    /// A session that may be kept is stored in the vault and read back, token and kind, by a new repository
    /// (a new start of the program); a session that may not be kept is never written.
    /// </summary>
    [Fact]
    public async Task A_persistable_session_is_read_back_from_the_vault_and_a_plain_one_is_not_stored()
    {
        var vault = new MemoryVault();
        var server = ServerIdentifier.FromHostPortCert("127.0.0.1", 6330, false, null);
        var other = ServerIdentifier.FromHostPortCert("127.0.0.2", 6330, false, null);
        var consumer = default(SessionConsumer);

        await new CredVaultSessionRepository(vault, consumer).PersistSessionAsync(PersitableApiSession.CreatePersitable("t-9", null, null), server, CancellationToken.None);
        await new CredVaultSessionRepository(vault, consumer).PersistSessionAsync(ApiSession.Create("t-1", null), other, CancellationToken.None);
        var restored = await new CredVaultSessionRepository(vault, consumer).GetCurrentPersistedSession(server, CancellationToken.None);

        Assert.IsType<PersitableApiSession>(restored);
        Assert.Equal("t-9", restored.AuthToken);
        Assert.Single(vault.Sessions);
        Assert.Null(await new CredVaultSessionRepository(vault, consumer).GetCurrentPersistedSession(other, CancellationToken.None));
    }

    /// <summary>
    /// The AD seamless sign-in asked to keep the user signed in (AutoSignInMigrator, the saved-credentials
    /// authenticator) gives a session the repository stores.
    /// </summary>
    [Fact]
    public async Task A_windows_session_kept_signed_in_is_stored()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var listening = listener;
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                var reply = context.Request.Url!.AbsolutePath.EndsWith("auth/nonce") ? "{\"Nonce\":\"n-1\"}" : "{\"Token\":\"t-7\"}";
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        });
        var vault = new MemoryVault();
        var server = ServerIdentifier.FromHostPortCert("127.0.0.1", new Uri(baseUrl).Port, false, null);
        using var client = new Morph.Server.Sdk.Client.MorphServerApiClient(new Uri(baseUrl + "/"));

        var session = await client.OpenSessionAsync(new AdSeamlessIdP("Windows", null, true), true, CancellationToken.None);
        await new CredVaultSessionRepository(vault, default(SessionConsumer)).PersistSessionAsync(session, server, CancellationToken.None);

        Assert.Equal("t-7", (await new CredVaultSessionRepository(vault, default(SessionConsumer)).GetCurrentPersistedSession(server, CancellationToken.None))?.AuthToken);
    }
}
