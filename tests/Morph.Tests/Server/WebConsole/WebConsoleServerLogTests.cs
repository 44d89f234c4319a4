using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A line a service logs through its event bus pipe reaches the server log, under the service's name, through the
// queued log hub the program registers on the bus.
public class WebConsoleServerLogTests
{
    [Fact]
    public async Task A_line_logged_through_a_pipe_reaches_the_server_log()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();
        var serverLogger = factory.Services.GetRequiredService<IServerLogger>();

        factory.Services.GetRequiredService<IEventBusPipe<GlobalServerStatusService>>().LogInfo("pipe probe");

        for (var i = 0; i < 50 && !Logged(); i++)
            await Task.Delay(100);
        Assert.True(Logged());

        bool Logged() => serverLogger.DefaultLogger is var logger && factory.Services.GetRequiredService<Morph.Scheduler.ILogManager>()
            .GetCachedLogContent(logger, null, null).Any(x => x.LogLine.Contains("[GlobalServerStatusService] pipe probe"));
    }
}
