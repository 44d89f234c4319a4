namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Handles streaming file download requests from authenticated agents.
/// Server application implements this interface to serve file streams.
/// </summary>
public interface IFastLineDownloadHandler
{
    /// <summary>
    /// Handles a download request and returns a response with stream metadata.
    /// The actual data will be streamed to the agent via the FastLine connection.
    /// </summary>
    /// <returns>Response containing stream metadata and total size</returns>
    Task<DownloadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct);
}
