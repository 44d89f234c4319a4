using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The OData endpoints of the custom API server answer at odata/{environment-url-prefix}/{path}, through an entry point
// of their own (the OData pipeline and its request engine): while the API server platform is stopped they answer 503,
// where a route that is not mapped answers 404.
public class WebConsoleODataTests
{
    [Fact]
    public async Task An_odata_request_reaches_the_odata_entry_point()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();
        var platform = factory.Services.GetRequiredService<IApiServerPlatformService>();
        for (var wait = 0; wait < 100 && !platform.IsRunning; wait++)
        {
            await Task.Delay(100);
        }

        await platform.StopAsync();
        var stopped = await client.GetAsync("/odata/sales/");
        var unmapped = await client.GetAsync("/odatax/sales/orders");

        Assert.Equal(503, (int)stopped.StatusCode);
        Assert.Equal(404, (int)unmapped.StatusCode);
    }
}
