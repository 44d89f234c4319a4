using System.Globalization;
using System.Reflection;
using Morph.Scheduler;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Libs;

// The server log search (021 LogFileSearcher) reads timestamps back with LogRecordFormatter.DateTimePattern when it
// cannot detect their format; the lines stand as the diagnostic log writer (023) writes them, with its pattern.
public class LogRecordFormatterTests
{
    [Fact]
    public void DateTimePattern_is_the_diagnostic_log_writers_pattern_for_a_short_year_culture()
    {
        var saved = CultureInfo.CurrentCulture;
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.DateTimeFormat.ShortDatePattern = "d/M/yy";
        try
        {
            CultureInfo.CurrentCulture = culture;
            // The property is taken once per process, so its builder is called under the culture set here.
            var pattern = (string)typeof(LogRecordFormatter).GetMethod("GetDateTimePattern", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;

            Assert.Equal(DiagnosticLogWriter.GetLoggerDateTimePattern, pattern);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
