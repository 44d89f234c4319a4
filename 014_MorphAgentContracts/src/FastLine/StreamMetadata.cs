using ProtoBuf;

namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Metadata of one FastLine stream, sent protobuf-encoded in the Header, Ack and inline download frames:
/// the operation the stream belongs to (one of <see cref="FastLineOperations"/>) and its size when known.
/// </summary>
[ProtoContract]
public sealed class StreamMetadata
{
    [ProtoMember(1)]
    public string? OperationType { get; set; }

    /// <summary>
    /// Null when the sender does not know the length beforehand (a stream that cannot seek).
    /// </summary>
    [ProtoMember(2)]
    public long? ExpectedSize { get; set; }
}
