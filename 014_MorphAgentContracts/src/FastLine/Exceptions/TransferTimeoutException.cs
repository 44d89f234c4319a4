namespace Morph.AgentContracts.FastLine.Exceptions;

/// <summary>
/// No data moved on the connection for longer than the inactivity timeout.
/// </summary>
public sealed class TransferTimeoutException : Exception
{
    public TransferTimeoutException(string message)
        : base(message)
    {
    }
}
