using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.FSLogic.Events;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Provides access (simple per/client) to internal event-driven bus
/// </summary>
public interface IEventBusPipe
{
    /// <summary>
    /// Puts event into the queue asynchronously
    /// </summary>
    /// <param name="evnt"></param>
    void EnqueueEvent(EventBase evnt);
    /// <summary>
    /// Puts event into the queue asynchronously and waits for a response from the event processor
    /// </summary>
    /// <param name="evnt"></param>
    Task<AwaitableCommandResult<TResultData>> AwaitEvent<TResultData>(AwaitableCommandBase<TResultData> evnt);

    /// <summary>
    /// Logs info message
    /// </summary>
    /// <param name="message"></param>
    void LogInfo(string message);

    /// <summary>
    /// Logs error message
    /// </summary>
    /// <param name="message"></param>
    void LogError(string message);

    /// <summary>
    /// Logs exception
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="message"></param>
    void LogException(System.Exception ex, string message);

    /// <summary>
    /// Logs debug message
    /// </summary>
    /// <param name="message"></param>
    void LogDebug(string message);

    /// <summary>
    /// Logs several lines under one level, so they stay together in the output.
    /// </summary>
    void LogMulti(LogLevel level, IEnumerable<string> lines);

    /// <summary>
    /// Logs warning message
    /// </summary>
    /// <param name="message"></param>
    void LogWarn(string message);
    /// <summary>
    /// Logs a structured object instead of plain text.
    /// </summary>
    void LogObject(LogObject logObject);
}
