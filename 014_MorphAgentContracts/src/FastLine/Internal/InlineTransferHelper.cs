using System.Buffers;
using Morph.AgentContracts.FastLine.Protocol;
using ProtoBuf;

namespace Morph.AgentContracts.FastLine.Internal;

/// <summary>
/// Decides whether a transfer is small enough to go in one inline frame instead of Ack, Data and End frames.
/// </summary>
internal static class InlineTransferHelper
{
    /// <summary>The bytes left in a seekable stream; false (and -1) when the length is not known beforehand.</summary>
    public static bool TryGetKnownLength(Stream stream, out long length)
    {
        if (stream is { CanSeek: true })
        {
            length = stream.Length - stream.Position;
            return true;
        }

        length = -1;
        return false;
    }

    /// <summary>
    /// A download is inlined when it has no response payload, its data is within the inline threshold and the whole
    /// frame (metadata included) fits the inline frame limit.
    /// </summary>
    public static bool CanInlineDownload(StreamMetadata metadata, byte[]? response, long length)
    {
        if (length < 0 || length > ProtocolConstants.InlineDataThreshold)
            return false;
        if (response is { Length: > 0 })
            return false;

        return FitsInlineFrame(ProtocolConstants.InlineDownloadFixedPartSize, metadata, 0, length);
    }

    /// <summary>
    /// An upload is inlined when its data is within the inline threshold and the whole frame (metadata and request
    /// included) fits the inline frame limit.
    /// </summary>
    public static bool CanInlineUpload(StreamMetadata metadata, byte[]? request, long length)
    {
        if (length < 0 || length > ProtocolConstants.InlineDataThreshold)
            return false;

        return FitsInlineFrame(ProtocolConstants.InlineUploadFixedPartSize, metadata, request?.Length ?? 0, length);
    }

    private static bool FitsInlineFrame(int fixedPartSize, StreamMetadata metadata, int requestLength, long dataLength)
    {
        var metadataWriter = new ArrayBufferWriter<byte>(256);
        Serializer.Serialize(metadataWriter, metadata ?? new StreamMetadata());
        var frameLength = (long)ProtocolConstants.FrameHeaderSize + fixedPartSize
            + metadataWriter.WrittenCount + requestLength + dataLength;
        return frameLength <= ProtocolConstants.MaxInlineFrameSize;
    }
}
