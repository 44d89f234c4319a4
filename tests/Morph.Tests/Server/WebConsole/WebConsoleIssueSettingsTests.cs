using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The issue settings of a space (api/v1/space/{space}/issues/settings): no space role grants setting them; the web
// administrator is let through (to the settings' own check: an empty set has no issue type); a plain user is refused.
public class WebConsoleIssueSettingsTests
{
    private static async Task<string> SignIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, HttpClient client, string name, bool webAdmin)
    {
        var passwordHash = CreateUser(factory.Services, name, "s3cret-pw", webAdmin);
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = name.ToLowerInvariant(), Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return Field(await Json(login), "Token");
    }

    private static HttpRequestMessage Put(string token) =>
        new(HttpMethod.Put, "/api/v1/space/default/issues/settings") { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(new { }) };

    [Fact]
    public async Task The_web_administrator_sets_the_issue_settings_and_a_plain_user_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var alice = await SignIn(factory, client, "Alice", webAdmin: true);
        var bob = await SignIn(factory, client, "Bob", webAdmin: false);

        var admin = await client.SendAsync(Put(alice));
        var plain = await client.SendAsync(Put(bob));

        Assert.Contains("At least one issue type should be defined", await admin.Content.ReadAsStringAsync());
        Assert.Equal(403, (int)plain.StatusCode);
    }
}
