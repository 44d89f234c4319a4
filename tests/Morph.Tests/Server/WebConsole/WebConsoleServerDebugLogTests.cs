using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The tests that set Serilog's process-wide logger (Log.Logger) run alone, so that no other sets it meanwhile.
[CollectionDefinition(Name, DisableParallelization = true)]
public class SerilogLoggerCollection
{
    public const string Name = "Serilog's process-wide logger";
}

// What the started server logs through its Serilog loggers (Loggers.WebConsole: the capsule routers found as the
// in-process agent starts) is written to the server's debug log file.
[Collection(SerilogLoggerCollection.Name)]
public class WebConsoleServerDebugLogTests
{
    [Fact]
    public async Task The_server_writes_its_serilog_lines_to_the_debug_log_file()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();
        var debugLog = Path.Combine(factory.Services.GetRequiredService<ISettingsManager>().CurrentSettings.ServerDebugLogsFolder, "TordaNixServerDebug.log");

        for (var i = 0; i < 100 && !Written(); i++)
            await Task.Delay(100);
        Assert.True(Written());

        bool Written()
        {
            if (!File.Exists(debugLog))
                return false;
            using var reader = new StreamReader(new FileStream(debugLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd().Contains("<WCS> CapsuleRouterRegistry discovered");
        }
    }
}
