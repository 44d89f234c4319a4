namespace Morph.AgentContracts.FastLine.Exceptions;

/// <summary>
/// The other side cancelled the transfer (a Cancel frame); the message is the reason it gave.
/// </summary>
public sealed class TransferCancelledException : Exception
{
    public TransferCancelledException(string reason, long bytesTransferred)
        : base(reason)
    {
        Reason = reason;
        BytesTransferred = bytesTransferred;
    }

    public string Reason { get; }

    /// <summary>Bytes moved before the cancellation.</summary>
    public long BytesTransferred { get; }
}
