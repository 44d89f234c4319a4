namespace Morph.AgentContracts.FastLine;

/// <summary>
/// What an upload handler answers: the encoded response the client receives with the upload acknowledgement.
/// </summary>
public sealed class UploadResponse
{
    public byte[]? Payload { get; init; }

    public static UploadResponse From<T>(T response) => new() { Payload = RequestSerializer.Serialize(response) };

    /// <summary>Null when the response carries no payload.</summary>
    public T? Deserialize<T>() where T : class => RequestSerializer.Deserialize<T>(Payload);
}
