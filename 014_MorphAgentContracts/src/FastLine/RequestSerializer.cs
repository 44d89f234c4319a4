using ProtoBuf;

namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Encodes and decodes the request and response payloads of FastLine frames (protobuf contracts).
/// </summary>
public static class RequestSerializer
{
    public static byte[] Serialize<T>(T value)
    {
        using var buffer = new MemoryStream();
        Serializer.Serialize(buffer, value);
        return buffer.ToArray();
    }

    /// <summary>
    /// Null for a missing or empty payload.
    /// </summary>
    public static T? Deserialize<T>(byte[]? payload) where T : class
    {
        if (payload is null || payload.Length == 0)
            return null;

        return Serializer.Deserialize<T>(payload.AsSpan());
    }
}

/// <summary>
/// Serializes the request payload of an operation that cannot go without one.
/// </summary>
public static class RequiredRequestPayloadSerializer
{
    public static byte[] Serialize<T>(T request, string operationType) where T : class
    {
        if (request is null)
            throw new ArgumentNullException(nameof(request), $"FastLine {operationType}: a request payload is required.");

        return RequestSerializer.Serialize(request);
    }
}
