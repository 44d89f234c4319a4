using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The console's pages as a signed-in browser opens them (the session cookie, Accept: text/html), on the program's
// start without a licence key: the pages and redirects they answer.
public class WebConsolePagesTests
{
    private static async Task<(WebApplicationFactory<Morph.Server.WebConsole.Program> Factory, HttpClient Client, string Token)> SignedIn(bool webAdmin)
    {
        var factory = WebConsoleSignInTests.Server();
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw", webAdmin);
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return (factory, client, Field(await Json(login), "Token"));
    }

    private static HttpRequestMessage Page(HttpMethod method, string path, string token) =>
        new(method, path) { Headers = { { "Cookie", "X-TordaNix-Auth=" + token }, { "Accept", "text/html,application/xhtml+xml" } } };

    // A file download asks for a licence: a browser is sent to the status code page, which shows 403.
    [Fact]
    public async Task A_download_without_a_licence_sends_the_browser_to_the_403_page()
    {
        var (factory, client, token) = await SignedIn(webAdmin: true);
        using (factory)
        using (client)
        {
            var download = await client.SendAsync(Page(HttpMethod.Get, "/Files/GetFile?path=a.txt", token));
            var page = await client.SendAsync(Page(HttpMethod.Get, download.Headers.Location!.OriginalString, token));

            Assert.Equal(302, (int)download.StatusCode);
            Assert.Equal(403, (int)page.StatusCode);
            Assert.Contains("<h1>403</h1>", await page.Content.ReadAsStringAsync());
        }
    }

    // A signed-in user the web administration is not granted to opens the administration page: 403, shown.
    [Fact]
    public async Task The_admin_page_shows_403_to_a_user_who_is_no_administrator()
    {
        var (factory, client, token) = await SignedIn(webAdmin: false);
        using (factory)
        using (client)
        {
            var page = await client.SendAsync(Page(HttpMethod.Get, "/Admin", token));

            Assert.Equal(403, (int)page.StatusCode);
            Assert.Contains("<h1>403</h1>", await page.Content.ReadAsStringAsync());
        }
    }

    // The desktop sign-in's result page shows the result's title and message.
    [Fact]
    public async Task The_desktop_sign_in_page_shows_its_result()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();

        var page = await (await client.GetAsync("/dev/static-pages-preview/external-auth/desktop-login/failed")).Content.ReadAsStringAsync();

        Assert.Contains("<h1>Login failed</h1>", page);
        Assert.Contains("Preview: authentication failed (sample message).", page);
    }
}
