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
// web administrator (users/{id}/user-permissions); the users dashboard and a user's aggregated record show each user's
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
}
