using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Logging;
using Xunit;

namespace Morph.Tests.Server;

// The monitor's log search (LogSearchDialog.Find) runs LogFileSearcher over the server log folder: the current
// TordaNixServer.log and the rotated files after the start date; lines are time, event number, level, message
// in fixed columns, and the found entries come back per day.
public class LogFileSearcherTests
{
    private static string Line(string time, int id, string level, string message) =>
        time.PadRight(22) + " " + id.ToString().PadLeft(6, '0') + " " + level.PadRight(10) + message;

    [Fact]
    public async Task Search_returns_the_errors_and_warnings_after_the_start_per_day()
    {
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllLines(Path.Combine(folder, "TordaNixServer-2026-12-11-00-00-00.log"), new[]
            {
                Line("2026-12-10 09:00:00", 1, "Error", "before the start"),
                Line("2026-12-10 23:00:00", 2, "Warning", "late warning"),
            });
            File.WriteAllLines(Path.Combine(folder, "TordaNixServer-2026-11-01-00-00-00.log"), new[]
            {
                Line("2026-10-31 10:00:00", 3, "Critical", "rotated before the start"),
            });
            File.WriteAllLines(Path.Combine(folder, "TordaNixServer.log"), new[]
            {
                Line("2026-12-11 08:00:00", 4, "Debug", "debug line"),
                Line("2026-12-11 08:30:00", 7, "Info", "info line"),
                Line("2026-12-11 10:00:00", 5, "Critical", "disk full"),
                "   at Morph.Server.Stack()",
                Line("2026-12-11 09:00:00", 6, "Error", "no connection"),
            });
            var from = new DateTime(2026, 12, 10, 12, 0, 0);

            var result = await new LogFileSearcher(folder, "TordaNixServer.log").SearchAsync(from, LogLevelFilter.ErrorsOrWarning, CancellationToken.None);

            Assert.Equal(1, result.UnparsedLineCount);
            Assert.Equal(new[] { new DateOnly(2026, 12, 10), new DateOnly(2026, 12, 11) }, result.DailyEntries.Select(d => d.Date));
            Assert.Equal(new[] { "late warning" }, result.DailyEntries[0].Entries.Select(e => e.Message));
            Assert.Equal(new[] { "no connection", "disk full" }, result.DailyEntries[1].Entries.Select(e => e.Message));
            Assert.True(result.DailyEntries[1].Entries[1].LogLevel.IsCritical);

            var errors = await new LogFileSearcher(folder, "TordaNixServer.log").SearchAsync(from, LogLevelFilter.ErrorsOnly, CancellationToken.None);
            Assert.Equal(new[] { "no connection", "disk full" }, errors.DailyEntries.SelectMany(d => d.Entries).Select(e => e.Message));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
