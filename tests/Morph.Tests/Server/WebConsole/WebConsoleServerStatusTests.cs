using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The server status in the started program: once each feature core (API server, tasks, data catalog, web
// automation) has reported its start on the program's event bus, the server counts as started; the status page
// still answers 503, as its code always does.
public class WebConsoleServerStatusTests
{
    [Fact]
    public async Task The_server_is_started_once_the_feature_cores_report_on_its_bus()
    {
        using var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-status-").FullName));
        using var client = factory.CreateClient();
        var status = factory.Services.GetRequiredService<IGlobalServerStatusService>();
        var bus = factory.Services.GetRequiredService<IEventBusService>();

        bus.EnqueueEvent(new ApiServerServiceCoreStartedEvent(null));
        bus.EnqueueEvent(new TasksServiceCoreStartedEvent(null));
        bus.EnqueueEvent(new DataCatalogServiceCoreStartedEvent(null));
        await Task.Delay(300);
        var beforeLast = status.GlobalServerStatus;
        bus.EnqueueEvent(new WebAutomationServiceCoreStartedEvent(null));
        for (var i = 0; i < 50 && !status.IsReady(); i++)
        {
            await Task.Delay(100);
        }

        var page = await client.GetAsync("/status/page");

        Assert.Equal(GlobalServerStatus.CoreServicesStarted, beforeLast);
        Assert.Equal(GlobalServerStatus.Started, status.GlobalServerStatus);
        Assert.Equal(503, (int)page.StatusCode);
    }
}
