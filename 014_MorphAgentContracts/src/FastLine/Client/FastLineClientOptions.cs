using Morph.AgentContracts.Authentication;

namespace Morph.AgentContracts.FastLine.Client;

public sealed class FastLineClientOptions
{
    /// <summary>Sent in the fixed part of the first frame; the server refuses the connection without a valid one.</summary>
    public required SessionToken SessionToken { get; init; }

    /// <summary>Asks for a SHA-256 of the data on both ends, compared when the transfer ends.</summary>
    public bool ComputeHash { get; init; }

    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(Protocol.ProtocolConstants.DefaultConnectTimeoutSeconds);

    public TimeSpan? InactivityTimeout { get; init; } = TimeSpan.FromSeconds(Protocol.ProtocolConstants.DefaultInactivityTimeoutSeconds);
}
