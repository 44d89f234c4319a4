using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleNewUserTests;

namespace Morph.Tests.Server.WebConsole;

// A space's web page (PagesController.doccontent) on the route the pages list builds its frame links on: with the
// space's web pages turned on over a folder of this machine, a page in a subfolder answers a user of the space with its
// file; the same page of an unknown space is not found.
public class WebConsoleSpacePagesTests
{
    [Fact]
    public async Task The_page_route_serves_the_spaces_page()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var browser = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            // The user signs in before the PATCH: the PATCH sets the server recreating the space's roles in the
            // background, which the user's own writes to the identities store would race.
            var user = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.FilesDownload);
            var pages = Directory.CreateTempSubdirectory("morph-pages-").FullName;
            Directory.CreateDirectory(Path.Combine(pages, "docs"));
            File.WriteAllText(Path.Combine(pages, "docs", "index.html"), "<p>sales</p>");
            var patch = "[{\"op\":\"replace\",\"path\":\"/FeaturesConfiguration/WebPages/Enabled\",\"value\":true},"
                + $"{{\"op\":\"replace\",\"path\":\"/FeaturesConfiguration/WebPages/RootFolder\",\"value\":\"{pages}\"}}]";
            var turnedOn = await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, "/api/v1/spaces/Default")
                { Headers = { { "X-TordaNix-Auth", admin } }, Content = new StringContent(patch, Encoding.UTF8, "application/json-patch+json") });
            HttpRequestMessage Page(string space) => new(HttpMethod.Get, $"/space/{space}/pages/doccontent/docs/index.html") { Headers = { { "Cookie", "X-TordaNix-Auth=" + user } } };
            // The changed features may reach the page route a moment after the PATCH answers: wait for it (up to ten
            // seconds).
            var page = await browser.SendAsync(Page("Default"));
            for (var i = 0; i < 100 && !page.IsSuccessStatusCode; i++)
            {
                await Task.Delay(100);
                page = await browser.SendAsync(Page("Default"));
            }
            var unknown = await browser.SendAsync(Page("Nowhere"));

            Assert.True(turnedOn.IsSuccessStatusCode, await turnedOn.Content.ReadAsStringAsync());
            Assert.Equal("200 <p>sales</p>", $"{(int)page.StatusCode} {await page.Content.ReadAsStringAsync()}");
            Assert.Equal(404, (int)unknown.StatusCode);
        }
    }

    // The space's pages list (api/v1/space/{space}/pages) over a folder of this machine names its pages by their
    // path in the folder and links them on the page route.
    [Fact]
    public async Task The_pages_list_lists_the_spaces_pages()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var user = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.FilesDownload);
            var pages = Directory.CreateTempSubdirectory("morph-pages-").FullName;
            Directory.CreateDirectory(Path.Combine(pages, "docs"));
            File.WriteAllText(Path.Combine(pages, "docs", "index.html"), "<p>sales</p>");
            var patch = "[{\"op\":\"replace\",\"path\":\"/FeaturesConfiguration/WebPages/Enabled\",\"value\":true},"
                + $"{{\"op\":\"replace\",\"path\":\"/FeaturesConfiguration/WebPages/RootFolder\",\"value\":\"{pages}\"}}]";
            await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, "/api/v1/spaces/Default")
                { Headers = { { "X-TordaNix-Auth", admin } }, Content = new StringContent(patch, Encoding.UTF8, "application/json-patch+json") });
            HttpRequestMessage List() => new(HttpMethod.Get, "/api/v1/space/Default/pages") { Headers = { { "X-TordaNix-Auth", user } } };
            var list = await client.SendAsync(List());
            for (var i = 0; i < 100 && !list.IsSuccessStatusCode; i++)
            {
                await Task.Delay(100);
                list = await client.SendAsync(List());
            }
            var body = await list.Content.ReadAsStringAsync();

            Assert.True(list.IsSuccessStatusCode, body);
            Assert.Contains("\"docs/index.html\"", body);
            Assert.Contains("/space/Default/pages/doccontent/docs/index.html", body);
        }
    }
}
