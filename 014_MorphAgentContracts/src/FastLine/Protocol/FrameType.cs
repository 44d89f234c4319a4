namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>
/// Frame type identifiers for FastLine protocol.
/// </summary>
public enum FrameType : byte
{
    /// <summary>
    /// Contains stream identifier, TotalSize of the stream and metadata (length-prefixed).
    /// Must be sent first.
    /// </summary>
    Header = 0x01,

    /// <summary>
    /// Contains actual stream data
    /// </summary>
    Data = 0x02,

    /// <summary>
    /// Signals successful end of stream.
    /// Must contain hash when HasHashFlag is set.
    /// </summary>
    End = 0x03,

    /// <summary>
    /// Signals error during transfer (terminal frame, no ACK).
    /// </summary>
    Error = 0x04,

    /// <summary>
    /// Signals cancellation of transfer (terminal frame, no ACK).
    /// </summary>
    Cancel = 0x05,

    /// <summary>
    /// Acknowledgment (control only, no stream buffering or backpressure).
    /// Must contain CorrelationId in payload.
    /// </summary>
    Ack = 0x06,

    /// <summary>
    /// Inline payload upload - single frame, no streaming.
    /// </summary>
    InlineUpload = 0x07,
    
    /// <summary>
    /// No summary is given for this frame type or for InlineDownload; their byte values are fixed
    /// wire identifiers.
    /// </summary>
    UploadResult = 0x08,
    
    InlineDownload = 0x09,
}

/// <summary>
/// Transfer status values for End and Error frames.
/// Rides in the first byte of the End or Error frame payload.
/// On the download side, determines whether to write data or throw.
/// On the upload side, determines whether to Commit or Abort staging.
/// </summary>
public enum TransferStatus : byte
{
    /// <summary>Transfer completed normally.</summary>
    Success = 0x00,
    
    /// <summary>Transfer was cancelled gracefully.</summary>
    Cancelled = 0x01,
    
    /// <summary>Protocol or connection error.</summary>
    Error = 0x02
}

/// <summary>
/// Header flags bitmask for FastLine protocol.
/// </summary>
[Flags]
public enum HeaderFlags : byte
{
    /// <summary>
    /// Flags combine, so RequestHash and IsDownloadRequest may both be set in one header byte.
    /// </summary>
    None = 0,

    /// <summary>
    /// Sender requests the receiver to include a SHA256 integrity hash in the End frame.
    /// Receiver writes the TransferStatus byte, then the 32-byte hash.
    /// </summary>
    RequestHash = 1 << 0,

    /// <summary>
    /// Sender indicates intent to receive a stream.
    /// Receiver always computes a hash and sends it in the End frame.
    /// Distinct from RequestHash: this is a standing capability signal, not a per-request ask.
    /// </summary>
    IsDownloadRequest = 1 << 1
}
