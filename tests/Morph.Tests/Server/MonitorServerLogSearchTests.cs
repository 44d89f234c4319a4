using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Logging;
using Xunit;

namespace Morph.Tests.Server;

// The monitor's log search (LogSearchDialog.Find) reads the server log that the server's log manager writes
// (LoggerBuilder: the group serverLOG, TordaNixServer.log): the lines the server logs are found by level.
public class MonitorServerLogSearchTests
{
    [Fact]
    public async Task The_log_search_finds_the_errors_the_server_logged()
    {
        var folder = Directory.CreateTempSubdirectory("morph-log-").FullName;
        try
        {
            var logManager = new LogManager();
            logManager.CreateOrChangeGroup("serverLOG", folder);
            var log = logManager.CreateLogger("serverLOG", "TordaNixServer.log");
            var time = new DateTime(2026, 11, 25, 10, 0, 0);
            log.LogObjectWithDateTime(time, LogObject.NewText(LogLevel.NewRegular(LogDomainType.Info), "started"), null);
            log.LogObjectWithDateTime(time.AddMinutes(1), LogObject.NewText(LogLevel.Error, "disk full"), null);

            var result = await new LogFileSearcher(folder, "TordaNixServer.log").SearchAsync(new DateTime(2026, 11, 1), LogLevelFilter.ErrorsOnly, CancellationToken.None);

            Assert.Equal(0, result.UnparsedLineCount);
            Assert.Equal(new[] { "disk full" }, result.DailyEntries.SelectMany(d => d.Entries).Select(e => e.Message));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
