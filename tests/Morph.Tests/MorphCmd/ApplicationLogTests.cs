using System.IO;
using Morph.CSContracts.Logging;
using Serilog;
using Xunit;

namespace Morph.Tests.MorphCmd;

// morph-cmd's application log (LogConfiguration.Setup with a daily file, as Program.Main sets it up): each entry
// carries the scope tag of the logger that wrote it.
[Collection(Server.WebConsole.SerilogLoggerCollection.Name)]
public class ApplicationLogTests
{
    [Fact]
    public void An_entry_of_the_application_log_names_its_scope()
    {
        var previous = Log.Logger;
        var folder = Directory.CreateTempSubdirectory("morph-cmd-logs").FullName;
        try
        {
            LogConfiguration.Setup(new LogConfiguration.Options.DailyRolling(folder, "morph-cmd"));
            Loggers.Engine.Information("Reading project {project}", "sales.morph");
            Loggers.CloseAndFlush();

            Assert.Contains("[INF] [ENG] Reading project sales.morph", File.ReadAllText(LogConfiguration.GetCurrentLogFileName()));
        }
        finally
        {
            Log.Logger = previous;
            Directory.Delete(folder, true);
        }
    }
}
