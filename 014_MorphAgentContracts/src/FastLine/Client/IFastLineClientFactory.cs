namespace Morph.AgentContracts.FastLine.Client;

/// <summary>
/// Factory for creating authenticated FastLine clients.
/// Used by agents to establish connections to the server for file and result transfers.
/// </summary>
public interface IFastLineClientFactory
{
    /// <summary>
    /// Creates a new authenticated FastLine client.
    /// </summary>
    /// <param name="computeHash">If true, computes SHA256 hash for stream integrity validation.</param>
    /// <returns>A configured FastLineClient instance.</returns>
    FastLineClient CreateClient(bool computeHash = false);
}
