using System.Threading;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Tests.Server.WebConsole;

// The program as its clients meet it: they wait until the server status says started (as the SDK's warm-up polls
// it), since until then its pages answer the status page (StopPageMiddleware), and until the Default space's agent
// runs, since until then its files and runs answer that the account is not ready.
public class StartedWebConsole : WebApplicationFactory<Morph.Server.WebConsole.Program>
{
    protected override IHost CreateHost(IHostBuilder builder)
    {
        var host = base.CreateHost(builder);
        var status = host.Services.GetRequiredService<IGlobalServerStatusService>();
        for (var i = 0; i < 600 && !status.IsReady(); i++)
        {
            Thread.Sleep(100);
        }

        WebConsoleSpaceFilesTests.AgentRunning(host.Services).GetAwaiter().GetResult();
        return host;
    }
}
