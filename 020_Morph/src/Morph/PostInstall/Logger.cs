using System;
using System.IO;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace Morph.PostInstall
{
    /// <summary>
    /// The log of a post-install run: each record is appended to its log file, as a job's
    /// <see cref="TaskLogger"/> does.
    /// </summary>
    [Serializable]
    public class Logger
    {
        internal TaskLogger log;

        public Logger(string logFilePath)
        {
            log = new TaskLogger(logFilePath);
        }

        public string LogFilePath => log.LogFilePath;

        public void Log(LogRecordType recordType, string message) => log.Log(recordType, message);
    }

    /// <summary>
    /// The post-install program's own log, shared by its helpers (Utils). It writes to
    /// postinstall.log in the temp folder until the program sets another one.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class GlobalLogger
    {
        public static Logger Instance { get; set; } = new Logger(Path.Combine(Path.GetTempPath(), "postinstall.log"));
    }
}
