using System;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// The kind of one line in a task's or the server's log.
    /// </summary>
    public enum LogRecordType
    {
        Info,
        Warning,
        Error,
        Debug,
        /// <summary>
        /// A status message sent by the running project.
        /// </summary>
        Status
    }

    /// <summary>
    /// The domain of a regular log message: plain information, a status, or a read, change or outside
    /// access it reports.
    /// </summary>
    public enum LogDomainType
    {
        Info,
        Status,
        Read,
        Alter,
        External
    }

    /// <summary>
    /// The level of a message given to an <see cref="ILogger"/> (an F# union: Verbose, Debug,
    /// Regular of a <see cref="LogDomainType"/>, Warning, Error, Critical). The cases without data are
    /// single instances; equality is structural.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LogLevel : IEquatable<LogLevel>
    {
        public static class Tags
        {
            public const int Verbose = 0;
            public const int Debug = 1;
            public const int Regular = 2;
            public const int Warning = 3;
            public const int Error = 4;
            public const int Critical = 5;
        }

        private LogLevel()
        {
        }

        public abstract int Tag { get; }

        public static LogLevel Verbose { get; } = new Simple(Tags.Verbose, "Verbose");
        public static LogLevel Debug { get; } = new Simple(Tags.Debug, "Debug");
        public static LogLevel Warning { get; } = new Simple(Tags.Warning, "Warning");
        public static LogLevel Error { get; } = new Simple(Tags.Error, "Error");
        public static LogLevel Critical { get; } = new Simple(Tags.Critical, "Critical");
        public static LogLevel NewRegular(LogDomainType item) => new Regular(item);

        public bool IsVerbose => Tag == Tags.Verbose;
        public bool IsDebug => Tag == Tags.Debug;
        public bool IsRegular => Tag == Tags.Regular;
        public bool IsWarning => Tag == Tags.Warning;
        public bool IsError => Tag == Tags.Error;
        public bool IsCritical => Tag == Tags.Critical;

        public bool Equals(LogLevel other) =>
            other is not null && other.Tag == Tag && (!(this is Regular r) || r.Item == ((Regular)other).Item);

        public override bool Equals(object obj) => Equals(obj as LogLevel);

        public override int GetHashCode() => this is Regular r ? HashCode.Combine(Tag, r.Item) : Tag;

        [Serializable]
        private sealed class Simple : LogLevel
        {
            private readonly int tag;
            private readonly string name;

            internal Simple(int tag, string name)
            {
                this.tag = tag;
                this.name = name;
            }

            public override int Tag => tag;
            public override string ToString() => name;
        }

        [Serializable]
        public sealed class Regular : LogLevel
        {
            internal Regular(LogDomainType item)
            {
                this.item = item;
            }

            internal readonly LogDomainType item;
            public LogDomainType Item => item;
            public override int Tag => Tags.Regular;
            // The level column of a server log line is ten characters wide and the log search reads a regular
            // level back by this text, so it is the domain alone.
            public override string ToString() => item.ToString();
        }
    }

    /// <summary>
    /// What started a run of a job.
    /// </summary>
    public enum JobTriggerType
    {
        Manual,
        Schedule,
        ByGetRequest
    }

    /// <summary>
    /// One record of a task log.
    /// </summary>
    [Serializable]
    public sealed class LogRecord
    {
        public LogRecord(int eventId, DateTime timeStamp, LogRecordType recordType, string message)
        {
            EventId = eventId;
            TimeStamp = timeStamp;
            RecordType = recordType;
            Message = message;
        }

        /// <summary>
        /// Grows by one for each record of the same logger, so readers can ask for the records after
        /// the last one they saw.
        /// </summary>
        public int EventId { get; }
        public DateTime TimeStamp { get; }
        public LogRecordType RecordType { get; }
        public string Message { get; }

        public override string ToString() => $"{TimeStamp:yyyy-MM-dd HH:mm:ss} {RecordType}: {Message}";
    }

    /// <summary>
    /// Carries a log record to the listeners of <see cref="IHasOnLogEvent.OnLogDataEvent"/>.
    /// </summary>
    public sealed class LogDataEventArgs : EventArgs
    {
        public LogDataEventArgs(LogRecord logRecord)
        {
            LogRecord = logRecord;
        }

        public LogRecord LogRecord { get; }
    }

    /// <summary>
    /// An object an <see cref="ILogger"/> writes: a text or an exception with a text, each at a level
    /// (an F# union: NewText, NewException).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LogObject
    {
        public static class Tags
        {
            public const int Text = 0;
            public const int Exception = 1;
        }

        private LogObject(LogLevel level)
        {
            this.level = level;
        }

        internal readonly LogLevel level;

        public abstract int Tag { get; }
        public LogLevel Level => level;
        public bool IsText => Tag == Tags.Text;
        public bool IsException => Tag == Tags.Exception;

        public static LogObject NewText(LogLevel level, string text) => new Text(level, text);
        public static LogObject NewException(LogLevel level, System.Exception exception, string text) => new Exception(level, exception, text);

        [Serializable]
        public sealed class Text : LogObject
        {
            internal Text(LogLevel level, string text) : base(level) { item2 = text; }
            internal readonly string item2;
            public override int Tag => Tags.Text;
            public string Item2 => item2;
            public override string ToString() => item2;
        }

        [Serializable]
        public sealed class Exception : LogObject
        {
            internal Exception(LogLevel level, System.Exception exception, string text) : base(level)
            {
                item2 = exception;
                item3 = text;
            }
            internal readonly System.Exception item2;
            internal readonly string item3;
            public override int Tag => Tags.Exception;
            public System.Exception Item2 => item2;
            public string Item3 => item3;
            public override string ToString() => $"{item3}: {item2}";
        }
    }

    /// <summary>
    /// Raised by an <see cref="ILogger"/> for each record it logged, with the line written for it.
    /// </summary>
    public sealed class LoggedEventArgs : EventArgs
    {
        public LoggedEventArgs(LogRecord logRecord, string logLine)
        {
            LogRecord = logRecord;
            LogLine = logLine;
        }

        public LogRecord LogRecord { get; }
        public string LogLine { get; }
    }

    /// <summary>
    /// Keeps the loggers of a program: each logger writes one file in the folder of its group, and
    /// the last lines of each are kept in memory.
    /// </summary>
    public interface ILogManager
    {
        /// <summary>
        /// Creates the group, or moves its loggers' files to the new folder from now on.
        /// </summary>
        void CreateOrChangeGroup(string group, string folder);

        ILogger CreateLogger(string group, string fileName);

        void DropLogFiles(ILogger logger);

        /// <summary>
        /// Returns when every record logged so far has been written.
        /// </summary>
        void WaitAllProcessed();

        /// <summary>
        /// The kept records of the logger, those after the time if one is given, at most count of
        /// the last ones if a count is given.
        /// </summary>
        LoggedEventArgs[] GetCachedLogContent(ILogger logger, FSharpOption<DateTime> after, FSharpOption<int> count);
    }

    /// <summary>
    /// A job's run failed with this error.
    /// </summary>
    [Serializable]
    public sealed class JobExecutionError
    {
        public JobExecutionError(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }
}
