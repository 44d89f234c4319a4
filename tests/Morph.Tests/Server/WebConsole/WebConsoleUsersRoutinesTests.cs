using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleNewUserTests;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The users' routines (api/v1/identity-management/users-routines): the administrator suspends accounts in bulk with the
// state the request allows besides Active ("Inactive"); a suspended account reads so and may then be deleted.
public class WebConsoleUsersRoutinesTests
{
    [Fact]
    public async Task An_administrator_suspends_a_user_in_bulk_and_deletes_it()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var bob = Field(await Json(await client.SendAsync(Post(admin, "/api/v1/identity-management/user-accounts", new { UserName = "bob", UserAccountState = "Active" }))), "UserId");

            var suspend = await client.SendAsync(Post(admin, "/api/v1/identity-management/users-routines/batch-state-change", new { UserIds = new[] { bob }, UserAccountState = "Inactive" }));
            var account = await Json(await client.SendAsync(Get($"/api/v1/identity-management/user-accounts/{bob}", admin)));
            var delete = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/v1/identity-management/user-accounts/{bob}") { Headers = { { "X-TordaNix-Auth", admin } } });

            Assert.Equal(204, (int)suspend.StatusCode);
            Assert.Equal("inactive", Field(account, "UserAccountState"));
            Assert.Equal(204, (int)delete.StatusCode);
        }
    }
}
