using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>Body of the End frame (bytes 5–44 of the 45-byte frame).</summary>
/// <remarks>Upload: client sends this to finalize.
/// Download: server sends this with the container-set total after the last Data frame (hash only when the download request set RequestHash; always 40 bytes).</remarks>
public readonly partial struct EndPayload
{
    /// <summary>
    /// For a download, this is the container set's total, not just the bytes of the last Data
    /// frame.
    /// </summary>
    public long TotalBytes { get; init; }
    /// <summary>32-byte SHA-256. Null when <c>RequestHash</c> was not set.</summary>
    public byte[] Hash { get; init; }
}

/// <summary>Body of the Error frame.</summary>
public readonly struct ErrorPayload
{
    /// <summary>
    /// Count of bytes moved before the failure, written as a little-endian 64-bit value ahead of
    /// the fault bytes.
    /// </summary>
    public long BytesTransferred { get; init; }
    public FaultBase Fault { get; init; }
}

/// <summary>Body of the Cancel frame.</summary>
public readonly struct CancelPayload
{
    /// <summary>
    /// Reason is UTF-8 on the wire; a null reason is sent as zero bytes after the 8-byte count.
    /// </summary>
    public long BytesTransferred { get; init; }
    public string Reason { get; init; }
}

/// <summary>Body of the Ack frame.</summary>
/// <remarks>
/// Upload: server sends this on successful completion after the client's End frame.
/// Download: client sends this as the consumption acknowledgment after all Data frames and the End frame.
/// Resulting size or hash is in the End payload frame.
/// </remarks>
public readonly struct AckPayload
{
    /// <summary>
    /// Serialized with protobuf-net and limited to MaxMetadataSize on the writer side.
    /// </summary>
    public StreamMetadata Metadata { get; init; }
    /// <summary>Internal custom response bytes. Null means <c>response_length = 0</c> on the wire.</summary>
    public byte[] Response { get; init; }
}

/// <summary>Body of the upload result frame (8).</summary>
/// <remarks>
/// Upload: server sends this once completion is known, after Ack.
/// Unlike the Ack frame, this frame does not include container metadata; the
/// sender already knows the upload destination.
/// </remarks>
public readonly struct UploadResultPayload
{
    /// <summary>Logical upload size known when this frame is sent.</summary>
    public long BytesTransferred { get; init; }
    /// <summary>32-byte SHA-256. Null when unavailable or not requested.</summary>
    public byte[] Hash { get; init; }
    /// <summary>Internal custom completion response bytes from the destination container handler.</summary>
    public byte[] Response { get; init; }
}

/// <summary>Inline download completion payload carrying container metadata and one-frame data.</summary>
public struct InlineDownloadPayload : IDisposable
{
    /// <summary>
    /// Metadata, response and data all travel in one frame, so their combined size stays within
    /// MaxInlineFrameSize.
    /// </summary>
    public StreamMetadata Metadata { get; init; }
    /// <summary>Internal custom response bytes. Null means response_length = 0 on the wire.</summary>
    public byte[] Response { get; init; }
    /// <summary>
    /// Equals the length of Data, because the writer rejects a mismatch.
    /// </summary>
    public long TotalBytes { get; init; }
    /// <summary>32-byte SHA-256. Null when the request did not opt into hash or the hash is unavailable.</summary>
    public byte[] Hash { get; init; }
    /// <summary>Owned pooled data buffer. Dispose after consuming the data.</summary>
    public PooledBuffer Data { get; init; }

    /// <summary>
    /// Data owns a pooled buffer, so each payload must be disposed exactly once after its data is
    /// consumed.
    /// </summary>
    public void Dispose() => Data.Dispose();
}
