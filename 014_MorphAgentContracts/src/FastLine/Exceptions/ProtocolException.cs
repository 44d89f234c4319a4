namespace Morph.AgentContracts.FastLine.Exceptions;

/// <summary>
/// The other side broke the FastLine protocol (a malformed or unexpected frame); the connection is closed.
/// </summary>
public sealed class ProtocolException : Exception
{
    public ProtocolException(string message, long bytesTransferred = 0)
        : base(message)
    {
        BytesTransferred = bytesTransferred;
    }

    /// <summary>Bytes moved before the violation.</summary>
    public long BytesTransferred { get; }
}
