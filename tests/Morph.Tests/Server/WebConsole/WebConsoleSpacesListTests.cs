using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The space list of the desktop's server link (010 ServerLinkManager.GetServerSpacesAsync, which the server link
// editor shows before a space is chosen to publish to): the 005 server SDK client waits for the server's status to be
// ready, then lists the server's spaces (api/v1/spaces/list), each with its name and its sign-in kinds.
[Collection("Licensing service")]
public class WebConsoleSpacesListTests
{
    [Fact]
    public async Task The_sdk_client_lists_the_spaces_of_a_ready_server()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var sdk = new MorphServerApiClient(new System.Uri(address));

        var status = await sdk.GetServerStatusAsync(CancellationToken.None);
        var spaces = await sdk.GetSpacesListAsync(CancellationToken.None);

        Assert.Equal(ServerStatusCode.Ok, status.StatusCode);
        var space = Assert.Single(spaces.Items, s => s.SpaceName == "Default");
        Assert.NotNull(space.SpaceAuthenticationProviderTypes);
    }

    // A user enrolled into the Default space (alice) signed in through the connection provider as the server link's sign-in
    // dialog does; the provider keeps her session for the space.
    internal static async Task<(ServerConnectionProvider Provider, ServerSpaceIdentifier Space)> SignedIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, string systemFolder)
    {
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var client = new System.Net.Http.HttpClient { BaseAddress = new System.Uri(address) };
        using var admin = WebConsoleNewUserTests.AdminSocket(systemFolder);
        var token = await WebConsoleNewUserTests.Administrator(client, admin);
        var user = WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(await client.SendAsync(WebConsoleNewUserTests.Post(token,
            "/api/v1/identity-management/user-accounts", new { UserName = "alice", UserAccountState = "Active", EnrollIntoSpaces = new[] { "Default" } }))), "UserId");
        await client.SendAsync(WebConsoleNewUserTests.Post(token, $"/api/v1/identity-management/users/{user}/internal-identity/password",
            new { PasswordHash = WebConsoleSignInTests.HexSha256("s3cret-pw").ToLowerInvariant() }));
        var sessions = new InMemoryPersistentSessionRepository();
        var provider = new ServerConnectionProvider(sessions, new CredVaultNoninteractiveAuthenticator(null), NoAutoSignInMigrationRepository.Instance);
        var space = ServerSpaceIdentifier.PersistentOrAnonymous(address, "Default", null);
        var session = await provider.OpenSession(space.GetServerIdentity(), new ServerCredentialsContainer
            { Type = ServerCredentialsContainer.CredentialType.InternalIdP, InternalIdpUsername = "alice", InternalIdpPassword = "s3cret-pw" }, CancellationToken.None);
        await sessions.PersistSessionAsync(session, space.GetServerIdentity(), CancellationToken.None);
        return (provider, space);
    }

    // The connection the publish dialog takes with the server link chosen (ServerLinkSettingsControl): the server link
    // keeps the session its sign-in opened with the user's name and password (ServerLinkControl: PersistSessionAsync),
    // and the connection of the selected space (ServerConnections.GetConnectionAsync) is the user's personal connection
    // over that session: the spaces the user may reach, and the space's project files. The session is opened as the
    // sign-in dialog opens it (ServerConnectionProvider.OpenSession with the user's name and password), through the
    // internal provider the server lists (api/v1/auth/idp-list).
    [Fact]
    public async Task A_signed_in_user_gets_the_connection_of_the_server_link_space()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        File.WriteAllText(Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "orders.morph"), "x");
        var (provider, space) = await SignedIn(factory, systemFolder);
        using var _ = provider;
        var connection = await provider.GetOrOpenConnectionAsync(space, CancellationToken.None);
        var browsing = await connection.ApiClient.SpaceBrowseAsync(connection.ApiSession, connection.SpaceName, "/", CancellationToken.None);

        Assert.True(connection.HasAccessToSpace("Default"));
        Assert.Contains(browsing.Files, f => f.Name == "orders.morph" && f.Extension == ".morph");
    }
}
