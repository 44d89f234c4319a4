using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleNewUserTests;

namespace Morph.Tests.Server.WebConsole;

// A space's web page (PagesController.doccontent) on the route the pages list builds its frame links on: the page of a
// space answers from the space's web pages (none turned on here: the page's own not-found answer), an unknown space is
// not found.
public class WebConsoleSpacePagesTests
{
    [Fact]
    public async Task The_page_route_gives_the_page_its_space()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            HttpRequestMessage Page(string space) => new(HttpMethod.Get, $"/space/{space}/pages/doccontent/index.html") { Headers = { { "Cookie", "X-TordaNix-Auth=" + admin } } };
            var page = await client.SendAsync(Page("Default"));
            var unknown = await client.SendAsync(Page("Nowhere"));

            Assert.Equal(404, (int)page.StatusCode);
            Assert.Equal("The requested page was not found or couldn't be accessed.", await page.Content.ReadAsStringAsync());
            Assert.Equal(404, (int)unknown.StatusCode);
            Assert.NotEqual(await page.Content.ReadAsStringAsync(), await unknown.Content.ReadAsStringAsync());
        }
    }
}
