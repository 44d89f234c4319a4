using System;

namespace Morph.Agent.Services;

/// <summary>
/// Streaming availability probe result for Worker process temporary directory.
/// </summary>
internal sealed class WorkerTempPathProbeResult
{
    /// <summary>
    /// Null path and message become empty strings, so callers never see null in those properties.
    /// </summary>
    private WorkerTempPathProbeResult(string tempPath, bool isWritable, string userMessage, Exception? error)
    {
        TempPath = tempPath ?? string.Empty;
        IsWritable = isWritable;
        UserMessage = userMessage ?? string.Empty;
        Error = error;
    }

    /// <summary>
    /// Gets temporary directory path that was probed.
    /// </summary>
    public string TempPath { get; }

    /// <summary>
    /// Gets true if temporary directory is available for read/write/delete operations.
    /// </summary>
    public bool IsWritable { get; }

    /// <summary>
    /// Gets user-facing error message for startup failure.
    /// </summary>
    public string UserMessage { get; }

    /// <summary>
    /// Gets underlying error for logging/diagnostics.
    /// </summary>
    public Exception? Error { get; }

    /// <summary>
    /// A writable result carries no message and no error.
    /// </summary>
    public static WorkerTempPathProbeResult Writable(string tempPath)
    {
        return new WorkerTempPathProbeResult(tempPath, true, string.Empty, null);
    }

    /// <summary>
    /// A not-writable result always carries the path, the message and the exception that caused the
    /// failure.
    /// </summary>
    public static WorkerTempPathProbeResult NotWritable(string tempPath, string userMessage, Exception error)
    {
        return new WorkerTempPathProbeResult(tempPath, false, userMessage, error);
    }
}
