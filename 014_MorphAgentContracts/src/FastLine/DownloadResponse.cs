namespace Morph.AgentContracts.FastLine;

/// <summary>
/// What a download handler answers: the metadata and the stream to send, and optional encoded response bytes
/// the client receives before the data. The server disposes <see cref="Stream"/>.
/// </summary>
public sealed class DownloadResponse
{
    public StreamMetadata Metadata { get; init; } = new();

    public Stream Stream { get; init; } = Stream.Null;

    /// <summary>Null when there is no response payload.</summary>
    public byte[]? Response { get; init; }

    public static DownloadResponse Create<T>(StreamMetadata metadata, Stream stream, T response) => new()
    {
        Metadata = metadata,
        Stream = stream,
        Response = RequestSerializer.Serialize(response)
    };
}
