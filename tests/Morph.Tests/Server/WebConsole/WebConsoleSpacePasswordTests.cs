using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The space password sign-in (the legacy space access, /Account/Login with the Unknown provider): once the
// administrator gives the space a password, a client that proves it against a request token signs in to that space
// and reads its tasks; a wrong proof is refused.
public class WebConsoleSpacePasswordTests
{
    [Fact]
    public async Task A_space_password_signs_in_to_its_space()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var adminHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var admin = Field(await Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(adminHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");
        var spaceHash = HexSha256("space-pw").ToLowerInvariant();
        var set = await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, "/api/v1/spaces/default/access-configuration")
        {
            Headers = { { "X-TordaNix-Auth", admin } },
            Content = JsonContent.Create(new { AllowPwdProtectedAccess = true, PwdProtectedPassword = spaceHash })
        });

        nonce = await Nonce(client);
        var wrong = await client.PostAsJsonAsync("/Account/Login", new { UserName = "Default", Password = HexSha256(spaceHash + nonce + "s2"), RequestToken = nonce, ClientSeed = "s1", Provider = 0 });
        nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "Default", Password = HexSha256(spaceHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 0 });
        var tasks = await client.SendAsync(Get("/api/v1/space/default/tasks", Field(await Json(login), "Token")));

        Assert.Equal(200, (int)set.StatusCode);
        Assert.Equal(400, (int)wrong.StatusCode);
        Assert.Equal(200, (int)tasks.StatusCode);
    }
}
