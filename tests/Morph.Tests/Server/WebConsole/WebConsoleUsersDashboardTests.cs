using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleNewUserTests;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The users' server-wide permissions (api/v1/identity-management): the administrator of the rescue login makes a user a
// web administrator (users/{id}/user-permissions), which a web administrator signed in by its password may not (the
// server monitor's rescue login is asked for); the users dashboard and a user's aggregated record show each user's
// server-wide permissions.
public class WebConsoleUsersDashboardTests
{
    [Fact]
    public async Task A_user_made_web_administrator_is_shown_so_on_the_dashboard()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            async Task<string> NewUser(string name) => Field(await Json(await client.SendAsync(Post(admin, "/api/v1/identity-management/user-accounts", new { UserName = name, UserAccountState = "Active" }))), "UserId");
            var bob = await NewUser("bob");
            var carol = await NewUser("carol");
            var put = await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/v1/identity-management/users/{bob}/user-permissions")
                { Headers = { { "X-TordaNix-Auth", admin } }, Content = JsonContent.Create(new { ServerWide = new[] { "ServerAdminViaWeb" } }) });
            var users = (await Json(await client.SendAsync(Get("/api/v1/identity-management/users-dashboard", admin))))["values"]!
                .ToDictionary(x => Field(x, "UserName"), x => x["permissionsConfiguration"]!["serverWide"]!.ToString(Formatting.None));
            var aggregated = await Json(await client.SendAsync(Get($"/api/v1/identity-management/users/{carol}/aggregated", admin)));

            Assert.Equal(200, (int)put.StatusCode);
            Assert.Equal("[1]", users["bob"]); // ServerAdminViaWeb
            Assert.Equal("[]", users["carol"]);
            Assert.Equal("carol", Field(aggregated["account"]!, "UserName"));
        }
    }

    [Fact]
    public async Task A_web_administrator_signed_in_by_password_does_not_make_another()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var alice = Field(await Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");
        var bob = Field(await Json(await client.SendAsync(Post(alice, "/api/v1/identity-management/user-accounts", new { UserName = "bob", UserAccountState = "Active" }))), "UserId");

        var put = await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/v1/identity-management/users/{bob}/user-permissions")
            { Headers = { { "X-TordaNix-Auth", alice } }, Content = JsonContent.Create(new { ServerWide = new[] { "ServerAdminViaWeb" } }) });
        var permissions = await Json(await client.SendAsync(Get($"/api/v1/identity-management/users/{bob}/user-permissions", alice)));

        Assert.Equal(403, (int)put.StatusCode);
        Assert.Equal("[]", permissions["serverWide"]!.ToString(Formatting.None));
    }
}
