using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Server;
using Morph.Server.FSLogic.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The server status in the started program: once each feature core (API server, tasks, data catalog, web
// automation) has reported its start on the program's event bus, the server counts as started and the status API
// says so; the status page answers 503 either way, as its code does. Every core reports by itself once the host
// serves (the web automation one once its orchestrator has brought up the spaces that use it: none here).
public class WebConsoleServerStatusTests
{
    [Fact]
    public async Task The_server_is_started_once_the_feature_cores_report_on_its_bus()
    {
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-status-").FullName));
        using var client = factory.CreateClient();
        var status = factory.Services.GetRequiredService<IGlobalServerStatusService>();

        for (var i = 0; i < 100 && !status.IsReady(); i++)
        {
            await Task.Delay(100);
        }

        var page = await client.GetAsync("/status/page");
        var started = JObject.Parse(await client.GetStringAsync("/api/v1/server/status"));

        Assert.Equal(GlobalServerStatus.Started, status.GlobalServerStatus);
        Assert.Equal(503, (int)page.StatusCode);
        Assert.Equal((int)ServerStatusCode.Started, (int)started["statusCode"]!);
        // Started, the status names the licence check: without a key, its refusal.
        Assert.Equal(factory.Services.GetRequiredService<ICachedLicenseManager>().CurrentLicenseStatus().Message, (string)started["statusMessage"]);
    }

    // Once the server stops (its status leaves started), a page asked answers the status page, 503, and an API call 503.
    [Fact]
    public async Task A_page_asked_while_the_server_stops_answers_the_status_page()
    {
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-stop-").FullName));
        using var client = factory.CreateClient();
        Assert.Equal(200, (int)(await client.GetAsync("/Account/Login")).StatusCode);

        factory.Services.GetRequiredService<IGlobalServerStatusService>().BeginShutdown();

        Assert.Equal(503, (int)(await client.GetAsync("/Account/Login")).StatusCode);
        // An API call answers 503 too (StopPageApiMiddleware), the status call still answers.
        Assert.Equal(503, (int)(await client.GetAsync("/api/v1/spaces/default")).StatusCode);
        Assert.Equal(200, (int)(await client.GetAsync("/api/v1/server/status")).StatusCode);
    }
}
