namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>Protocol-wide constant values used by framing, limits, deadlines, and operational safeguards.</summary>
public static class ProtocolConstants
{
    // -------------------------------------------------------------------------
    // Protocol identity
    // -------------------------------------------------------------------------
    public const byte Version = 4;

    // -------------------------------------------------------------------------
    // Header fixed part sizes
    // -------------------------------------------------------------------------
    public const int TokenSize    = 32;   // access token size; sha256 is 32 bytes
    /// <summary>
    /// Matches the 16 bytes written by Guid.TryWriteBytes.
    /// </summary>
    public const int StreamIdSize = 16;   // Guid
    public const int HashSize     = 32;   // sha256 is 32

    // -------------------------------------------------------------------------
    // Frame structure
    // -------------------------------------------------------------------------
    public const int FrameHeaderSize = 5;   // 4 (PayloadLength) + 1 (FrameType)
    /// <summary>
    /// 1 + 1 + 32 + 16 + 4 + 4 bytes; the header writer uses the literal 58, so both must change
    /// together.
    /// </summary>
    public const int HeaderFixedPartSize = 58;
    /// <summary>
    /// The header fixed part of 58, plus an 8-byte total and a 32-byte hash.
    /// </summary>
    public const int InlineUploadFixedPartSize = 98;
    /// <summary>
    /// An 8-byte total plus a 32-byte hash.
    /// </summary>
    public const int EndPayloadSize = 40;
    /// <summary>
    /// The metadata length and the response length, 4 bytes each.
    /// </summary>
    public const int AckFixedPartSize = 8;
    /// <summary>
    /// 8 + 4 + 32 bytes.
    /// </summary>
    public const int UploadResultFixedPartSize = 44;
    /// <summary>
    /// 4 + 4 + 8 + 32 bytes.
    /// </summary>
    public const int InlineDownloadFixedPartSize = 48;
    /// <summary>
    /// The bytesTransferred count only.
    /// </summary>
    public const int ErrorFixedPartSize = 8;

    // -------------------------------------------------------------------------
    // Data and metadata limits
    // -------------------------------------------------------------------------
    /// <summary>OS pipe transfer buffer for the FastLine server (256 KiB).</summary>
    public const int OsPipeBufferSize = 262_144;

    /// <summary>.NET stream pipe reader buffer.</summary>
    public const int StreamPipeReaderBufferSize = 65_536; // 64 KiB

    /// <summary>FileStreamOptions.BufferSize.</summary>
    public const int FileStreamBufferSize = 65_536;       // 64 KiB

    /// <summary>Default data chunk size.</summary>
    public const int DefaultChunkSize = 262_144;          // 256 KiB
    /// <summary>
    /// The upper limit enforced by WriteDataFrameAsync.
    /// </summary>
    public const int MaxChunkSize     = 1_048_576;        // 1 MiB
    /// <summary>
    /// Inline data is held below MaxInlineFrameSize, leaving room for the fixed part, metadata and
    /// request.
    /// </summary>
    public const int InlineDataThreshold = 131_072;       // 128 KiB

    /// <summary>Maximum total frame byte length for an inline frame.</summary>
    public const int MaxInlineFrameSize = 262_144;        // 256 KiB

    /// <summary>Maximum size of the serialized Metadata field.</summary>
    public const int MaxMetadataSize = 65_536;            // 64 KiB

    /// <summary>Maximum size of the Request field.</summary>
    public const int MaxRequestSize = 1_048_576;          // 1 MiB

    /// <summary>Maximum fault buffer size in an Error frame.</summary>
    public const int MaxErrorSize = 1_048_576;            // 1 MiB

    /// <summary>
    /// Equal to OsPipeBufferSize and DefaultChunkSize, so one default chunk fits one buffer.
    /// </summary>
    public const int DefaultPipeBufferSize = 262_144;     // 256 KiB

    // -------------------------------------------------------------------------
    // Intervals and limits
    // -------------------------------------------------------------------------
    /// <summary>Unlimited (-1).</summary>
    public const int MaxServerInstances = -1;

    /// <summary>
    /// In seconds.
    /// </summary>
    public const int DefaultConnectTimeoutSeconds = 30;

    /// <summary>5 minutes.</summary>
    public const int DefaultInactivityTimeoutSeconds = 300;

    /// <summary>
    /// Returns an optimal chunk size for the given expected payload size.
    /// </summary>
    public static int GetOptimalChunkSize(long? expectedSize) => expectedSize switch
    {
        null          => 262_144,   // unknown  → 256 KiB
        < 1_048_576   => 65_536,    // < 1 MiB  → 64 KiB
        < 536_870_912 => 262_144,   // < 512MiB  → 256 KiB
        _             => 1_048_576  // ≥ 512 MiB → 1 MiB
    };
}
