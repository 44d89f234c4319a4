/*
 * Finds warning and error entries, at or after a start time, in a fixed-column text log and its
 * timestamp-named rotated copies. SearchAsync resets the shared entry list and unparsed-line
 * counter. It then asks GetFilesToSearch for the rotated files stamped at or after the start, plus
 * the live file, and streams each file line by line through ParseLine and MatchesFilter. Matches
 * are grouped by calendar day and sorted by time. Results build up in instance fields, so one
 * instance must not run two searches at the same time, and the timestamp format, once detected, is
 * kept for later searches.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Logging;

/// <summary>
/// Searches through log files (including rotated ones) for log entries matching given criteria.
/// </summary>
public partial class LogFileSearcher
{
    /// <summary>
    /// Captures the yyyy-MM-dd-HH-mm-ss stamp that follows a hyphen, allowing an optional _N
    /// counter before the extension dot, as in name-&lt;stamp&gt;_2.log.
    /// </summary>
    private static readonly Regex RotatedFileTimestampRegex = LogFileDateRegex();
    /// <summary>
    /// Lines use fixed columns: timestamp in 0–21, thread id in 23–28, level in 30–39, and the
    /// message from 40 on, so a shorter line cannot hold a complete header.
    /// </summary>
    private const int MinLineLength = 40;

    /// <summary>
    /// Set from the first line long enough to parse and reused for every later line and search of
    /// this instance.
    /// </summary>
    private string? _dateTimePattern;
    private readonly string _logFolder;
    private readonly string _logFileName;
    private int _unparsedLineCount;
    private List<LogSearchEntry> _entries = null!;

    [GeneratedRegex(@"-(\d{4}-\d{2}-\d{2}-\d{2}-\d{2}-\d{2})(_\d+)?\.",RegexOptions.Compiled)]
    private static partial Regex LogFileDateRegex();

    /// <summary>
    /// Keys are each level's ToString text, so they match how the level is written into the line. A
    /// level word not listed here makes the line count as unparsed.
    /// </summary>
    private static readonly Dictionary<string, LogLevel> LogLevelMap = new()
    {
        { LogLevel.Verbose                     .ToString(), LogLevel.Verbose                      },
        { LogLevel.Debug                       .ToString(), LogLevel.Debug                        },
        { LogLevel.NewRegular(LogDomainType.Info)    .ToString(), LogLevel.NewRegular(LogDomainType.Info)     },
        { LogLevel.NewRegular(LogDomainType.Status)  .ToString(), LogLevel.NewRegular(LogDomainType.Status)   },
        { LogLevel.NewRegular(LogDomainType.Read)    .ToString(), LogLevel.NewRegular(LogDomainType.Read)     },
        { LogLevel.NewRegular(LogDomainType.Alter)   .ToString(), LogLevel.NewRegular(LogDomainType.Alter)    },
        { LogLevel.NewRegular(LogDomainType.External).ToString(), LogLevel.NewRegular(LogDomainType.External) },
        { LogLevel.Warning                     .ToString(), LogLevel.Warning                      },
        { LogLevel.Error                       .ToString(), LogLevel.Error                        },
        { LogLevel.Critical                    .ToString(), LogLevel.Critical                     },
    };

    /// <summary>
    /// Empty or whitespace-only arguments are rejected too, with ArgumentNullException.
    /// </summary>
    public LogFileSearcher(string logFolder, string logFilename)
    {
        if (string.IsNullOrWhiteSpace(logFolder))
            throw new ArgumentNullException(nameof(logFolder));
        if (string.IsNullOrWhiteSpace(logFilename))
            throw new ArgumentNullException(nameof(logFilename));
        _logFolder = logFolder;
        _logFileName = logFilename;
    }

    public async Task<LogSearchResult> SearchAsync(DateTime from, LogLevelFilter logLevelFilter, CancellationToken ct)
    {
        _unparsedLineCount = 0;
        _entries = new List<LogSearchEntry>();

        var filesToSearch = GetFilesToSearch(from, ct);
        foreach (var filePath in filesToSearch)
            await SearchInFile(filePath, from, logLevelFilter, ct);

        // Group by date and sort
        var dailyEntries = _entries
            .GroupBy(e => DateOnly.FromDateTime(e.Timestamp))
            .OrderBy(g => g.Key)
            .Select(entry => new DailyLogSearchEntries(
                Date: entry.Key,
                Entries: entry.OrderBy(e => e.Timestamp).ToList()))
            .ToList();

        return new LogSearchResult(dailyEntries, _unparsedLineCount);
    }

    private List<string> GetFilesToSearch(DateTime from, CancellationToken ct)
    {
        var baseName = Path.GetFileNameWithoutExtension(_logFileName);
        var extension = Path.GetExtension(_logFileName);

        // For "server.log" this gives "server-*.log".
        var rotatedPattern = baseName + "-*" + extension;
        var allFiles = new List<string>();

        foreach (var filePath in Directory.GetFiles(_logFolder, rotatedPattern))
        {
            ct.ThrowIfCancellationRequested();

            var fileName = Path.GetFileName(filePath);
            // Files the pattern matches but whose name lacks a parseable stamp are ignored.
            var match = RotatedFileTimestampRegex.Match(fileName);
            if (!match.Success)
                continue;

            var timestampStr = match.Groups[1].Value;
            if (!DateTime.TryParseExact(timestampStr, "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var rotationTime))
                continue;

            // The name stamp is used as the rotation time, so a file stamped before from is
            // skipped without being opened.
            if (rotationTime >= from)
                allFiles.Add(filePath);
        }

        var currentFile = Path.Combine(_logFolder, _logFileName);
        // The live file, if present, is always searched and comes last.
        if (File.Exists(currentFile))
            allFiles.Add(currentFile);

        return allFiles;
    }

    private async Task SearchInFile(string filePath, DateTime from, LogLevelFilter logLevelFilter, CancellationToken ct)
    {
        try
        {
            // FileShare.ReadWrite allows reading while the logger still has the file open for
            // writing.
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);

            while (await reader.ReadLineAsync(ct) is { } line)
            {
                var parseResult = ParseLine(line);
                if (!parseResult.Success)
                {
                    _unparsedLineCount++;
                    continue;
                }

                // Included files can still hold older lines; these are dropped here instead of
                // being counted as unparsed.
                if (parseResult.Entry.Timestamp < from)
                    continue;

                if (!MatchesFilter(parseResult.Entry.LogLevel, logLevelFilter))
                    continue;

                _entries.Add(parseResult.Entry);
            }
        }
        catch (IOException)
        {
            // File rotated away while reading, skip silently
        }
    }

    /// <summary>
    /// Trace: a 39-character line fails at once; otherwise the trimmed first 22 characters must
    /// match the format, characters 23–28 must be an integer, and characters 30–39 must name a
    /// known level. A line of exactly 40 characters yields an empty message.
    /// </summary>
    private ParseResult ParseLine(string line)
    {
        if (line.Length < MinLineLength)
            return new ParseResult(false, null!);

        var timestampStr = line[..22].Trim();

        // Runs before the first parse, so whichever qualifying line comes first decides the format
        // for the instance.
        EnsureDateTimeFormatIsInitialized(timestampStr);

        if (!DateTime.TryParseExact(timestampStr, _dateTimePattern!, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var timestamp))
            return new ParseResult(false, null!);

        // Parse thread ID (quick integer check)
        var threadIdStr = line.Substring(23, 6).Trim();
        // The thread id is only checked as an integer, then discarded.
        if (!int.TryParse(threadIdStr, out _))
            return new ParseResult(false, null!);

        // Parse log level
        var levelStr = line.Substring(30, 10).Trim();
        if (!LogLevelMap.TryGetValue(levelStr, out var logLevel))
            return new ParseResult(false, null!);

        var message = line.Length > MinLineLength ? line[MinLineLength..] : string.Empty;

        var entry = new LogSearchEntry(
            Timestamp: timestamp,
            LogLevel: logLevel,
            Message: message);

        return new ParseResult(true, entry);
    }

    private void EnsureDateTimeFormatIsInitialized(string timestampStr)
    {
        if (_dateTimePattern != null)
            return;
        
        var result = DateTimeFormatDetector.DetectFormat([timestampStr], false, out var detectedFormat);
        // If detection fails, the logger's own pattern is used.
        _dateTimePattern = result == FormatDetectionResult.Success ? detectedFormat : LogRecordFormatter.DateTimePattern;
    }

    private static bool MatchesFilter(LogLevel level, LogLevelFilter filter)
    {
        // ErrorsOrWarning keeps critical, error and warning; ErrorsOnly keeps critical and error;
        // any other filter value keeps nothing.
        return filter switch
        {
            LogLevelFilter.ErrorsOrWarning => level.IsCritical || level.IsError || level.IsWarning,
            LogLevelFilter.ErrorsOnly => level.IsCritical || level.IsError,
            _ => false
        };
    }

    /// <summary>
    /// Entry is null whenever Success is false, so read it only after checking Success.
    /// </summary>
    private record ParseResult(bool Success, LogSearchEntry Entry);
}

/// <summary>
/// A single log entry returned from search.
/// </summary>
public record LogSearchEntry(
    DateTime Timestamp,
    LogLevel LogLevel,
    string Message);

/// <summary>
/// Log entries for a single day.
/// </summary>
public record DailyLogSearchEntries(
    DateOnly Date,
    List<LogSearchEntry> Entries);

/// <summary>
/// Complete search result including stats.
/// </summary>
public record LogSearchResult(
    List<DailyLogSearchEntries> DailyEntries,
    int UnparsedLineCount);
