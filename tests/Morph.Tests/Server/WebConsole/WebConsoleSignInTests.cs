using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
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

// A user of the server's own identity provider (here an administrator) signs in to the web console: the sign-in
// page, a request token from the nonce endpoint, the password proven against it (never sent itself), the session
// cookie; the session token makes the next request the user's, and opens the admin settings that are refused
// without it. Nothing is handed in: the program's start, with its own server vault.
public class WebConsoleSignInTests
{
    internal static string HexSha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    internal static async Task<JObject> Json(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());

    internal static string Field(JToken json, string name) => (string)((JObject)json).GetValue(name, StringComparison.OrdinalIgnoreCase)!;

    // The program's own start on a new system folder.
    internal static WebApplicationFactory<Morph.Server.WebConsole.Program> Server() =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-signin-").FullName));

    // The user as the identity management makes one: an active account allowed the web administration, and its
    // password kept as setting it keeps it (the lower-case SHA-256 of the password, encrypted with the key of the
    // internal identity provider). Gives that hash, which a client proves against a request token.
    internal static string CreateUser(IServiceProvider services, string name, string password, bool webAdmin = true)
    {
        var passwordHash = HexSha256(password).ToLowerInvariant();
        var keys = services.GetRequiredService<IDbSignatureKeyConfiguration>();
        using var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope();
        var userId = UserId.GenerateNew();
        scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(userId,
            new UserAccountContent(UserName.FromString(name), null, null, null, UserAccountState.Active), name.ToLowerInvariant(),
            new UserPermissionConfiguration(webAdmin ? new[] { ServerWideUserPermission.ServerAdminViaWeb } : Array.Empty<ServerWideUserPermission>())));
        scope.UserIntIdentitiesRepository.SetUserIntIdentity(new SetUserIntIdentityDbRequest(userId,
            services.GetRequiredService<ICryptoUtil>().EncryptAes256StringSalted(passwordHash, keys.GetInternalIdPHashCryptKey()),
            UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew()), DateTime.UtcNow));
        scope.Commit();
        return passwordHash;
    }

    internal static async Task<string> Nonce(HttpClient client) =>
        Field(await Json(await client.PostAsJsonAsync("/api/v1/auth/nonce", new { UserName = "alice" })), "Nonce");

    internal static HttpRequestMessage Get(string path, string token) =>
        new HttpRequestMessage(HttpMethod.Get, path) { Headers = { { "X-TordaNix-Auth", token } } };

    [Fact]
    public async Task A_new_user_signs_in_to_the_web_console_with_its_password()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");

        var page = await client.GetAsync("/Account/Login");
        var nonce = await Nonce(client);
        var wrong = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s2"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var user = await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)));
        var anonymous = await Json(await client.GetAsync("/api/v1/user/authenticated"));
        var settingsRefused = await client.GetAsync("/api/v1/settings");
        var settings = await client.SendAsync(Get("/api/v1/settings", token));
        var userId = Field(user.GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserId");
        var password = await client.SendAsync(Get($"/api/v1/identity-management/users/{userId}/internal-identity", token));

        Assert.Equal(200, (int)page.StatusCode);
        Assert.Equal(400, (int)wrong.StatusCode);
        Assert.Equal(200, (int)login.StatusCode);
        Assert.Contains(login.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("X-TordaNix-Auth=" + token));
        Assert.Equal("Alice", Field(user.GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserName"));
        Assert.NotNull(anonymous.GetValue("Anonymous", StringComparison.OrdinalIgnoreCase));
        Assert.Equal(401, (int)settingsRefused.StatusCode);
        Assert.Equal(200, (int)settings.StatusCode);
        Assert.Equal(200, (int)password.StatusCode);
        // The succeeded sign-in is registered (through the event bus): the wrong password count starts again.
        Assert.True(await Eventually(() => Identity(factory.Services, "alice") is { BadLogonCount: 0, LastSignin: not null }));
    }

    private static IntIdentityEntity Identity(IServiceProvider services, string name)
    {
        using var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope();
        return scope.UserIntIdentitiesRepository.GetUserIntIdentity(scope.UsersRepository.GetByUserName(UserName.FromString(name)).Value.UserId).Value;
    }

    private static async Task<bool> Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
        {
            await Task.Delay(100);
        }

        return condition();
    }

    // The API sign-in (what the desktop and the engine use): the same proof against a nonce gives a session token;
    // the sign-out closes that session, after which the token is the anonymous caller's.
    [Fact]
    public async Task A_user_signs_in_and_out_through_the_api()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");

        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var user = await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)));
        var who = await client.SendAsync(Get("/api/v1/auth/who", token));
        var whoAnonymous = await client.GetAsync("/api/v1/auth/who");
        var logout = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/auth/logout") { Headers = { { "X-TordaNix-Auth", token } } });
        var after = await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)));

        Assert.Equal(200, (int)login.StatusCode);
        Assert.Equal("Alice", Field(user.GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserName"));
        Assert.Equal("Alice", await who.Content.ReadAsStringAsync()); // the name claim the host reads
        Assert.Equal(200, (int)whoAnonymous.StatusCode);
        Assert.Equal(204, (int)logout.StatusCode);
        Assert.NotNull(after.GetValue("Anonymous", StringComparison.OrdinalIgnoreCase));
    }

    // The administrator's list of active sessions (api/v1/admin/usersessions), whole and for a space (the spaces a
    // session's permissions reach): a session the administrator closes is gone from it, and its token is the anonymous
    // caller's after that. The callers come from this machine (the list shows their addresses).
    [Fact]
    public async Task An_administrator_lists_the_active_sessions_and_closes_one()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-signin-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var client = factory.CreateClient();
        var bob = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.FilesDownload);
        var adminHash = CreateUser(factory.Services, "Carol", "s3cret-pw");
        var nonce = await Nonce(client);
        var admin = Field(await Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "carol", Password = HexSha256(adminHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");

        var all = (JArray)(await Json(await client.SendAsync(Get("/api/v1/admin/usersessions", admin))))["values"]!;
        var inSpace = (JArray)(await Json(await client.SendAsync(Get("/api/v1/admin/usersessions?spaceName=Default", admin))))["values"]!;
        var closed = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/v1/admin/usersessions/" + Field(inSpace.Single(), "sessionId")) { Headers = { { "X-TordaNix-Auth", admin } } });
        var after = (JArray)(await Json(await client.SendAsync(Get("/api/v1/admin/usersessions", admin))))["values"]!;

        Assert.Equal(new[] { "Alice", "Carol" }, all.Select(s => Field(s, "userName")));
        Assert.Equal("127.0.0.1", Field(all[0], "loginIP"));
        Assert.Equal("Alice", Field(inSpace.Single(), "userName"));
        Assert.Equal(204, (int)closed.StatusCode);
        Assert.Equal("Carol", Field(after.Single(), "userName"));
        Assert.NotNull((await Json(await client.SendAsync(Get("/api/v1/user/authenticated", bob)))).GetValue("Anonymous", StringComparison.OrdinalIgnoreCase));
    }

    // The administrator's lock of the server's own sign-in (api/v1/admin/idp/int/{idp}/settings): with the users' lock
    // set at two wrong passwords, a user who gave three is refused with the right one.
    [Fact]
    public async Task A_user_is_locked_out_after_the_wrong_passwords_the_administrator_allows()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var adminHash = CreateUser(factory.Services, "Carol", "s3cret-pw");
        var bobHash = CreateUser(factory.Services, "Bob", "bob-pw-123", webAdmin: false);
        async Task<HttpResponseMessage> Login(string name, string hash, string seed, string path = "/api/v1/auth/login")
        {
            var nonce = await Nonce(client);
            return await client.PostAsJsonAsync(path, new { UserName = name, Password = HexSha256(hash + nonce + seed), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        }
        var admin = Field(await Json(await Login("carol", adminHash, "s1", "/Account/Login")), "Token"); // the web console's sign-in

        var changed = await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, "/api/v1/admin/idp/int/idp_internal/settings") { Headers = { { "X-TordaNix-Auth", admin } },
            Content = new StringContent("[{\"op\":\"replace\",\"path\":\"/genericUserAccountLock/threshold\",\"value\":2}]", Encoding.UTF8, "application/json-patch+json") });
        for (var i = 0; i < 3; i++)
            await Login("bob", bobHash, "wrong");

        Assert.Equal(2, (int)(await Json(changed))["genericUserAccountLock"]!["threshold"]!);
        Assert.Equal(401, (int)(await Login("bob", bobHash, "s1")).StatusCode);
    }
}
