/*
 * Extends the scheduler logger with critical logging that takes an exception, debug logging, and
 * access to a default logger.
 */
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Interfaces;

public interface IServerLogger : ILogger
{
    void LogCritical(System.Exception ex, string text);

    void LogDebug(string text);

    ILogger DefaultLogger { get; }
}
