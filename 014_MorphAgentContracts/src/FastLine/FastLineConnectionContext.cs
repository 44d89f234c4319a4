using System.Collections.Concurrent;

namespace Morph.AgentContracts.FastLine;

/// <summary>
/// State of one FastLine connection, shared by the server, its handlers and every interceptor callback.
/// </summary>
public sealed class FastLineConnectionContext
{
    private readonly ConcurrentDictionary<string, object?> _properties = new(StringComparer.Ordinal);
    private long _bytesTransferred;

    /// <summary>Identifies the connection in logs; new for each context.</summary>
    public Guid ConnectionId { get; } = Guid.NewGuid();

    /// <summary>The stream id the client sent in the fixed part of its first frame.</summary>
    public Guid StreamId { get; set; }

    public bool IsDownloadRequest { get; set; }

    /// <summary>Whether the client asked for a SHA-256 hash of the data.</summary>
    public bool HashRequested { get; set; }

    /// <summary>Null until the header payload has been read.</summary>
    public StreamMetadata? Metadata { get; set; }

    /// <summary>The raw request bytes of the header payload; empty when the client sent none.</summary>
    public byte[] RequestPayload { get; set; } = [];

    /// <summary>The entity (agent or server) the session token was validated for; null until authenticated.</summary>
    public string? RemoteEntityId { get; set; }

    public long BytesTransferred => Interlocked.Read(ref _bytesTransferred);

    public void AddBytesTransferred(long count) => Interlocked.Add(ref _bytesTransferred, count);

    public void SetProperty(string key, object? value) => _properties[key] = value;

    /// <summary>
    /// Gets a value set by <see cref="SetProperty"/>; false when the key is not set or holds another type.
    /// </summary>
    public bool TryGetProperty<T>(string key, out T? value)
    {
        if (_properties.TryGetValue(key, out var stored) && stored is T typed)
        {
            value = typed;
            return true;
        }

        value = default;
        return false;
    }
}
