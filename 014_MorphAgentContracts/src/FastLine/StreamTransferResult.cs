using Morph.AgentContracts.FastLine.Protocol;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine;

/// <summary>
/// The outcome of one FastLine transfer: how it ended, how many bytes went through in how long, and what came
/// back (hash, upload response, the local exception or the fault the other side sent).
/// </summary>
public sealed class StreamTransferResult
{
    private StreamTransferResult(TransferStatus status, long bytesTransferred, TimeSpan duration)
    {
        Status = status;
        BytesTransferred = bytesTransferred;
        Duration = duration;
    }

    public TransferStatus Status { get; }
    public bool IsSuccess => Status == TransferStatus.Success;
    public bool IsCancelled => Status == TransferStatus.Cancelled;

    public long BytesTransferred { get; }
    public TimeSpan Duration { get; }

    /// <summary>Null when no time was measured.</summary>
    public double? BytesPerSecond => Duration > TimeSpan.Zero ? BytesTransferred / Duration.TotalSeconds : null;

    /// <summary>SHA-256 of the data; null when not requested or not available.</summary>
    public byte[]? Hash { get; private init; }

    public UploadResponse? Response { get; private init; }

    public Exception? Exception { get; private init; }

    /// <summary>The fault the other side reported in its Error frame.</summary>
    public FaultBase? RemoteFault { get; private init; }

    /// <summary>The reason given with a cancellation, if any.</summary>
    public string? CancelReason { get; private init; }

    public static StreamTransferResult Success(long bytesTransferred, TimeSpan duration, byte[]? hash, UploadResponse? response) =>
        new(TransferStatus.Success, bytesTransferred, duration) { Hash = hash, Response = response };

    public static StreamTransferResult Error(Exception exception, long bytesTransferred, TimeSpan duration) =>
        new(TransferStatus.Error, bytesTransferred, duration) { Exception = exception };

    public static StreamTransferResult RemoteError(FaultBase fault, Exception exception, long bytesTransferred, TimeSpan duration) =>
        new(TransferStatus.Error, bytesTransferred, duration) { RemoteFault = fault, Exception = exception };

    public static StreamTransferResult Cancelled(long bytesTransferred, TimeSpan duration, string? reason = null) =>
        new(TransferStatus.Cancelled, bytesTransferred, duration) { CancelReason = reason };
}
