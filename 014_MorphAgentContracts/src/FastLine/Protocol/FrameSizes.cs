namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>
/// The frame header (type and payload length) and the fixed parts of the small frame bodies, in bytes.
/// </summary>
public static class FrameHeader
{
    /// <summary>1 byte frame type + 4 bytes payload length.</summary>
    public const int Size = ProtocolConstants.FrameHeaderSize;

    public const int HashSize = ProtocolConstants.HashSize;

    /// <summary>Error body: 8 bytes transferred, then the serialized fault.</summary>
    public const int MinErrorSize = ProtocolConstants.ErrorFixedPartSize;

    /// <summary>Cancel body: 8 bytes transferred, then the UTF-8 reason.</summary>
    public const int MinCancelSize = 8;

    /// <summary>Ack body: 4 bytes metadata length + 4 bytes response length, then both parts.</summary>
    public const int MinMetadataLengthSize = ProtocolConstants.AckFixedPartSize;

    /// <summary>Upload result body: 8 bytes transferred + 4 bytes response length + 32 bytes hash.</summary>
    public const int MinUploadResultSize = ProtocolConstants.UploadResultFixedPartSize;

    /// <summary>Inline download body: two 4-byte lengths + 8 bytes total + 32 bytes hash.</summary>
    public const int MinInlineDownloadSize = ProtocolConstants.InlineDownloadFixedPartSize;
}

/// <summary>
/// The largest variable parts a frame may carry, as the writer limits them.
/// </summary>
public static class MaxSizes
{
    public const int Metadata = ProtocolConstants.MaxMetadataSize;
    public const int Request = ProtocolConstants.MaxRequestSize;
    public const int Response = ProtocolConstants.MaxRequestSize;
    public const int InlineData = ProtocolConstants.InlineDataThreshold;
}

/// <summary>
/// The frame type bytes as written on the wire.
/// </summary>
public static class FrameTypes
{
    public const byte Header = (byte)FrameType.Header;
    public const byte Data = (byte)FrameType.Data;
    public const byte End = (byte)FrameType.End;
    public const byte Error = (byte)FrameType.Error;
    public const byte Cancel = (byte)FrameType.Cancel;
    public const byte Ack = (byte)FrameType.Ack;
    public const byte InlineUploadHeader = (byte)FrameType.InlineUpload;
    public const byte UploadResult = (byte)FrameType.UploadResult;
    public const byte InlineDownload = (byte)FrameType.InlineDownload;
}

public readonly partial struct HeaderFixedPart
{
    public const int Size = ProtocolConstants.HeaderFixedPartSize;
    public const int TokenSize = ProtocolConstants.TokenSize;
}

public readonly partial struct InlineUploadFixedPart
{
    public const int Size = ProtocolConstants.InlineUploadFixedPartSize;
    public const int TokenSize = ProtocolConstants.TokenSize;
    public const int HashSize = ProtocolConstants.HashSize;
}

public readonly partial struct EndPayload
{
    public const int Size = ProtocolConstants.EndPayloadSize;
}
