using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.UserPermissions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A user's home page (api/v1/user-home) lists the features of the spaces the user worked with lately in the web console: a
// visit of the task groups of a space is recorded (by the TrackRecentSection filter) and shown there.
[Collection("Licensing service")]
public class WebConsoleUserHomeTests
{
    private static JToken Recent(JObject home) => home.GetValue("RecentlyUsedFeatures", System.StringComparison.OrdinalIgnoreCase)!;

    // Alice signs in again from the web console (its client id), and browses from there.
    private static async Task<HttpClient> FromWebConsole(HttpClient client)
    {
        client.DefaultRequestHeaders.Remove("X-TordaNix-Auth");
        client.DefaultRequestHeaders.Add("X-Client-Id", "TordaNix WebUI/1.0.0.0");
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(WebConsoleSignInTests.HexSha256("s3cret-pw").ToLowerInvariant() + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        client.DefaultRequestHeaders.Add("X-TordaNix-Auth", WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token"));
        return client;
    }

    [Fact]
    public async Task The_home_page_lists_the_tasks_of_a_space_the_user_opened()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-server-").FullName);
        using var client = await FromWebConsole(await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.TasksSeeAndRun));
        var before = await WebConsoleSignInTests.Json(await client.GetAsync("/api/v1/user-home"));

        Assert.Equal(200, (int)(await client.GetAsync("/api/v1/space/default/task-groups")).StatusCode);
        JToken recent = new JArray();
        for (var i = 0; i < 100 && !recent.HasValues; i++, await Task.Delay(50))
            recent = Recent(await WebConsoleSignInTests.Json(await client.GetAsync("/api/v1/user-home")));

        Assert.Empty(Recent(before));
        var feature = Assert.Single(recent);
        Assert.Equal("Default", WebConsoleSignInTests.Field(feature, "SpaceName"), ignoreCase: true);
    }

    // Only answered visits count (the tracker keeps 2xx answers): the tasks of a space the user may not see are refused
    // (403) and stay off the home page.
    [Fact]
    public async Task A_section_the_user_was_refused_is_not_listed()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-server-").FullName);
        using var client = await FromWebConsole(await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.FilesDownload));

        Assert.Equal(403, (int)(await client.GetAsync("/api/v1/space/default/task-groups")).StatusCode);
        await Task.Delay(1000);

        Assert.Empty(Recent(await WebConsoleSignInTests.Json(await client.GetAsync("/api/v1/user-home"))));
    }

    // The administrator's settings of the home page (api/v1/admin/user-homepage): the texts, colour and links saved show
    // on every user's home page; a logo uploaded is served at the home page's logo address with its image type, and a
    // logo removed is no longer served.
    [Fact]
    public async Task The_home_page_shows_the_settings_and_the_logo_the_administrator_saved()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = WebConsoleSignInTests.CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        client.DefaultRequestHeaders.Add("X-TordaNix-Auth", WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token"));
        var image = new ByteArrayContent(new byte[] { 137, 80, 78, 71 }) { Headers = { ContentType = new MediaTypeHeaderValue("image/png") } };

        var saved = await client.PutAsJsonAsync("/api/v1/admin/user-homepage", new { Name = "Reports", Title = "Welcome", Description = "Daily reports", BackgroundColor = "#123456", Links = new[] { new { Text = "Help", Url = "http://localhost/help" } } });
        var uploaded = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/user-homepage/logo") { Headers = { { "X-Files-Size", "4" } }, Content = new MultipartFormDataContent { { image, "file", "logo.png" } } });
        var home = await WebConsoleSignInTests.Json(await client.GetAsync("/api/v1/user-home"));
        var logo = await client.GetAsync("/api/v1/user-home/logo");
        await client.DeleteAsync("/api/v1/admin/user-homepage/logo");

        Assert.Equal(204, (int)saved.StatusCode);
        Assert.Equal(200, (int)uploaded.StatusCode);
        Assert.Equal("Welcome", WebConsoleSignInTests.Field(home, "Title"));
        Assert.Equal("#123456", WebConsoleSignInTests.Field(home, "BackgroundColor"));
        Assert.Equal("Help", WebConsoleSignInTests.Field(home["links"]![0]!, "Text"));
        Assert.Equal("api/v1/user-home/logo", WebConsoleSignInTests.Field(home, "LogoUrl"));
        Assert.Equal("image/png", logo.Content.Headers.ContentType!.MediaType);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, await logo.Content.ReadAsByteArrayAsync());
        Assert.Equal(404, (int)(await client.GetAsync("/api/v1/user-home/logo")).StatusCode);
    }

    // A logo upload that fails (a second file in the request) leaves the logo saved before served as it was.
    [Fact]
    public async Task A_failed_logo_upload_keeps_the_logo_saved_before()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = WebConsoleSignInTests.CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        client.DefaultRequestHeaders.Add("X-TordaNix-Auth", WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token"));
        ByteArrayContent Image(string type, params byte[] bytes) => new(bytes) { Headers = { ContentType = new MediaTypeHeaderValue(type) } };

        await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/user-homepage/logo") { Headers = { { "X-Files-Size", "4" } }, Content = new MultipartFormDataContent { { Image("image/png", 137, 80, 78, 71), "file", "logo.png" } } });
        var failed = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/user-homepage/logo") { Headers = { { "X-Files-Size", "4" } },
            Content = new MultipartFormDataContent { { Image("image/jpeg", 255, 216, 255, 224), "file", "new.jpg" }, { Image("image/jpeg", 255, 216, 255, 224), "file", "other.jpg" } } });
        var logo = await client.GetAsync("/api/v1/user-home/logo");

        Assert.NotEqual(200, (int)failed.StatusCode);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, await logo.Content.ReadAsByteArrayAsync());
    }
}
