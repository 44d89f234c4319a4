using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// Writes a job's log: each record is appended as one line to the log file and passed to the
    /// handlers added with <see cref="Add"/>.
    /// </summary>
    [Serializable]
    public class TaskLogger
    {
        internal string logFilePath;
        internal object _lock = new object();
        internal int lastEventId;
        internal FSharpEvent<FSharpHandler<LogRecord>, LogRecord> logged = new FSharpEvent<FSharpHandler<LogRecord>, LogRecord>();

        public TaskLogger(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        public string LogFilePath => logFilePath;

        /// <summary>
        /// Writes one record. Line breaks in the message are kept, so a record may span lines; a
        /// log file that can't be written to drops the line but the handlers still get the record.
        /// </summary>
        public void Log(LogRecordType recordType, string message)
        {
            LogRecord record;
            lock (_lock)
            {
                record = new LogRecord(++lastEventId, DateTime.Now, recordType, message);
                try
                {
                    var folder = Path.GetDirectoryName(logFilePath);
                    if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                    File.AppendAllText(logFilePath, record + Environment.NewLine);
                }
                catch (IOException ex)
                {
                    Debug.WriteLine($"Can't write to log {logFilePath}: {ex.Message}");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Debug.WriteLine($"Can't write to log {logFilePath}: {ex.Message}");
                }
            }
            logged.Trigger(this, record);
        }

        /// <summary>
        /// Adds a handler that gets every record logged from now on.
        /// </summary>
        public void Add(FSharpHandler<LogRecord> handler) => logged.Publish.AddHandler(handler);

        public void Remove(FSharpHandler<LogRecord> handler) => logged.Publish.RemoveHandler(handler);
    }

    /// <summary>
    /// Builds the loggers of the jobs of one space: one log file per job in the space's logs folder.
    /// </summary>
    [Serializable]
    public class TaskLoggerBuilder
    {
        internal string logsFolder;

        public TaskLoggerBuilder(string logsFolder)
        {
            this.logsFolder = logsFolder;
        }

        public string LogsFolder => logsFolder;

        public TaskLogger Build(Guid jobId) => new TaskLogger(Path.Combine(logsFolder, jobId.ToString("D") + ".log"));
    }

    /// <summary>
    /// The scheduler's own log. LogWithDebugMirroring also writes the line to the debug output.
    /// </summary>
    [Serializable]
    public class ServerLogger : TaskLogger
    {
        public ServerLogger(string logFilePath) : base(logFilePath)
        {
        }

        public void LogWithDebugMirroring(LogRecordType recordType, string message)
        {
            Debug.WriteLine($"{recordType}: {message}");
            Log(recordType, message);
        }
    }
}
