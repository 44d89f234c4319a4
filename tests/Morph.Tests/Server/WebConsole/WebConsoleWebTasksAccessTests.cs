using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The web tasks of a space (api/v1/space/{space}/web-automation/web-tasks): a web administrator is let through to the
// web automation of the space (off here, so it answers that the feature is not running); a plain user is refused first.
public class WebConsoleWebTasksAccessTests
{
    private static async Task<string> SignIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, HttpClient client, string name, bool webAdmin)
    {
        var passwordHash = CreateUser(factory.Services, name, "s3cret-pw", webAdmin);
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = name.ToLowerInvariant(), Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return Field(await Json(login), "Token");
    }

    [Fact]
    public async Task A_web_administrator_reaches_the_web_tasks_and_a_plain_user_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var alice = await SignIn(factory, client, "Alice", webAdmin: true);
        var bob = await SignIn(factory, client, "Bob", webAdmin: false);

        var admin = await client.SendAsync(Get("/api/v1/space/Default/web-automation/web-tasks", alice));
        var plain = await client.SendAsync(Get("/api/v1/space/Default/web-automation/web-tasks", bob));
        Assert.Equal(500, (int)admin.StatusCode);
        Assert.Contains("Web Automation is disabled", await admin.Content.ReadAsStringAsync());
        Assert.Equal(403, (int)plain.StatusCode);
    }
}
