/*
 * Writes a structured log entry through Loggers.Wcf at each stage of a FastLine connection. A new
 * connection is logged at debug level and a transfer start at information level. Errors are logged
 * at error level, and a completion at a level chosen by its outcome. Each hook finishes
 * synchronously and returns a completed ValueTask, so it never awaits and ignores the cancellation
 * token. The class holds no state: each message is built only from the context and result passed
 * in.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
namespace Morph.AgentContracts.FastLine.Interceptors;

/// <summary>
/// Default interceptor that logs all transfer operations.
/// </summary>
public sealed class LoggingInterceptor : IFastLineInterceptor
{
    /// <inheritdoc />
    public int Order => -900;

    /// <inheritdoc />
    public ValueTask OnConnectedAsync(FastLineConnectionContext context, CancellationToken ct)
    {
        Loggers.Wcf.Debug("Connection {ConnectionId} established", context.ConnectionId);
        return ValueTask.CompletedTask;
    }

    /// <inheritdoc />
    public ValueTask OnTransferStartingAsync(FastLineConnectionContext context, CancellationToken ct)
    {
        // A missing remote entity or missing metadata is logged as "unknown" rather than throwing,
        // and ExpectedSize is passed through as null when metadata is absent.
        Loggers.Wcf.Information("Transfer started: ConnectionId={ConnectionId}, StreamId={StreamId}, Entity={EntityId}, Operation={OperationType}, Download={IsDownload}, ExpectedSize={ExpectedSize}",
            context.ConnectionId,
            context.StreamId,
            context.RemoteEntityId ?? "unknown",
            context.Metadata?.OperationType ?? "unknown",
            context.IsDownloadRequest,
            context.Metadata?.ExpectedSize);
        return ValueTask.CompletedTask;
    }

    /// <inheritdoc />
    public ValueTask OnErrorAsync(FastLineConnectionContext context, Exception exception, CancellationToken ct)
    {
        // BytesTransferred comes from the context, so it records how far the transfer got before
        // the exception.
        Loggers.Wcf.Error(exception,
            "Transfer error: ConnectionId={ConnectionId}, StreamId={StreamId}, BytesTransferred={Bytes}",
            context.ConnectionId,
            context.StreamId,
            context.BytesTransferred);
        return ValueTask.CompletedTask;
    }

    /// <inheritdoc />
    public ValueTask OnCompletedAsync(FastLineConnectionContext context, StreamTransferResult result, CancellationToken ct)
    {
        // Success is checked before cancellation, so a result flagged as both is logged as
        // completed.
        if (result.IsSuccess)
        {
            // Speed is bytes per second divided twice by 1024, with a missing rate counted as 0;
            // for example, 5,242,880 B/s logs as 5.00 MB/s.
            Loggers.Wcf.Information("Transfer completed: ConnectionId={ConnectionId}, StreamId={StreamId}, Bytes={Bytes}, Duration={Duration:F2}s, Speed={Speed:F2} MB/s",
                context.ConnectionId,
                context.StreamId,
                result.BytesTransferred,
                result.Duration.TotalSeconds,
                (result.BytesPerSecond ?? 0) / 1024.0 / 1024.0);
        }
        else if (result.IsCancelled)
        {
            Loggers.Wcf.Warning("Transfer cancelled: ConnectionId={ConnectionId}, StreamId={StreamId}, BytesTransferred={Bytes}",
                context.ConnectionId,
                context.StreamId,
                result.BytesTransferred);
        }
        else
        {
            // The error text prefers the local exception's message, then the remote fault's
            // message, and falls back to "Unknown".
            Loggers.Wcf.Error("Transfer failed: ConnectionId={ConnectionId}, StreamId={StreamId}, BytesTransferred={Bytes}, Error={Error}",
                context.ConnectionId,
                context.StreamId,
                result.BytesTransferred,
                result.Exception?.Message ?? result.RemoteFault?.Message ?? "Unknown");
        }
        return ValueTask.CompletedTask;
    }
}
