using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// Once the host serves, the program starts the server core: the status leaves its first step (the features then
// start on the event it raises, and may all have reported by the time it is read; the status page answers 503 as its
// code does).
public class WebConsoleCoreStartTests
{
    [Fact]
    public async Task The_started_host_starts_the_server_core()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/status/page");

        Assert.Equal(503, (int)response.StatusCode);
        Assert.Contains(factory.Services.GetRequiredService<IGlobalServerStatusService>().GlobalServerStatus,
            new[] { GlobalServerStatus.CoreServicesStarted, GlobalServerStatus.Started });
    }
}
