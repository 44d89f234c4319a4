using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// Keeps the loggers of a program: each logger appends its lines to one file in the folder of its
    /// group, and the last lines of each logger are kept in memory for the log views.
    /// </summary>
    public sealed class LogManager : ILogManager
    {
        /// <summary>The number of last records kept in memory per logger.</summary>
        public const int CachedRecordsPerLogger = 1000;

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _groupFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<(string, string), FileLogger> _loggers = new Dictionary<(string, string), FileLogger>();
        private int _lastEventId;
        private static readonly ILogRecordFormatter Formatter = new LogRecordFormatter();

        public void CreateOrChangeGroup(string group, string folder)
        {
            if (group == null) throw new ArgumentNullException(nameof(group));
            if (folder == null) throw new ArgumentNullException(nameof(folder));
            Directory.CreateDirectory(folder);
            lock (_lock)
            {
                _groupFolders[group] = folder;
            }
        }

        /// <summary>
        /// The logger of the file in the group; asked twice for one file, it gives the same logger.
        /// </summary>
        public ILogger CreateLogger(string group, string fileName)
        {
            lock (_lock)
            {
                if (!_groupFolders.ContainsKey(group))
                    throw new InvalidOperationException($"Log group '{group}' was not created");
                if (!_loggers.TryGetValue((group, fileName), out var logger))
                {
                    logger = new FileLogger(this, group, fileName);
                    _loggers[(group, fileName)] = logger;
                }
                return logger;
            }
        }

        public void DropLogFiles(ILogger logger)
        {
            var fileLogger = AsFileLogger(logger);
            lock (_lock)
            {
                fileLogger.LoggerSink.Drop();
            }
        }

        /// <summary>Lines are written as they are logged, so every record logged so far is written.</summary>
        public void WaitAllProcessed()
        {
        }

        public LoggedEventArgs[] GetCachedLogContent(ILogger logger, FSharpOption<DateTime> after, FSharpOption<int> count)
        {
            var fileLogger = AsFileLogger(logger);
            lock (_lock)
            {
                IEnumerable<LoggedEventArgs> records = fileLogger.cached;
                if (after != null)
                    records = records.Where(x => x.LogRecord.TimeStamp > after.Value);
                var result = records.ToArray();
                if (count != null && result.Length > count.Value)
                    result = result.Skip(result.Length - Math.Max(0, count.Value)).ToArray();
                return result;
            }
        }

        internal string GetFilePath(string group, string fileName)
        {
            lock (_lock)
            {
                return Path.Combine(_groupFolders[group], fileName);
            }
        }

        internal LoggedEventArgs Write(FileLogger logger, DateTime dt, LogObject obj, string group)
        {
            lock (_lock)
            {
                var text = obj.ToString();
                if (!string.IsNullOrEmpty(group))
                    text = $"[{group}] {text}";
                var record = new LogRecord(++_lastEventId, dt, RecordTypeOf(obj.Level), text);
                var args = new LoggedEventArgs(record, Formatter.FormatLogRecord(record));
                logger.LoggerSink.Write(args.LogLine);
                logger.cached.Enqueue(args);
                while (logger.cached.Count > CachedRecordsPerLogger)
                    logger.cached.Dequeue();
                return args;
            }
        }

        private static LogRecordType RecordTypeOf(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Regular regular:
                    return regular.Item == LogDomainType.Status ? LogRecordType.Status : LogRecordType.Info;
                default:
                    return level.Tag switch
                    {
                        LogLevel.Tags.Warning => LogRecordType.Warning,
                        LogLevel.Tags.Error => LogRecordType.Error,
                        LogLevel.Tags.Critical => LogRecordType.Error,
                        _ => LogRecordType.Debug
                    };
            }
        }

        private FileLogger AsFileLogger(ILogger logger)
        {
            if (logger is FileLogger fileLogger && ReferenceEquals(fileLogger.Manager, this))
                return fileLogger;
            throw new ArgumentException("The logger was not created by this log manager", nameof(logger));
        }
    }

    /// <summary>
    /// A logger of a <see cref="LogManager"/>: one file in the folder of its group.
    /// </summary>
    public sealed class FileLogger : ILogger
    {
        internal readonly Queue<LoggedEventArgs> cached = new Queue<LoggedEventArgs>();
        private readonly FSharpEvent<FSharpHandler<LoggedEventArgs>, LoggedEventArgs> _logged = new FSharpEvent<FSharpHandler<LoggedEventArgs>, LoggedEventArgs>();

        internal FileLogger(LogManager manager, string group, string fileName)
        {
            Manager = manager;
            LoggerSink = new FileLoggerSink(() => manager.GetFilePath(group, fileName), cached);
        }

        internal LogManager Manager { get; }

        /// <summary>The file the lines go to.</summary>
        public FileLoggerSink LoggerSink { get; }

        public ILogManager LogManager => Manager;

        public event FSharpHandler<LoggedEventArgs> Logged
        {
            add => _logged.Publish.AddHandler(value);
            remove => _logged.Publish.RemoveHandler(value);
        }

        public void Log(LogLevel logLevel, string text) => LogObject(Morph.Scheduler.LogObject.NewText(logLevel, text), null);

        public void LogInfo(string text) => Log(LogLevel.NewRegular(LogDomainType.Info), text);

        public void LogWarn(string text) => Log(LogLevel.Warning, text);

        public void LogError(string text) => Log(LogLevel.Error, text);

        public void LogException(Exception ex, string text) => LogObject(Morph.Scheduler.LogObject.NewException(LogLevel.Error, ex, text), null);

        public void LogObject(LogObject obj, string group) => LogObjectWithDateTime(DateTime.Now, obj, group);

        public void LogObjectWithDateTime(DateTime dt, LogObject @object, string group)
        {
            var args = Manager.Write(this, dt, @object, group);
            _logged.Trigger(this, args);
        }
    }

    /// <summary>
    /// The file of a <see cref="FileLogger"/>; a file that can't be written to drops the line.
    /// </summary>
    public sealed class FileLoggerSink
    {
        private readonly Func<string> _filePath;
        private readonly Queue<LoggedEventArgs> _cached;

        internal FileLoggerSink(Func<string> filePath, Queue<LoggedEventArgs> cached)
        {
            _filePath = filePath;
            _cached = cached;
        }

        public string FilePath => _filePath();

        /// <summary>Whether a line can be appended to the file now.</summary>
        public bool CanWrite
        {
            get
            {
                try
                {
                    using (new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { }
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        internal void Write(string line)
        {
            try
            {
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                System.Diagnostics.Debug.WriteLine($"Can't write to log {FilePath}: {ex.Message}");
            }
        }

        internal void Drop()
        {
            _cached.Clear();
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}
