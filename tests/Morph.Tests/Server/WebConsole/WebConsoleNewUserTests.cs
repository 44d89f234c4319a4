using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// A new user on this machine (Linux): the program's start on a new system folder, with the server vault as the program
// makes it (no vault handed in), on Kestrel as the README starts it.
public class WebConsoleNewUserTests
{
    internal static (WebApplicationFactory<Morph.Server.WebConsole.Program> Factory, string SystemFolder) Start(string systemFolder = null)
    {
        systemFolder ??= Directory.CreateTempSubdirectory("morph-new-").FullName;
        var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        return (factory, systemFolder);
    }

    internal static HttpClient Tcp(WebApplicationFactory<Morph.Server.WebConsole.Program> factory) => new()
    {
        BaseAddress = new Uri(factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(x => x.StartsWith("http://127.0.0.1"))),
    };

    // The caller of the administration socket: a process of the server's user on this machine.
    internal static HttpClient AdminSocket(string systemFolder) => new(new SocketsHttpHandler
    {
        ConnectCallback = async (_, token) =>
        {
            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            await socket.ConnectAsync(new UnixDomainSocketEndPoint(Path.Combine(systemFolder, "admin", "admin.sock")), token);
            return new NetworkStream(socket, ownsSocket: true);
        },
    }) { BaseAddress = new Uri("http://localhost") };

    private static object Rescue(string requestToken) => new { rndM = new string('r', 32), pipeHandle = "0", requestToken };

    // The first administrator signed in through the rescue login (see below): its token.
    internal static async Task<string> Administrator(HttpClient client, HttpClient admin)
    {
        var nonce = await Nonce(admin);
        var rescueToken = Field(await Json(await admin.PostAsJsonAsync("/api/v1/auth/external/windows/admin-rescue-login", Rescue(nonce))), "Sr");
        var signIn = await client.GetAsync($"/externalAuth/adminRescueLogin?rescueToken={rescueToken}&requestToken={nonce}");
        return signIn.Headers.GetValues("Set-Cookie").Select(x => x.Split(';')[0]).Last(x => x.Length > "X-TordaNix-Auth=".Length)["X-TordaNix-Auth=".Length..];
    }

    internal static HttpRequestMessage Post(string token, string path, object body) =>
        new(HttpMethod.Post, path) { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(body) };

    // The pages answer without a vault handed in: the program's own vault opens here, so the anonymous user exists;
    // and it opens again at the next start on the same system folder (its keys kept in the key folder).
    [Fact]
    public async Task The_login_page_answers_with_the_programs_own_vault()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        {
            Assert.Equal(200, (int)(await client.GetAsync("/Account/Login")).StatusCode);
        }

        var (restarted, _) = Start(systemFolder);
        using (restarted)
        using (var client = Tcp(restarted))
        {
            Assert.Equal(200, (int)(await client.GetAsync("/Account/Login")).StatusCode);
        }
    }

    // The first administrator: the rescue route, as the monitor calls it, answers only a caller of the administration
    // socket; its rescue token signs in once, with the request token it was issued for, and makes that caller a server
    // administrator.
    [Fact]
    public async Task The_rescue_login_makes_the_first_administrator_and_signs_it_in()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var admin = AdminSocket(systemFolder))
        {
            var nonce = await Nonce(admin);
            var refused = await client.PostAsJsonAsync("/api/v1/auth/external/windows/admin-rescue-login", Rescue(nonce));
            var otherRequest = Field(await Json(await admin.PostAsJsonAsync("/api/v1/auth/external/windows/admin-rescue-login", Rescue(nonce))), "Sr");
            var otherRequestSignIn = await client.GetAsync($"/externalAuth/adminRescueLogin?rescueToken={otherRequest}&requestToken={await Nonce(admin)}");
            var rescue = await admin.PostAsJsonAsync("/api/v1/auth/external/windows/admin-rescue-login", Rescue(nonce));
            var rescueToken = Field(await Json(rescue), "Sr");
            var signIn = await client.GetAsync($"/externalAuth/adminRescueLogin?rescueToken={rescueToken}&requestToken={nonce}");
            var token = signIn.Headers.GetValues("Set-Cookie").Select(x => x.Split(';')[0]).Last(x => x.Length > "X-TordaNix-Auth=".Length)["X-TordaNix-Auth=".Length..];
            // The page's script reads its model from a quoted string: the JSON in it.
            var model = JObject.Parse((string)JToken.Parse(Regex.Match(await signIn.Content.ReadAsStringAsync(), "JSON\\.parse\\((\"(?:[^\"\\\\]|\\\\.)*\")\\)").Groups[1].Value)!);
            var user = await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)));
            var settings = await client.SendAsync(Get("/api/v1/settings", token));
            var again = await client.GetAsync($"/externalAuth/adminRescueLogin?rescueToken={rescueToken}&requestToken={nonce}");

            Assert.Equal(401, (int)refused.StatusCode);
            Assert.Equal(403, (int)otherRequestSignIn.StatusCode);
            Assert.Equal(200, (int)rescue.StatusCode);
            Assert.Equal(200, (int)signIn.StatusCode);
            Assert.Equal(token, Field(model, "token"));
            Assert.Equal(403, (int)again.StatusCode);
            Assert.Equal(Environment.MachineName + "\\" + Environment.UserName, Field(user.GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserName"));
            Assert.Equal(401, (int)(await client.GetAsync("/api/v1/settings")).StatusCode);
            Assert.Equal(200, (int)settings.StatusCode);
        }
    }

    // The first administrator makes a user and sets its password (the client sends the lower-case SHA-256 of it) over the
    // administration API; the user then signs in with the proof of that password.
    [Fact]
    public async Task The_first_administrator_makes_a_user_with_a_password_who_signs_in()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var admin = AdminSocket(systemFolder))
        {
            var token = await Administrator(client, admin);
            var user = Field(await Json(await client.SendAsync(Post(token, "/api/v1/identity-management/user-accounts", new { UserName = "alice", UserAccountState = "Active" }))), "UserId");
            var passwordHash = HexSha256("s3cret-pw").ToLowerInvariant();
            var password = await client.SendAsync(Post(token, $"/api/v1/identity-management/users/{user}/internal-identity/password", new { PasswordHash = passwordHash }));
            var aliceNonce = await Nonce(client);
            var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = HexSha256(passwordHash + aliceNonce + "s1"), RequestToken = aliceNonce, ClientSeed = "s1", Provider = 1 });
            var alice = await Json(await client.SendAsync(Get("/api/v1/user/authenticated", Field(await Json(login), "Token"))));

            Assert.Equal(200, (int)password.StatusCode);
            Assert.Equal("alice", Field(alice.GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserName"));
        }
    }

    // The first administrator creates a space (on the default worker, with a new repository), which the spaces list shows.
    [Fact]
    public async Task The_first_administrator_creates_a_space_that_is_listed()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var admin = AdminSocket(systemFolder))
        {
            var token = await Administrator(client, admin);
            var created = await client.SendAsync(Post(token, "/api/v1/spaces/create",
                new { SpaceName = "Sales", RunAsAccountStringToken = Guid.Empty.ToString(), RepositorySourceType = "New" }));

            Assert.True(201 == (int)created.StatusCode, await created.Content.ReadAsStringAsync());
            Assert.Contains("\"Sales\"", await client.GetStringAsync("/api/v1/spaces/list"));
        }
    }

    // The administrator gives a new user the Default role of a space by enrolling it there as the account is made
    // (EnrollIntoSpaces); that user then lists the space's files, which a user not enrolled is refused.
    [Fact]
    public async Task A_user_the_administrator_enrolled_into_a_space_lists_its_files()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var admin = AdminSocket(systemFolder))
        {
            var token = await Administrator(client, admin);
            async Task<HttpResponseMessage> Browse(string userName, params string[] spaces)
            {
                var user = Field(await Json(await client.SendAsync(Post(token, "/api/v1/identity-management/user-accounts", new { UserName = userName, UserAccountState = "Active", EnrollIntoSpaces = spaces }))), "UserId");
                var passwordHash = HexSha256("s3cret-pw").ToLowerInvariant();
                await client.SendAsync(Post(token, $"/api/v1/identity-management/users/{user}/internal-identity/password", new { PasswordHash = passwordHash }));
                var nonce = await Nonce(client);
                var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = userName, Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
                return await client.SendAsync(Get("/api/v1/space/Default/browse", Field(await Json(login), "Token")));
            }

            var enrolled = await Browse("alice", "Default");
            var notEnrolled = await Browse("bob");

            Assert.True(200 == (int)enrolled.StatusCode, await enrolled.Content.ReadAsStringAsync());
            Assert.Contains("\"spaceName\":\"Default\"", await enrolled.Content.ReadAsStringAsync());
            Assert.Equal(403, (int)notEnrolled.StatusCode);
        }
    }

    // An administrator's web page (the pages that name the AdminAccess policy): the first administrator's site cookie
    // opens it; without the cookie the page sends the caller to the sign-in page.
    [Fact]
    public async Task The_spaces_page_answers_the_administrators_cookie()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var admin = AdminSocket(systemFolder))
        {
            var token = await Administrator(client, admin);
            var page = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/spaces") { Headers = { { "Cookie", "X-TordaNix-Auth=" + token } } });
            var anonymous = await new HttpClient { BaseAddress = client.BaseAddress }.GetAsync("/spaces");

            Assert.Equal(200, (int)page.StatusCode);
            Assert.Equal("/account/login", anonymous.RequestMessage!.RequestUri!.AbsolutePath);
        }
    }
}
