using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The identity providers an administrator may resolve users and groups with (the choice offered when a login is added
// to a user): on a new server, the server's own provider, which resolves users only.
public class WebConsoleIdentityProvidersTests
{
    [Fact]
    public async Task An_administrator_lists_the_providers_that_resolve_identities()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");

        var refused = await client.GetAsync("/api/v1/identity-management/providers/list-resolving-providers");
        var list = await Json(await client.SendAsync(Get("/api/v1/identity-management/providers/list-resolving-providers", token)));

        Assert.Equal(401, (int)refused.StatusCode);
        var provider = Assert.Single(list["values"]!);
        Assert.Equal("idp_internal", (string)provider["idPDefinition"]!["idPId"]);
        Assert.True((bool)provider["supportUsers"]);
        Assert.False((bool)provider["supportGroups"]);
    }
}
