using System.Globalization;
using System.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// The layout of a server log line; the log search reads its timestamps back with <see cref="DateTimePattern"/>
    /// when it cannot detect their format.
    /// </summary>
    public class LogRecordFormatter : ILogRecordFormatter
    {
        /// <summary>
        /// The time padded to 22, the event number zero-filled to 6, the level padded to 10, then the message: the
        /// columns the server's log search reads (021 LogFileSearcher), as the diagnostic log writer lays them out.
        /// </summary>
        public string FormatLogRecord(LogRecord record) =>
            record.TimeStamp.ToString(DateTimePattern).PadRight(22) + " " + record.EventId.ToString().PadLeft(6, '0') + " " + record.RecordType.ToString().PadRight(10) + record.Message;

        /// <summary>
        /// The current culture's short date (its day, month and year as dd, MM, yyyy), its parts joined by the culture's date separator when that is one
        /// character (else '-'), then the time with seconds: 24-hour when the culture's short time uses "H", else
        /// 12-hour with the AM/PM designator. Taken once.
        /// </summary>
        public static string DateTimePattern { get; } = GetDateTimePattern();

        private static string GetDateTimePattern()
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            string time = format.ShortTimePattern.Contains('H') ? "HH:mm:ss" : "hh:mm:ss tt";
            string separator = format.DateSeparator.Length == 1 ? format.DateSeparator : "-";
            // As the diagnostic log writer takes them: day, month and year in the order they first stand, as dd, MM, yyyy.
            var dateParts = format.ShortDatePattern.Select(c => c == 'd' ? "dd" : c == 'M' ? "MM" : c == 'y' ? "yyyy" : null).Where(p => p != null).Distinct();
            return string.Join(separator, dateParts) + " " + time;
        }
    }
}
