namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Handles streaming file upload requests from authenticated agents.
/// Server application implements this interface to receive file streams.
/// </summary>
public interface IFastLineUploadHandler
{
    /// <summary>
    /// Receives the data stream together with the raw request payload bytes.
    /// </summary>
    Task<UploadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, Stream stream, FastLineConnectionContext context, CancellationToken ct);
}
