/*
 * Defines the logging contract: levelled and formatted messages, optional debug mirroring,
 * exception writing, reading and clearing the log, the current event id and a Logged event, with
 * the underlying ServerLogger also exposed.
 */
using System;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Interfaces
{
    public interface ILogger
    {
        void ClearLog();
        string[] GetLogContent();
        int CurrentEventId { get; }
        void Log(LogLevel logLevel, string message);
        void LogWithDebugMirroring(LogLevel logLevel, string message);
        Scheduler.ServerLogger InternalLogger { get; }
        event EventHandler<Scheduler.LogRecord> Logged;

        void WriteException(Exception ex);
        void WriteException(string message, Exception ex);

        void LogFormatted(LogLevel logLevel, string message, params object[] args);
        void LogFormattedWithDebugMirroring(LogLevel logLevel, string message, params object[] args);
    }
}
