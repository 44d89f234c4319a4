using Morph.AgentContracts.FastLine;

namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>Zero-copy view of the Header frame body (frame type 0x01). Payload offset 5.</summary>
/// <remarks>Layout (63 bytes total): [0] FrameType, [1..4] PayloadLength, [5] Version, [6] Flags,
/// [7..38] Token, [39..54] StreamId, [55..58] MetadataLength, [59..62] RequestLength.
/// The Request field has consistent length semantics: <c>RequestLength = 0</c> means
/// <see langword="null"/> on both sender and receiver.</remarks>
public readonly partial struct HeaderFixedPart
{
    /// <summary>
    /// Written by the sender as ProtocolConstants.Version at byte 5; a receiver can reject a frame
    /// whose version differs.
    /// </summary>
    public byte Version { get; init; }
    public HeaderFlags Flags { get; init; }
    /// <summary>32-byte opaque session token.</summary>
    public ReadOnlyMemory<byte> Token { get; init; }
    /// <summary>
    /// Occupies 16 bytes at offset 39, in the byte order produced by Guid.TryWriteBytes.
    /// </summary>
    public Guid StreamId { get; init; }
    /// <summary>Byte length of the serialized Metadata payload.</summary>
    public int MetadataLength { get; init; }
    /// <summary>
    /// Zero means no Request bytes follow the metadata; the receiver treats that as null, not as an
    /// empty array.
    /// </summary>
    public int RequestLength { get; init; }
    /// <summary>
    /// True when the sender set the RequestHash flag bit in byte 6.
    /// </summary>
    public bool RequestHash => (Flags & HeaderFlags.RequestHash) != 0;
    public bool IsDownloadRequest => (Flags & HeaderFlags.IsDownloadRequest) != 0;
}

/// <summary>Zero-copy view of the inline upload Header frame body (frame type 0x07).</summary>
/// <remarks>
/// Layout (103 bytes total before metadata/request/data payload):
/// [0] FrameType, [1..4] PayloadLength, [5] Version, [6] Flags, [7..38] Token,
/// [39..54] StreamId, [55..58] MetadataLength, [59..62] RequestLength,
/// [63..70] TotalBytes (LE, must equal the inline data length), [71..102] Hash.
///
/// The Request field has consistent length semantics: <c>RequestLength = 0</c> means
/// <see langword="null"/> on both sender and receiver.
/// </remarks>
public readonly partial struct InlineUploadFixedPart
{
    /// <summary>
    /// Byte 5 of the frame, checked the same way as in the plain Header frame.
    /// </summary>
    public byte Version { get; init; }
    /// <summary>Frame-level option bits.</summary>
    public HeaderFlags Flags { get; init; }
    public ReadOnlyMemory<byte> Token { get; init; }
    public Guid StreamId { get; init; }
    public int MetadataLength { get; init; }
    public int RequestLength { get; init; }
    /// <summary>
    /// Always equal to DataLength, because the writer rejects a totalBytes value that differs from
    /// the inline data length.
    /// </summary>
    public long TotalBytes { get; init; }
    public int DataLength { get; init; }
    /// <summary>
    /// All 32 bytes are zero when the sender had no 32-byte hash.
    /// </summary>
    public byte[] Hash { get; init; }
    public bool RequestHash => (Flags & HeaderFlags.RequestHash) != 0;
}
