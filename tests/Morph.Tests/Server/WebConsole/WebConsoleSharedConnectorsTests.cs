using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A shared connector saved in a space over HTTP (api/v1/space/{space}/connectors, as a current client calls it: the
// protection headers, a client of 5.9.9, signed in as an administrator) and listed back; the list for an older client
// (5.5) keeps the connector's text as it is, since the legacy V1 form it would be rewritten to is not known here.
public class WebConsoleSharedConnectorsTests
{
    // The test server has no connection: the remote address the controller names an anonymous caller by is the
    // loopback one here, as under Kestrel on 127.0.0.1.
    internal sealed class LoopbackCaller : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextStep) =>
            {
                context.Connection.RemoteIpAddress = System.Net.IPAddress.Loopback;
                return nextStep(context);
            });
            next(app);
        };
    }

    private static string HexSha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    // A user of the server's own identity provider (as WebConsoleSignInTests makes one) given a role in the Default
    // space that reads and edits its connectors (or has the permissions given), signed in through the API: gives its
    // session token.
    internal static async Task<string> SignIn(IServiceProvider services, HttpClient client, params SpaceRolePermission[] permissions)
    {
        var passwordHash = HexSha256("s3cret-pw").ToLowerInvariant();
        var keys = services.GetRequiredService<IDbSignatureKeyConfiguration>();
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var userId = UserId.GenerateNew();
            scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(userId,
                new UserAccountContent(UserName.FromString("Alice"), null, null, null, UserAccountState.Active), "alice",
                new UserPermissionConfiguration(Array.Empty<ServerWideUserPermission>())));
            scope.UserIntIdentitiesRepository.SetUserIntIdentity(new SetUserIntIdentityDbRequest(userId,
                services.GetRequiredService<ICryptoUtil>().EncryptAes256StringSalted(passwordHash, keys.GetInternalIdPHashCryptKey()),
                UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew()), DateTime.UtcNow));
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
                new RoleContent("Editors", null, new SpaceRolePermissionsConfiguration(permissions.Length > 0 ? permissions : new[] { SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryCreateEditDeleteConnectors }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(userId), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }

        var nonce = (string)JObject.Parse(await (await client.PostAsJsonAsync("/api/v1/auth/nonce", new { UserName = "alice" })).Content.ReadAsStringAsync())
            .GetValue("Nonce", StringComparison.OrdinalIgnoreCase)!;
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return (string)JObject.Parse(await login.Content.ReadAsStringAsync()).GetValue("Token", StringComparison.OrdinalIgnoreCase)!;
    }

    internal static HttpRequestMessage Request(HttpMethod method, string token, string clientVersion, HttpContent? content = null) =>
        new(method, "/api/v1/space/Default/connectors")
        {
            Content = content,
            Headers =
            {
                { "X-TordaNix-Auth", token },
                { "X-Protection-Otp-Type", "StaticV1" }, { "X-Protection-Otp-Value", "<protection-otp-value>" },
                { "X-Client-Id", "Desktop/" + clientVersion }, { "X-Client-Sdk", "Sdk/" + clientVersion },
            },
        };

    [Fact]
    public async Task A_shared_connector_saved_in_a_space_is_listed()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-connectors-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await SignIn(factory.Services, client);
        var id = Guid.NewGuid();
        var xml = "<PostgreSqlDataConnector name=\"Sales db\" />";

        var saved = await client.SendAsync(Request(HttpMethod.Post, token, "5.9.9", JsonContent.Create(new
        {
            Id = id,
            ConnectorData = new { Class = "PostgreSqlDataConnector", Name = "Sales db", ProjectVersion = "1", XmlValue = xml },
        })));
        var savedBody = await saved.Content.ReadAsStringAsync();
        var listed = await client.SendAsync(Request(HttpMethod.Get, token, "5.9.9"));
        var listedBody = await listed.Content.ReadAsStringAsync();
        var older = await (await client.SendAsync(Request(HttpMethod.Get, token, "5.5"))).Content.ReadAsStringAsync();

        Assert.True(saved.IsSuccessStatusCode, savedBody);
        Assert.True(listed.IsSuccessStatusCode, listedBody);
        Assert.Contains(id.ToString(), listedBody);
        Assert.Contains("Sales db", listedBody);
        // What the user may do, as its role in the space gives it: list and edit, but not copy.
        Assert.Contains("\"CreateConnector\"", listedBody);
        Assert.DoesNotContain("CopyToClipboardConnector", listedBody);
        Assert.Contains(id.ToString(), older);
    }

    // A connector whose credentials are kept per user (each user's capsule) is created only by a client that splits
    // them off (6.1 on); an older client, which would save the credentials in the shared connector, is refused. The
    // connector is posted as the connector saves itself.
    [Fact]
    public async Task A_per_user_connector_from_an_older_client_is_refused()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-connectors-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await SignIn(factory.Services, client);
        var connector = new MySqlDataConnector { Name = "Sales db", ConnectorCredentialScope = ConnectorCredentialScope.PerUser };

        var saved = await client.SendAsync(Request(HttpMethod.Post, token, "5.9.9", JsonContent.Create(new
        {
            connector.Id,
            ConnectorData = new { Class = "MySqlDataConnector", Name = "Sales db", ProjectVersion = "1", XmlValue = connector.Save("MySqlDataConnector").ToString() },
        })));

        Assert.Equal(403, (int)saved.StatusCode);
        Assert.Contains("requires an updated client", await saved.Content.ReadAsStringAsync());
    }

    // A shared connector created, changed and deleted by a current client (6.1 on: a change or delete takes the share
    // token of the list) is told to the bus: the user actions journal lists each step.
    [Fact]
    public async Task A_shared_connectors_changes_are_journaled()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-connectors-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, LoopbackCaller>()));
        using var client = factory.CreateClient();
        // The desktop of 6.1, as it names itself: it signs in as a user (else an API call's session).
        client.DefaultRequestHeaders.Add("X-Client-Id", "TordaNix Desktop/6.1");
        var token = await SignIn(factory.Services, client);
        var id = Guid.NewGuid();
        var data = new { Class = "PostgreSqlDataConnector", Name = "Sales db", ProjectVersion = "1", XmlValue = "<PostgreSqlDataConnector name=\"Sales db\" />" };
        // The share token of the connector, read as sent (not as a date).
        async Task<string> ShareToken() => (string)Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(
            await (await client.SendAsync(Request(HttpMethod.Get, token, "6.1"))).Content.ReadAsStringAsync(),
            new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })!
            .GetValue("Values", StringComparison.OrdinalIgnoreCase)!.Single()["editorPolicy"]!["sharedSaveToken"];
        HttpRequestMessage To(HttpRequestMessage request, string path)
        {
            request.RequestUri = new Uri("/api/v1/space/Default/connectors/" + path, UriKind.Relative);
            return request;
        }

        var created = await client.SendAsync(Request(HttpMethod.Post, token, "6.1", JsonContent.Create(new { Id = id, ConnectorData = data })));
        var updated = await client.SendAsync(To(Request(HttpMethod.Put, token, "6.1", JsonContent.Create(new { ConnectorData = data, SharedSaveToken = await ShareToken(), WritePasswordHash = "" })), id.ToString()));
        var deleted = await client.SendAsync(To(Request(HttpMethod.Post, token, "6.1", JsonContent.Create(new { SharedSaveToken = await ShareToken(), WritePasswordHash = "" })), $"delete/{id}"));
        var adminHash = WebConsoleSignInTests.CreateUser(factory.Services, "Bob", "s3cret-pw");
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "bob", Password = HexSha256(adminHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var admin = WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token");
        string[] journaled = null;
        for (var i = 0; i < 50 && journaled?.Length != 3; i++)
        {
            await Task.Delay(100);
            var userActions = await WebConsoleSignInTests.Json(await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/journal/user-actions/all/Backward", admin)));
            journaled = userActions["values"]!.Select(v => WebConsoleSignInTests.Field(v, "eventName")).Where(n => n.StartsWith("Connector")).ToArray();
        }

        Assert.Equal(new[] { 200, 200, 204 }, new[] { (int)created.StatusCode, (int)updated.StatusCode, (int)deleted.StatusCode });
        Assert.Equal(new[] { "ConnectorCreatedEvent", "ConnectorDeletedEvent", "ConnectorUpdatedEvent" }, journaled.Order());
    }

    // A user's own sign-in to a per-user connector given in the web console (api/v1/space/{space}/web-connectors, once
    // the administrator has switched the space's connectors feature on): the name is shown back, not the password, and
    // the removed sign-in leaves the connector waiting for one.
    [Fact]
    public async Task A_users_own_sign_in_to_a_per_user_connector_is_saved_and_removed_in_the_web_console()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-connectors-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await SignIn(factory.Services, client, SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryCreateEditDeleteConnectors, SpaceRolePermission.RepositoryAuthorizePerUser);
        var adminHash = WebConsoleSignInTests.CreateUser(factory.Services, "Carol", "s3cret-pw");
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var admin = WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "carol", Password = HexSha256(adminHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");
        await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, "/api/v1/spaces/default") { Headers = { { "X-TordaNix-Auth", admin } },
            Content = new StringContent("[{\"op\":\"replace\",\"path\":\"/featuresConfiguration/connectors/enabled\",\"value\":true}]", Encoding.UTF8, "application/json-patch+json") });
        var connector = new MySqlDataConnector { Name = "Sales db", ConnectorCredentialScope = ConnectorCredentialScope.PerUser };
        await client.SendAsync(Request(HttpMethod.Post, token, "6.1", JsonContent.Create(new
            { connector.Id, ConnectorData = new { Class = "MySqlDataConnector", Name = "Sales db", ProjectVersion = "1", XmlValue = connector.Save("MySqlDataConnector").ToString() } })));
        HttpRequestMessage Capsule(HttpMethod method, object? body = null) => new(method, $"/api/v1/space/default/web-connectors/{connector.Id}/capsule")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = body == null ? null : JsonContent.Create(body) };
        async Task<JToken> Listed() => JObject.Parse(await (await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/default/web-connectors", token))).Content.ReadAsStringAsync())["values"]!.Single();

        var saved = await client.SendAsync(Capsule(HttpMethod.Post, new { uiProfileKey = "username-password", values = new Dictionary<string, string> { ["username"] = "ann", ["password"] = "db-pw" } }));
        var withSignIn = await Listed();
        var removed = await client.SendAsync(Capsule(HttpMethod.Delete));
        var without = await Listed();

        Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
        Assert.Equal("Resolved", (string)withSignIn["editorPolicy"]!["capsuleStatus"]!);
        Assert.Equal("{\"username\":\"ann\"}", withSignIn["capsuleFormValues"]!.ToString(Newtonsoft.Json.Formatting.None));
        Assert.True(removed.IsSuccessStatusCode, await removed.Content.ReadAsStringAsync());
        Assert.Equal("AuthorizationRequired", (string)without["editorPolicy"]!["capsuleStatus"]!);
    }
}
