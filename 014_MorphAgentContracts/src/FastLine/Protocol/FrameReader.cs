/*
 * Decodes the frames of a binary stream protocol from a PipeReader: a header holding a type byte
 * and a little-endian Int32 payload length, followed by a typed payload. Most public readers check
 * the declared payload length against fixed minimums and maximums. They then pull exactly that
 * many bytes into a PooledBuffer through ReadExactlyAsync and pass the buffer to a private parser,
 * which reads little-endian fields, checks the embedded lengths against the payload length and
 * copies out whatever must outlive the buffer. Callers read a frame header first and then the
 * reader for that type with its length; Header and InlineUpload payloads are read in two steps,
 * fixed part first, whose lengths then drive ReadHeaderPayloadAsync. Malformed or truncated input
 * raises ProtocolException, while a pipe that ends before any header byte yields null.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Pipelines;
using System.Text;
using Morph.AgentContracts.FastLine.Exceptions;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>
/// Reads frames from a PipeReader.
/// </summary>
public static class FrameReader {
    /// <summary>
    /// Both the Header and the InlineUpload fixed parts must carry exactly this version in their
    /// first byte; any other value fails parsing with a ProtocolException.
    /// </summary>
    private const byte SupportedProtocolVersion = 4;

    // Upper bound for data, error and cancel bodies (1 MiB).
    private const int MaxBodySize = 1024 * 1024;

    // 256 KiB frame minus the 5-byte frame header.
    private const int MaxInlineFramePayload = 256 * 1024 - 5;

    /// <summary>
    /// Reads a frame header (type + length).
    /// </summary>
    public static async ValueTask<(FrameType Type, int Length)?> ReadFrameHeaderAsync(
        PipeReader reader,
        CancellationToken ct = default) {
        // Null from ReadExactlyAsync means the pipe completed before any header byte arrived, and
        // it is passed on as null so the caller can tell a clean end of stream from a broken
        // frame; a header cut off partway throws instead.
        var result = await ReadExactlyAsync(reader, FrameHeader.Size, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            return null;
        }
        // The using disposes the pooled buffer after parsing; the returned tuple holds only
        // values, so nothing refers back to the buffer.
        using (buffer) {
            return ParseFrameHeader(buffer.Memory);
        }
    }

    private static (FrameType Type, int Length) ParseFrameHeader(ReadOnlyMemory<byte> buffer) {
        var span = buffer.Span;
        var type = (FrameType)span[0];
        // The four bytes after the type byte form a little-endian Int32; for example 03 10 00 00
        // 00 parses to type 3 with length 16. A length with its top bit set reads as negative and
        // is rejected below.
        var length = BinaryPrimitives.ReadInt32LittleEndian(span[1..]);

        if (length < 0) {
            throw new ProtocolException($"Invalid frame payload length: {length}");
        }

        return (type, length);
    }

    /// <summary>
    /// Reads the fixed part of the Header payload (version + flags + token + streamId + lengths).
    /// </summary>
    public static async ValueTask<HeaderFixedPart> ReadHeaderFixedPartAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // Both limits apply before any byte is read, so an out-of-range length leaves the pipe
        // untouched; the upper bound is the fixed part plus the largest allowed metadata and
        // request.
        if (payloadLength < HeaderFixedPart.Size) {
            throw new ProtocolException($"Header payload too small: {payloadLength}");
        }
        var maxHeaderPayload = HeaderFixedPart.Size + MaxSizes.Metadata + MaxSizes.Request;
        if (payloadLength > maxHeaderPayload) {
            throw new ProtocolException($"Header payload too large: {payloadLength} bytes, max {maxHeaderPayload}");
        }

        // Only the fixed part is consumed here; the metadata and request bytes stay in the pipe
        // and must be read next with the lengths in the returned HeaderFixedPart, or the next
        // frame header would be read from the middle of them.
        var result = await ReadExactlyAsync(reader, HeaderFixedPart.Size, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading header");
        }
        using (buffer) {
            return ParseHeaderFixedPart(buffer.Memory, payloadLength);
        }
    }

    /// <summary>
    /// Reads the fixed part of the InlineUpload payload (version + flags + token + streamId + metadataLength + requestLength + totalBytes + hash).
    /// Returns the parsed fields and the expected data bytes.
    /// Caller should then read metadata, request, and data separately.
    /// </summary>
    public static async ValueTask<InlineUploadFixedPart> ReadInlineUploadFixedPartAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // Bounds are checked before reading: the payload must hold at least the fixed part, and
        // the whole payload must fit within MaxInlineFramePayload.
        if (payloadLength < InlineUploadFixedPart.Size) {
            throw new ProtocolException($"Inline upload payload too small: {payloadLength}");
        }
        if (payloadLength > MaxInlineFramePayload) {
            throw new ProtocolException($"Inline upload payload too large: {payloadLength} bytes, max {MaxInlineFramePayload}");
        }

        // Reads just the fixed part; the metadata, request and data bytes that follow stay in the
        // pipe for the caller's next reads.
        var result = await ReadExactlyAsync(reader, InlineUploadFixedPart.Size, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading inline upload header");
        }
        using (buffer) {
            return ParseInlineUploadFixedPart(buffer.Memory, payloadLength);
        }
    }

    /// <summary>
    /// Reads metadata and request bytes from Header or InlineUpload payload.
    /// This is V2 API - replaces V1 ReadHeaderMetadataAsync + separate request reading.
    /// </summary>
    public static async ValueTask<(StreamMetadata Metadata, byte[] Request)> ReadHeaderPayloadAsync(
        PipeReader reader,
        int metadataLength,
        int requestLength,
        CancellationToken ct = default) {
        // Metadata and request arrive back to back, so one read of their combined length fetches
        // both and ParseHeaderPayload splits them; when both are zero the pipe is not touched. The
        // lengths are not range-checked here; values taken from HeaderFixedPart or
        // InlineUploadFixedPart have already passed their parsers' checks.
        var totalDynamicLength = metadataLength + requestLength;
        if (totalDynamicLength == 0) {
            return (new StreamMetadata(), Array.Empty<byte>());
        }

        var result = await ReadExactlyAsync(reader, totalDynamicLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading header payload");
        }
        using (buffer) {
            return ParseHeaderPayload(buffer.Memory, metadataLength, requestLength);
        }
    }

    private static (StreamMetadata Metadata, byte[] Request) ParseHeaderPayload(
        ReadOnlyMemory<byte> buffer,
        int metadataLength,
        int requestLength) {
        var span = buffer.Span;

        // Metadata takes the first metadataLength bytes and is decoded with protobuf-net; an empty
        // slot yields a default StreamMetadata rather than null.
        var metadata = metadataLength > 0
            ? ProtoBuf.Serializer.Deserialize<StreamMetadata>(span[..metadataLength])
            : new StreamMetadata();

        // The request is copied out with ToArray because the pooled buffer is disposed as soon as
        // this parse returns. Example: metadataLength 6 and requestLength 4 give metadata from
        // bytes 0 to 5 and the request from bytes 6 to 9.
        var request = requestLength > 0
            ? span.Slice(metadataLength, requestLength).ToArray()
            : Array.Empty<byte>();

        return (metadata, request);
    }

    /// <summary>
    /// Reads metadata from Header payload after the fixed part.
    /// </summary>
    [Obsolete("Use ReadHeaderPayloadAsync for v0.03+ protocol")]
    public static async ValueTask<StreamMetadata> ReadHeaderMetadataAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // Everything after the fixed part is treated as metadata; a payload no larger than the
        // fixed part returns a default StreamMetadata without reading anything.
        var metadataLength = payloadLength - HeaderFixedPart.Size;
        if (metadataLength <= 0) {
            return new StreamMetadata();
        }

        var result = await ReadExactlyAsync(reader, metadataLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading header metadata");
        }
        using (buffer) {
            return ProtoBuf.Serializer.Deserialize<StreamMetadata>(buffer.Memory.Span.Slice(0, metadataLength));
        }
    }

    private static HeaderFixedPart ParseHeaderFixedPart(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var offset = 0;

        // Layout: version (1 byte), flags (1), token (TokenSize), stream id (16), then metadata
        // length and request length (4 bytes each, little-endian), read in that order with offset
        // tracking the position.
        var version = span[offset++];
        if (version != SupportedProtocolVersion) {
            throw new ProtocolException($"Unsupported protocol version: {version}");
        }

        var flags = (HeaderFlags)span[offset++];

        // The token is copied out because the source span belongs to the pooled buffer that the
        // calling method disposes.
        var token = span.Slice(offset, HeaderFixedPart.TokenSize).ToArray();
        offset += HeaderFixedPart.TokenSize;

        // The Guid(ReadOnlySpan<byte>) constructor reads the 16 bytes in the same layout that
        // Guid.ToByteArray produces.
        var streamId = new Guid(span.Slice(offset, 16));
        offset += 16;

        var metadataLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var requestLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);

        // Validate against frame payload length
        var expectedTotal = HeaderFixedPart.Size + metadataLength + requestLength;
        // The declared lengths must account for every payload byte: with metadataLength 10 and
        // requestLength 20, payloadLength must be exactly HeaderFixedPart.Size + 30, or the stream
        // would be out of step for the next frame.
        if (payloadLength != expectedTotal) {
            throw new ProtocolException($"Header payload length mismatch: got {payloadLength}, expected {expectedTotal}");
        }

        // Validate dynamic data sizes
        if (metadataLength < 0 || (long)metadataLength > MaxSizes.Metadata) {
            throw new ProtocolException($"Invalid metadata length: {metadataLength}");
        }
        if (requestLength < 0 || (long)requestLength > MaxSizes.Request) {
            throw new ProtocolException($"Invalid request length: {requestLength}");
        }

        // Only the fixed fields are returned; the caller uses MetadataLength and RequestLength to
        // read the rest of the payload.
        return new HeaderFixedPart {
            Version = version,
            Flags = flags,
            Token = token,
            StreamId = streamId,
            MetadataLength = metadataLength,
            RequestLength = requestLength
        };
    }

    private static InlineUploadFixedPart ParseInlineUploadFixedPart(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var offset = 0;

        // Same layout as the Header fixed part up to the request length, followed by an 8-byte
        // little-endian total byte count and a hash of HashSize bytes.
        var version = span[offset++];
        if (version != SupportedProtocolVersion) {
            throw new ProtocolException($"Unsupported protocol version: {version}");
        }

        var flags = (HeaderFlags)span[offset++];

        var token = span.Slice(offset, InlineUploadFixedPart.TokenSize).ToArray();
        offset += InlineUploadFixedPart.TokenSize;

        var streamId = new Guid(span.Slice(offset, 16));
        offset += 16;

        var metadataLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var requestLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var totalBytes = BinaryPrimitives.ReadInt64LittleEndian(span[offset..]);
        offset += 8;

        var hash = ParseHash(span.Slice(offset, InlineUploadFixedPart.HashSize));
        offset += InlineUploadFixedPart.HashSize;

        // Validate dynamic data sizes
        if (metadataLength < 0 || (long)metadataLength > MaxSizes.Metadata) {
            throw new ProtocolException($"Invalid metadata length: {metadataLength}");
        }
        if (requestLength < 0 || (long)requestLength > MaxSizes.Request) {
            throw new ProtocolException($"Invalid request length: {requestLength}");
        }

        // Validate totalBytes against remaining payload
        if (totalBytes < 0 || totalBytes > MaxSizes.InlineData) {
            throw new ProtocolException($"Invalid inline upload data length: {totalBytes}");
        }

        // Calculate expected data bytes in remaining payload
        var remainingAfterMetadataAndRequest = payloadLength - InlineUploadFixedPart.Size - metadataLength - requestLength;
        // Whatever is left after the fixed part, metadata and request is the inline data. Example:
        // a payloadLength of InlineUploadFixedPart.Size + 100 with metadata 10 and request 20
        // leaves 70 data bytes; a negative remainder means the declared lengths exceed the
        // payload.
        if (remainingAfterMetadataAndRequest < 0) {
            throw new ProtocolException($"Inline upload payload length mismatch: {payloadLength}");
        }
        // The remainder must also fit MaxSizes.InlineData and match the sender's totalBytes
        // exactly, so in the example above totalBytes must be 70.
        if (remainingAfterMetadataAndRequest > MaxSizes.InlineData) {
            throw new ProtocolException($"Inline upload data too large: {remainingAfterMetadataAndRequest} bytes, max {MaxSizes.InlineData}");
        }
        // Validate totalBytes matches actual data in payload
        if (totalBytes != remainingAfterMetadataAndRequest) {
            throw new ProtocolException($"Inline upload total bytes mismatch: got {totalBytes}, expected {remainingAfterMetadataAndRequest}");
        }

        // DataLength holds the computed remainder as an int, so the caller can read the data
        // without converting TotalBytes.
        return new InlineUploadFixedPart {
            Version = version,
            Flags = flags,
            Token = token,
            StreamId = streamId,
            MetadataLength = metadataLength,
            RequestLength = requestLength,
            TotalBytes = totalBytes,
            DataLength = remainingAfterMetadataAndRequest,
            Hash = hash
        };
    }

    /// <summary>
    /// Reads Data payload - returns buffer with data ready for direct access.
    /// Caller should call PooledBuffer.Dispose() when done.
    /// </summary>
    public static async ValueTask<PooledBuffer> ReadDataPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // A zero-length payload returns an empty PooledBuffer directly, without going through
        // ReadExactlyAsync.
        if (payloadLength == 0) {
            return new PooledBuffer(0);
        }
        if (payloadLength > MaxBodySize) {
            throw new ProtocolException($"Data payload too large: {payloadLength} bytes, max {MaxBodySize}");
        }

        // There is no using here, unlike in the parsing readers, because ownership of the filled
        // buffer passes out with the return value.
        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading data payload");
        }

        return buffer;
    }

    /// <summary>
    /// Reads inline data payload - inline data only, no Hash/TotalBytes wrapper.
    /// </summary>
    public static async ValueTask<PooledBuffer> ReadInlineDataPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        if (payloadLength == 0) {
            return new PooledBuffer(0);
        }
        // The cap here is MaxSizes.InlineData, the same limit the inline parsers apply to their
        // data length, rather than MaxBodySize.
        if (payloadLength > MaxSizes.InlineData) {
            throw new ProtocolException($"Inline data payload too large: {payloadLength} bytes, max {MaxSizes.InlineData}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading inline data payload");
        }

        return buffer;
    }

    /// <summary>
    /// Reads End payload: [totalBytes(8 bytes)] + [hash(32 bytes), all zero when absent].
    /// </summary>
    public static async ValueTask<EndPayload> ReadEndPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // The size must equal EndPayload.Size exactly, because this payload has no variable tail.
        if (payloadLength != EndPayload.Size) {
            throw new ProtocolException($"Invalid end payload size: {payloadLength}, expected {EndPayload.Size}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading end payload");
        }
        using (buffer) {
            return ParseEndPayload(buffer.Memory);
        }
    }

    private static EndPayload ParseEndPayload(ReadOnlyMemory<byte> buffer) {
        var span = buffer.Span;
        // Bytes 0 to 7 hold the little-endian byte count, and the HashSize bytes after them are
        // the hash; when every hash byte is zero, Hash is null, just as ParseHash does it.
        var bytesTransferred = BinaryPrimitives.ReadInt64LittleEndian(span);
        var hashSpan = span.Slice(8, FrameHeader.HashSize);
        var hasHash = hashSpan.IndexOfAnyExcept((byte)0) >= 0;
        return new EndPayload {
            TotalBytes = bytesTransferred,
            Hash = hasHash ? hashSpan.ToArray() : null
        };
    }

    /// <summary>
    /// An Error payload is a fixed part of FrameHeader.MinErrorSize bytes followed by an optional
    /// serialized fault, and its total may exceed that minimum by at most MaxBodySize.
    /// </summary>
    public static async ValueTask<ErrorPayload> ReadErrorPayloadAsync(
        PipeReader reader,
        int payloadLength,
        IFaultSerializer faultSerializer,
        CancellationToken ct = default) {
        if (payloadLength < FrameHeader.MinErrorSize) {
            throw new ProtocolException($"Error payload too small: {payloadLength}");
        }
        var maxErrorPayload = FrameHeader.MinErrorSize + MaxBodySize;
        if (payloadLength > maxErrorPayload) {
            throw new ProtocolException($"Error payload too large: {payloadLength} bytes, max {maxErrorPayload}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading error payload");
        }
        using (buffer) {
            return ParseErrorPayload(buffer.Memory, payloadLength, faultSerializer);
        }
    }

    private static ErrorPayload ParseErrorPayload(
        ReadOnlyMemory<byte> buffer,
        int payloadLength,
        IFaultSerializer faultSerializer) {
        var span = buffer.Span;
        // The first eight bytes are the little-endian count of bytes transferred before the error.
        var bytesTransferred = BinaryPrimitives.ReadInt64LittleEndian(span);
        FaultBase? fault = null;

        // Anything past the minimum size is the fault, decoded by the supplied IFaultSerializer:
        // with payloadLength MinErrorSize + 200 the serializer gets those 200 bytes, and a payload
        // of exactly the minimum leaves Fault null.
        var faultLength = payloadLength - FrameHeader.MinErrorSize;
        if (faultLength > 0) {
            var faultData = span.Slice(FrameHeader.MinErrorSize, faultLength);
            fault = faultSerializer.Deserialize(faultData);
        }

        return new ErrorPayload {
            BytesTransferred = bytesTransferred,
            Fault = fault
        };
    }

    /// <summary>
    /// A Cancel payload has the same shape as an Error payload: a fixed part of MinCancelSize bytes
    /// starting with a little-endian Int64 byte count, then an optional reason of up to MaxBodySize
    /// bytes.
    /// </summary>
    public static async ValueTask<CancelPayload> ReadCancelPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        if (payloadLength < FrameHeader.MinCancelSize) {
            throw new ProtocolException($"Cancel payload too small: {payloadLength}");
        }
        var maxCancelPayload = FrameHeader.MinCancelSize + MaxBodySize;
        if (payloadLength > maxCancelPayload) {
            throw new ProtocolException($"Cancel payload too large: {payloadLength} bytes, max {maxCancelPayload}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading cancel payload");
        }
        using (buffer) {
            return ParseCancelPayload(buffer.Memory, payloadLength);
        }
    }

    private static CancelPayload ParseCancelPayload(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var bytesTransferred = BinaryPrimitives.ReadInt64LittleEndian(span);
        string? reason = null;

        // The tail is decoded as UTF-8 text; an empty tail gives a null Reason, not an empty
        // string.
        var reasonLength = payloadLength - FrameHeader.MinCancelSize;
        if (reasonLength > 0) {
            reason = Encoding.UTF8.GetString(span.Slice(FrameHeader.MinCancelSize, reasonLength));
        }

        return new CancelPayload {
            BytesTransferred = bytesTransferred,
            Reason = reason
        };
    }

    /// <summary>
    /// Reads Ack payload: [metadataLength(4 bytes)] + [responseLength(4 bytes)] + [protobuf metadata] + [response bytes]
    /// </summary>
    public static async ValueTask<AckPayload> ReadAckPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // The lower bound covers the two length fields; the upper bound is those fields plus the
        // largest allowed metadata and response.
        if (payloadLength < FrameHeader.MinMetadataLengthSize) {
            throw new ProtocolException($"Ack payload too small: {payloadLength}, minimum {FrameHeader.MinMetadataLengthSize}");
        }
        var maxAckPayload = FrameHeader.MinMetadataLengthSize + MaxSizes.Metadata + MaxSizes.Response;
        if (payloadLength > maxAckPayload) {
            throw new ProtocolException($"Ack payload too large: {payloadLength} bytes, max {maxAckPayload}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading ack payload");
        }
        using (buffer) {
            return ParseAckPayload(buffer.Memory, payloadLength);
        }
    }

    private static AckPayload ParseAckPayload(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var offset = 0;

        var metadataLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var responseLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        // Checks the two lengths against the payload: metadataLength 12 with responseLength 0
        // requires a payloadLength of MinMetadataLengthSize + 12. This runs before the sign checks
        // below, which still reject pairs such as 20 and -8 whose sum happens to match.
        var expectedTotal = FrameHeader.MinMetadataLengthSize + metadataLength + responseLength;
        if (payloadLength != expectedTotal) {
            throw new ProtocolException($"Ack payload length mismatch: got {payloadLength}, expected {expectedTotal}");
        }

        // Validate sizes
        if (metadataLength < 0 || (long)metadataLength > MaxSizes.Metadata) {
            throw new ProtocolException($"Invalid ack metadata length: {metadataLength}");
        }
        if (responseLength < 0 || (long)responseLength > MaxSizes.Response) {
            throw new ProtocolException($"Invalid ack response length: {responseLength}");
        }

        // Deserialize metadata if present
        var metadata = metadataLength > 0
            ? ProtoBuf.Serializer.Deserialize<StreamMetadata>(span.Slice(offset, metadataLength))
            : new StreamMetadata();
        // offset now points past the metadata, at the first response byte.
        offset += metadataLength;

        // Copy response bytes
        var response = responseLength > 0
            ? span.Slice(offset, responseLength).ToArray()
            : Array.Empty<byte>();

        return new AckPayload {
            Metadata = metadata,
            Response = response
        };
    }

    /// <summary>
    /// Reads UploadResult payload: [bytesTransferred(8 bytes)] + [responseLength(4 bytes)] + [hash(32 bytes)] + [response bytes]
    /// </summary>
    public static async ValueTask<UploadResultPayload> ReadUploadResultPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // The minimum is the fixed part of byte count, response length and hash; anything above
        // it, up to MaxSizes.Response, is response bytes.
        if (payloadLength < FrameHeader.MinUploadResultSize) {
            throw new ProtocolException($"Upload result payload too small: {payloadLength}, minimum {FrameHeader.MinUploadResultSize}");
        }
        var maxPayload = FrameHeader.MinUploadResultSize + MaxSizes.Response;
        if (payloadLength > maxPayload) {
            throw new ProtocolException($"Upload result payload too large: {payloadLength} bytes, max {maxPayload}");
        }

        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading upload result payload");
        }
        using (buffer) {
            return ParseUploadResultPayload(buffer.Memory, payloadLength);
        }
    }

    private static UploadResultPayload ParseUploadResultPayload(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var offset = 0;

        // Fields are read in wire order (an 8-byte count, a 4-byte response length, then the
        // HashSize-byte hash), each one advancing offset, so offset ends at the first response
        // byte.
        var bytesTransferred = BinaryPrimitives.ReadInt64LittleEndian(span[offset..]);
        offset += 8;

        var responseLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var hash = ParseHash(span.Slice(offset, FrameHeader.HashSize));
        offset += FrameHeader.HashSize;

        // With responseLength 100, payloadLength must be exactly MinUploadResultSize + 100.
        var expectedTotal = FrameHeader.MinUploadResultSize + responseLength;
        if (payloadLength != expectedTotal) {
            throw new ProtocolException($"Upload result payload length mismatch: got {payloadLength}, expected {expectedTotal}");
        }

        // Validate sizes
        if (responseLength < 0 || (long)responseLength > MaxSizes.Response) {
            throw new ProtocolException($"Invalid upload result response length: {responseLength}");
        }

        // Copy response bytes
        var response = responseLength > 0
            ? span.Slice(offset, responseLength).ToArray()
            : Array.Empty<byte>();

        return new UploadResultPayload {
            BytesTransferred = bytesTransferred,
            Hash = hash,
            Response = response
        };
    }

    /// <summary>
    /// Reads InlineDownload payload: [metadataLength(4 bytes)] + [responseLength(4 bytes)] + [totalBytes(8 bytes)] + [hash(32 bytes)] + [metadata] + [response] + [data]
    /// </summary>
    public static async ValueTask<InlineDownloadPayload> ReadInlineDownloadPayloadAsync(
        PipeReader reader,
        int payloadLength,
        CancellationToken ct = default) {
        // The whole frame, data included, is read in one go, so it is bounded by
        // MaxInlineFramePayload as well as by the per-field limits in the parser.
        if (payloadLength < FrameHeader.MinInlineDownloadSize) {
            throw new ProtocolException($"Inline download payload too small: {payloadLength}, minimum {FrameHeader.MinInlineDownloadSize}");
        }
        var maxPayload = MaxInlineFramePayload;
        if (payloadLength > maxPayload) {
            throw new ProtocolException($"Inline download payload too large: {payloadLength} bytes, max {maxPayload}");
        }

        // The read buffer is disposed when parsing returns, which is why
        // ParseInlineDownloadPayload copies the data into a separate PooledBuffer for the result.
        var result = await ReadExactlyAsync(reader, payloadLength, ct).ConfigureAwait(false);
        if (result is not { } buffer) {
            throw new ProtocolException("Connection closed while reading inline download payload");
        }
        using (buffer) {
            return ParseInlineDownloadPayload(buffer.Memory, payloadLength);
        }
    }

    private static InlineDownloadPayload ParseInlineDownloadPayload(ReadOnlyMemory<byte> buffer, int payloadLength) {
        var span = buffer.Span;
        var offset = 0;

        var metadataLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var responseLength = BinaryPrimitives.ReadInt32LittleEndian(span[offset..]);
        offset += 4;

        var totalBytes = BinaryPrimitives.ReadInt64LittleEndian(span[offset..]);
        offset += 8;

        var hash = ParseHash(span.Slice(offset, FrameHeader.HashSize));
        offset += FrameHeader.HashSize;

        // Validate sizes
        if (metadataLength < 0 || (long)metadataLength > MaxSizes.Metadata) {
            throw new ProtocolException($"Invalid inline download metadata length: {metadataLength}");
        }
        if (responseLength < 0 || (long)responseLength > MaxSizes.Response) {
            throw new ProtocolException($"Invalid inline download response length: {responseLength}");
        }

        // Calculate data length from remaining payload
        var dataLength = payloadLength - FrameHeader.MinInlineDownloadSize - metadataLength - responseLength;
        // The data length is not sent; it is what remains after the fixed part, metadata and
        // response. Example: payloadLength MinInlineDownloadSize + 500 with metadata 50 and
        // response 50 leaves 400 data bytes, and totalBytes must then equal 400.
        if (dataLength < 0) {
            throw new ProtocolException($"Inline download payload length mismatch: {payloadLength}");
        }
        if (dataLength > MaxSizes.InlineData) {
            throw new ProtocolException($"Inline download data too large: {dataLength} bytes, max {MaxSizes.InlineData}");
        }
        if (totalBytes < 0 || totalBytes != dataLength) {
            throw new ProtocolException($"Inline download total bytes mismatch: got {totalBytes}, expected {dataLength}");
        }

        // Deserialize metadata if present
        var metadata = metadataLength > 0
            ? ProtoBuf.Serializer.Deserialize<StreamMetadata>(span.Slice(offset, metadataLength))
            : new StreamMetadata();
        offset += metadataLength;

        // Copy response bytes
        var response = responseLength > 0
            ? span.Slice(offset, responseLength).ToArray()
            : Array.Empty<byte>();
        offset += responseLength;

        // Copy data bytes
        var data = new PooledBuffer(dataLength);
        // The result owns the new PooledBuffer, which is created even when dataLength is zero; if
        // copying or building the result throws, the catch disposes it before the exception
        // propagates.
        try {
            if (dataLength > 0) {
                span.Slice(offset, dataLength).CopyTo(data.WritableSpan);
            }

            return new InlineDownloadPayload {
                Metadata = metadata,
                Response = response,
                TotalBytes = totalBytes,
                Hash = hash,
                Data = data
            };
        }
        catch {
            data.Dispose();
            throw;
        }
    }

    /// <summary>
    /// IndexOfAnyExcept returns -1 when every byte is zero, so an all-zero field yields null and
    /// any nonzero byte yields a copy of the field.
    /// </summary>
    private static byte[]? ParseHash(ReadOnlySpan<byte> hashSpan) {
        return hashSpan.IndexOfAnyExcept((byte)0) < 0 ? null : hashSpan.ToArray();
    }

    /// <summary>
    /// Creates a PooledBuffer of count bytes and fills it from the pipe over as many ReadAsync
    /// calls as needed. It returns null only when the pipe completes before the first byte and
    /// throws when it completes partway. On every other exit, including cancellation, the finally
    /// disposes the buffer unless it was handed to the caller.
    /// </summary>
    private static async ValueTask<PooledBuffer?> ReadExactlyAsync(PipeReader reader, int count, CancellationToken ct) {
        var buffer = new PooledBuffer(count);
        var segment = buffer.GetArraySegmentForWriting();
        int totalRead = 0;
        var transferOwnershipToCaller = false;
        try {
            while (totalRead < count) {
                var result = await reader.ReadAsync(ct).ConfigureAwait(false);
                var seq = result.Buffer;

                // An empty, completed read marks the end of the stream: no bytes so far is a clean
                // end, reported as null, while bytes already copied mean a truncated frame. Data
                // still buffered when the writer completes is copied first, and this check only
                // fires on the read after it.
                if (seq.IsEmpty && result.IsCompleted) {
                    if (totalRead == 0) {
                        return null;
                    }
                    throw new ProtocolException($"Connection closed after {totalRead} bytes, expected {count}");
                }

                // Takes no more than is still needed, so bytes of later frames stay in the pipe.
                // Example: count 5 with a first read of 3 bytes copies 3; a second read offering
                // 10 bytes copies only 2.
                var bytesToRead = (int)Math.Min(seq.Length, count - totalRead);
                CopyFromSequence(seq, segment.Array!, totalRead, bytesToRead);
                totalRead += bytesToRead;
                // Advancing to exactly the copied position marks those bytes consumed and nothing
                // beyond them examined, so the next ReadAsync returns the leftover 8 bytes at once
                // or, when everything was taken, waits for new data.
                reader.AdvanceTo(seq.GetPosition(bytesToRead));
            }

            // Set only once the buffer is full, so the finally leaves it alive for the caller.
            transferOwnershipToCaller = true;
            return buffer;
        }
        finally {
            if (!transferOwnershipToCaller) {
                buffer.Dispose();
            }
        }
    }

    private static void CopyFromSequence(ReadOnlySequence<byte> sequence, byte[] buffer, int offset, int count) {
        // The sequence may span several segments; slicing it to count and using the CopyTo
        // extension copies them all, in order, into the array starting at offset.
        var slice = sequence.Slice(0, count);
        slice.CopyTo(buffer.AsSpan(offset, count));
    }
}
