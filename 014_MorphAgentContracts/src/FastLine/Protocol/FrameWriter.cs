/*
 * Writes each protocol frame into the pipe as a 1-byte frame type, a 4-byte little-endian payload
 * length and a type-specific payload, with all multi-byte integers little-endian. Each public
 * method checks its inputs against ProtocolConstants limits and serializes any StreamMetadata with
 * protobuf-net into a scratch buffer so its length is known. It then computes the exact frame
 * length and passes one reserved slice to a synchronous ToBuffer helper that fills it field by
 * field. The span work sits in those helpers because a Span cannot be held across an await in an
 * async method.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Pipelines;
using System.Text;
using Morph.AgentContracts.Faults;
using ProtoBuf;

namespace Morph.AgentContracts.FastLine.Protocol;

/// <summary>
/// Sequential writer for protocol frames over a pipe.
/// Each write call flushes immediately so frames are delivered without delay.
///
/// Hot-path note: every method asks <c>GetMemory</c> for exactly the bytes of one frame, writes into
/// that slice, advances and flushes. *Maintenance rule:* when modifying any write method here,
/// preserve the <c>GetMemory → slice → Advance</c> pattern and do NOT store the slice across an
/// <c>await</c>.
/// </summary>
public static class FrameWriter
{
    // -------------------------------------------------------------------------
    // Header (0x01)
    // -------------------------------------------------------------------------
    /// <summary>Writes the Header frame, optionally appending a pre-built Request payload, and flushes.</summary>
    public static async ValueTask WriteHeaderFrameAsync(
        PipeWriter writer,
        ReadOnlyMemory<byte> token,
        Guid streamId,
        StreamMetadata metadata,
        byte[] request,
        HeaderFlags flags = HeaderFlags.None,
        CancellationToken ct = default)
    {
        // The token is copied as a fixed 32-byte field with no length prefix, so any other length
        // would shift every later offset; the check rejects it before anything is reserved in the
        // pipe.
        if (token.Length != ProtocolConstants.TokenSize)
            throw new ArgumentException($"Token must be {ProtocolConstants.TokenSize} bytes", nameof(token));

        // Metadata is serialized into a growable scratch buffer first because its byte length must
        // be known before the frame is sized; 256 is only the starting capacity.
        var metadataWriter = new ArrayBufferWriter<byte>(256);
        Serializer.Serialize(metadataWriter, metadata);
        // The limit applies to the serialized size, and an oversized value throws before GetMemory
        // is called, so no partial frame reaches the pipe.
        if (metadataWriter.WrittenCount > ProtocolConstants.MaxMetadataSize)
            throw new ArgumentException($"Metadata too large: {metadataWriter.WrittenCount} bytes", nameof(metadata));

        // A null request is written as length 0 with no bytes, exactly like an empty array, so the
        // receiver cannot tell the two apart.
        var requestBytes = request ?? [];
        if (requestBytes.Length > ProtocolConstants.MaxRequestSize)
            throw new ArgumentException($"Request too large: {requestBytes.Length} bytes", nameof(request));

        // 58 is the fixed part after the frame header: version 1 + flags 1 + token 32 + stream id
        // 16 + metadata length 4 + request length 4. Example: 20 bytes of metadata and a 100-byte
        // request give payloadLen 178 and totalLen 183.
        var payloadLen = 58 + metadataWriter.WrittenCount + requestBytes.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLen;
        // GetMemory may return more than totalLen bytes; the helper fills only the first totalLen
        // and the Advance below commits exactly that many.
        WriteHeaderFrameToBuffer(
            writer.GetMemory(totalLen),
            token,
            streamId,
            metadataWriter.WrittenSpan,
            requestBytes,
            flags,
            payloadLen);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Header without a request payload; the null request is written as RequestLength 0.
    /// </summary>
    public static ValueTask WriteHeaderFrameAsync(
        PipeWriter writer,
        ReadOnlyMemory<byte> token,
        Guid streamId,
        StreamMetadata metadata,
        HeaderFlags flags = HeaderFlags.None,
        CancellationToken ct = default)
        => WriteHeaderFrameAsync(writer, token, streamId, metadata, null, flags, ct);

    private static void WriteHeaderFrameToBuffer(
        Memory<byte> buffer,
        ReadOnlyMemory<byte> token,
        Guid streamId,
        ReadOnlySpan<byte> metadataBytes,
        ReadOnlySpan<byte> requestBytes,
        HeaderFlags flags,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        // Type byte at offset 0 and payload length at offsets 1–4; the payload length counts only
        // the bytes after these 5.
        span[pos++] = FrameTypes.Header;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        span[pos++] = ProtocolConstants.Version;
        span[pos++] = (byte)flags;

        token.Span.CopyTo(span.Slice(pos, ProtocolConstants.TokenSize));
        pos += ProtocolConstants.TokenSize;

        // Guid.TryWriteBytes writes the 16 bytes in the same order as Guid.ToByteArray; its result
        // is not checked because the slice is exactly StreamIdSize long.
        streamId.TryWriteBytes(span.Slice(pos, ProtocolConstants.StreamIdSize));
        pos += ProtocolConstants.StreamIdSize;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], metadataBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], requestBytes.Length);
        pos += 4;

        // Metadata follows the two length fields directly and the request follows the metadata, so
        // a reader splits the tail using MetadataLength and RequestLength.
        metadataBytes.CopyTo(span[pos..]);
        pos += metadataBytes.Length;

        if (requestBytes.Length > 0)
            requestBytes.CopyTo(span[pos..]);
    }

    // -------------------------------------------------------------------------
    // Header (0x07) — inline upload
    // -------------------------------------------------------------------------
    /// <summary>Writes an inline upload frame carrying metadata, an optional pre-built Request payload, one data chunk,
    /// an optional hash, and flushes.</summary>
    public static async ValueTask WriteInlineUploadFrameAsync(
        PipeWriter writer,
        ReadOnlyMemory<byte> token,
        Guid streamId,
        StreamMetadata metadata,
        byte[] request,
        ReadOnlyMemory<byte> data,
        long totalBytes,
        byte[] hash,
        HeaderFlags flags = HeaderFlags.None,
        CancellationToken ct = default)
    {
        if (token.Length != ProtocolConstants.TokenSize)
            throw new ArgumentException($"Token must be {ProtocolConstants.TokenSize} bytes", nameof(token));

        var metadataWriter = new ArrayBufferWriter<byte>(256);
        Serializer.Serialize(metadataWriter, metadata);
        if (metadataWriter.WrittenCount > ProtocolConstants.MaxMetadataSize)
            throw new ArgumentException($"Metadata too large: {metadataWriter.WrittenCount} bytes", nameof(metadata));

        var requestBytes = request ?? [];
        if (requestBytes.Length > ProtocolConstants.MaxRequestSize)
            throw new ArgumentException($"Request too large: {requestBytes.Length} bytes", nameof(request));
        // Inline data has its own cap of InlineDataThreshold (128 KiB), and totalBytes must equal
        // its length, because this one frame declares and carries the whole upload.
        if (data.Length > ProtocolConstants.InlineDataThreshold)
            throw new ArgumentException($"Inline data too large: {data.Length} bytes", nameof(data));
        if (totalBytes < 0 || totalBytes != data.Length)
            throw new ArgumentException($"Inline upload totalBytes must match data length: {totalBytes} != {data.Length}", nameof(totalBytes));

        // 98 is the 58-byte Header fixed part plus 8 for TotalBytes and 32 for the hash slot.
        // Example: 30 bytes of metadata, a 10-byte request and 1,000 data bytes give payloadLen
        // 1,138 and totalLen 1,143.
        var payloadLen = ProtocolConstants.InlineUploadFixedPartSize
            + metadataWriter.WrittenCount
            + requestBytes.Length
            + data.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLen;
        // The separate caps allow far more than MaxInlineFrameSize (256 KiB) combined, since a
        // request alone may be 1 MiB, so the whole frame is checked again here before anything is
        // reserved.
        if (totalLen > ProtocolConstants.MaxInlineFrameSize)
            throw new ArgumentException($"Inline upload frame too large: {totalLen} bytes", nameof(data));

        WriteInlineUploadFrameToBuffer(
            writer.GetMemory(totalLen),
            token,
            streamId,
            metadataWriter.WrittenSpan,
            requestBytes,
            data.Span,
            totalBytes,
            hash,
            flags,
            payloadLen);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteInlineUploadFrameToBuffer(
        Memory<byte> buffer,
        ReadOnlyMemory<byte> token,
        Guid streamId,
        ReadOnlySpan<byte> metadataBytes,
        ReadOnlySpan<byte> requestBytes,
        ReadOnlySpan<byte> dataBytes,
        long totalBytes,
        byte[] hash,
        HeaderFlags flags,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        // Fields up to RequestLength match the plain Header frame byte for byte apart from the
        // type byte; TotalBytes and the hash slot follow them.
        span[pos++] = FrameTypes.InlineUploadHeader;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        span[pos++] = ProtocolConstants.Version;
        span[pos++] = (byte)flags;

        token.Span.CopyTo(span.Slice(pos, ProtocolConstants.TokenSize));
        pos += ProtocolConstants.TokenSize;

        streamId.TryWriteBytes(span.Slice(pos, ProtocolConstants.StreamIdSize));
        pos += ProtocolConstants.StreamIdSize;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], metadataBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], requestBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], totalBytes);
        pos += 8;

        // The hash slot is always 32 bytes, zero-filled when no valid hash is given, so the
        // metadata starts at a fixed offset.
        WriteHash(span, ref pos, hash);

        metadataBytes.CopyTo(span[pos..]);
        pos += metadataBytes.Length;

        if (requestBytes.Length > 0)
            requestBytes.CopyTo(span[pos..(pos + requestBytes.Length)]);
        // The data has no length field of its own: it fills whatever payload remains after the 98
        // fixed bytes, the metadata and the request.
        pos += requestBytes.Length;

        if (dataBytes.Length > 0)
            dataBytes.CopyTo(span[pos..(pos + dataBytes.Length)]);
    }

    // -------------------------------------------------------------------------
    // Data (0x02)
    // -------------------------------------------------------------------------
    /// <summary>Writes one data frame of up to <see cref="ProtocolConstants.MaxChunkSize"/> bytes and flushes.</summary>
    public static async ValueTask WriteDataFrameAsync(
        PipeWriter writer,
        ReadOnlyMemory<byte> data,
        CancellationToken ct = default)
    {
        // Data frames are capped at MaxChunkSize (1 MiB); larger payloads have to be split into
        // several frames by the caller.
        if (data.Length > ProtocolConstants.MaxChunkSize)
            throw new ArgumentException($"Data too large: {data.Length} bytes", nameof(data));

        // A Data payload is the raw bytes with nothing else, so the payload length equals
        // data.Length; an empty chunk produces a 5-byte frame.
        var totalLen = ProtocolConstants.FrameHeaderSize + data.Length;
        WriteDataFrameToBuffer(writer.GetMemory(totalLen), data);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteDataFrameToBuffer(Memory<byte> buffer, ReadOnlyMemory<byte> data)
    {
        var span = buffer.Span;
        // Offsets 1 and 5 are written out here and follow the FrameHeaderSize layout: type byte,
        // 4-byte length, then the data.
        span[0] = FrameTypes.Data;
        BinaryPrimitives.WriteInt32LittleEndian(span[1..], data.Length);
        data.Span.CopyTo(span[5..]);
    }

    // -------------------------------------------------------------------------
    // End (0x03)
    // -------------------------------------------------------------------------
    /// <summary>Writes the End frame with the container set's total payload byte count and flushes.</summary>
    public static async ValueTask WriteEndFrameAsync(
        PipeWriter writer,
        long totalBytes,
        byte[] hash = null,
        CancellationToken ct = default)
    {
        // The End frame has a fixed size: 5-byte frame header + 8-byte total + 32-byte hash slot =
        // 45 bytes, so it is a compile-time constant and needs no size check.
        const int totalLen = ProtocolConstants.FrameHeaderSize + ProtocolConstants.EndPayloadSize;
        WriteEndFrameToBuffer(writer.GetMemory(totalLen), totalBytes, hash);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteEndFrameToBuffer(Memory<byte> buffer, long totalBytes, byte[] hash)
    {
        var span = buffer.Span;
        var pos = 0;

        span[pos++] = FrameTypes.End;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], ProtocolConstants.EndPayloadSize);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], totalBytes);
        pos += 8;

        // A hash is copied only when it is exactly HashSize bytes; null or any other length leaves
        // 32 zero bytes, so the payload is always 40 bytes.
        if (hash is { Length: ProtocolConstants.HashSize })
            hash.CopyTo(span[pos..]);
        else
            span.Slice(pos, ProtocolConstants.HashSize).Clear();
    }

    // -------------------------------------------------------------------------
    // Error (0x04)
    // -------------------------------------------------------------------------
    /// <summary>Writes an Error frame with the given fault and terminates the stream.</summary>
    public static async ValueTask WriteErrorFrameAsync(
        PipeWriter writer,
        long bytesTransferred,
        FaultBase fault,
        IFaultSerializer faultSerializer,
        CancellationToken ct = default)
    {
        // The fault is serialized before sizing, so a serializer failure or an oversized result
        // throws before any bytes are reserved; MaxErrorSize is the only size limit here, with no
        // inline frame cap.
        var faultBytes = faultSerializer.Serialize(fault);
        if (faultBytes.Length > ProtocolConstants.MaxErrorSize)
            throw new ArgumentException($"Fault data too large: {faultBytes.Length} bytes");

        // ErrorFixedPartSize is the 8-byte BytesTransferred; the fault bytes have no length field
        // and fill the rest. Example: a 100-byte fault gives payloadLength 108 and totalLen 113.
        var payloadLength = ProtocolConstants.ErrorFixedPartSize + faultBytes.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLength;
        WriteErrorFrameToBuffer(writer.GetMemory(totalLen), bytesTransferred, faultBytes, payloadLength);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteErrorFrameToBuffer(
        Memory<byte> buffer,
        long bytesTransferred,
        byte[] faultBytes,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        span[pos++] = FrameTypes.Error;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], bytesTransferred);
        pos += 8;

        faultBytes.CopyTo(span[pos..]);
    }

    /// <summary>Convenience overload that maps an exception to a fault with the given mapper.</summary>
    public static ValueTask WriteErrorFrameAsync(
        PipeWriter writer,
        long bytesTransferred,
        Exception exception,
        IFaultMapper faultMapper,
        IFaultSerializer faultSerializer,
        CancellationToken ct = default)
    {
        // The mapper turns the exception into a FaultBase, and the core overload then does the
        // serialization, size check and write.
        var fault = faultMapper.ToFault(exception);
        return WriteErrorFrameAsync(writer, bytesTransferred, fault, faultSerializer, ct);
    }

    // -------------------------------------------------------------------------
    // Cancel (0x05)
    // -------------------------------------------------------------------------
    /// <summary>Writes a Cancel frame and terminates the stream.</summary>
    public static async ValueTask WriteCancelFrameAsync(
        PipeWriter writer,
        long bytesTransferred,
        string reason = null,
        CancellationToken ct = default)
    {
        // A null reason writes no reason bytes, the same as an empty string. The reason has no
        // size cap here and no length field; its length is the payload length minus 8.
        var reasonBytes = reason is not null ? Encoding.UTF8.GetBytes(reason) : [];
        // Example: the reason "timeout" is 7 UTF-8 bytes, so payloadLength is 15 and totalLen 20.
        var payloadLength = 8 + reasonBytes.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLength;
        WriteCancelFrameToBuffer(writer.GetMemory(totalLen), bytesTransferred, reasonBytes, payloadLength);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteCancelFrameToBuffer(
        Memory<byte> buffer,
        long bytesTransferred,
        byte[] reasonBytes,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        span[pos++] = FrameTypes.Cancel;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], bytesTransferred);
        pos += 8;

        if (reasonBytes.Length > 0)
            reasonBytes.CopyTo(span[pos..]);
    }

    // -------------------------------------------------------------------------
    // Ack (0x06)
    // -------------------------------------------------------------------------
    /// <summary>Writes an Ack frame carrying serialized container metadata and an optional custom response, and flushes.</summary>
    public static async ValueTask WriteAckFrameAsync(
        PipeWriter writer,
        StreamMetadata metadata,
        byte[] response = null,
        CancellationToken ct = default)
    {
        // Serialized before sizing, as in the Header frame, so an oversized result throws before
        // the pipe is touched.
        var metadataWriter = new ArrayBufferWriter<byte>(256);
        Serializer.Serialize(metadataWriter, metadata);
        if (metadataWriter.WrittenCount > ProtocolConstants.MaxMetadataSize)
            throw new ArgumentException($"Ack metadata too large: {metadataWriter.WrittenCount} bytes");

        var responseBytes = response ?? [];
        if (responseBytes.Length > ProtocolConstants.MaxRequestSize)
            throw new ArgumentException($"Ack response too large: {responseBytes.Length} bytes");

        // AckFixedPartSize 8 covers the metadata and response length fields. Example: 40 bytes of
        // metadata and no response give payloadLength 48 and totalLen 53; Ack has no inline frame
        // cap.
        var payloadLength = ProtocolConstants.AckFixedPartSize
            + metadataWriter.WrittenCount
            + responseBytes.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLength;
        WriteAckFrameToBuffer(
            writer.GetMemory(totalLen),
            metadataWriter.WrittenSpan,
            responseBytes,
            payloadLength);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteAckFrameToBuffer(
        Memory<byte> buffer,
        ReadOnlySpan<byte> metadataBytes,
        ReadOnlySpan<byte> responseBytes,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        span[pos++] = FrameTypes.Ack;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        // The Ack payload holds no version, token or hash, only the two lengths, then the
        // metadata, then the response.
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], metadataBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], responseBytes.Length);
        pos += 4;

        metadataBytes.CopyTo(span[pos..]);
        pos += metadataBytes.Length;

        if (responseBytes.Length > 0)
            responseBytes.CopyTo(span[pos..]);
    }

    // -------------------------------------------------------------------------
    // Upload result (0x08)
    // -------------------------------------------------------------------------
    /// <summary>Writes the independent upload-result frame carrying result data beyond Ack.</summary>
    public static async ValueTask WriteUploadResultFrameAsync(
        PipeWriter writer,
        long bytesTransferred,
        byte[] response = null,
        byte[] hash = null,
        CancellationToken ct = default)
    {
        // A null response is written as length 0 with no bytes.
        var responseBytes = response ?? [];
        if (responseBytes.Length > ProtocolConstants.MaxRequestSize)
            throw new ArgumentException($"Upload response too large: {responseBytes.Length} bytes", nameof(response));

        // 44 = 8 for BytesTransferred + 4 for the response length + 32 for the hash slot. Because
        // the whole frame must fit MaxInlineFrameSize, the largest response accepted is 262,144 −
        // 5 − 44 = 262,095 bytes, well under MaxRequestSize.
        var payloadLength = ProtocolConstants.UploadResultFixedPartSize + responseBytes.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLength;
        if (totalLen > ProtocolConstants.MaxInlineFrameSize)
            throw new ArgumentException($"Upload result frame too large: {totalLen} bytes", nameof(response));

        WriteUploadResultFrameToBuffer(writer.GetMemory(totalLen), bytesTransferred, responseBytes, hash, payloadLength);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteUploadResultFrameToBuffer(
        Memory<byte> buffer,
        long bytesTransferred,
        ReadOnlySpan<byte> responseBytes,
        byte[] hash,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        span[pos++] = FrameTypes.UploadResult;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], bytesTransferred);
        pos += 8;

        // The response length comes before the hash slot, and the response bytes come last, after
        // the fixed 32-byte hash.
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], responseBytes.Length);
        pos += 4;

        WriteHash(span, ref pos, hash);

        if (responseBytes.Length > 0)
            responseBytes.CopyTo(span[pos..]);
    }

    // -------------------------------------------------------------------------
    // Inline download completion (0x09)
    // -------------------------------------------------------------------------
    /// <summary>Writes an inline download completion frame carrying container metadata, an optional response and
    /// all container-set data in one frame, and flushes.</summary>
    public static async ValueTask WriteInlineDownloadFrameAsync(
        PipeWriter writer,
        StreamMetadata metadata,
        byte[] response,
        ReadOnlyMemory<byte> data,
        long totalBytes,
        byte[] hash = null,
        CancellationToken ct = default)
    {
        var metadataWriter = new ArrayBufferWriter<byte>(256);
        Serializer.Serialize(metadataWriter, metadata);
        if (metadataWriter.WrittenCount > ProtocolConstants.MaxMetadataSize)
            throw new ArgumentException($"Inline download metadata too large: {metadataWriter.WrittenCount} bytes", nameof(metadata));

        var responseBytes = response ?? [];
        if (responseBytes.Length > ProtocolConstants.MaxRequestSize)
            throw new ArgumentException($"Inline download response too large: {responseBytes.Length} bytes", nameof(response));
        // Inline download data is capped like inline upload data, and totalBytes must equal its
        // length, because this frame carries all of the data at once.
        if (data.Length > ProtocolConstants.InlineDataThreshold)
            throw new ArgumentException($"Inline data too large: {data.Length} bytes", nameof(data));
        if (totalBytes < 0 || totalBytes != data.Length)
            throw new ArgumentException($"Inline download totalBytes must match data length: {totalBytes} != {data.Length}", nameof(totalBytes));

        // 48 = metadata length 4 + response length 4 + TotalBytes 8 + hash slot 32. Example: 50
        // bytes of metadata, no response and 2,000 data bytes give payloadLength 2,098 and
        // totalLen 2,103.
        var payloadLength = ProtocolConstants.InlineDownloadFixedPartSize
            + metadataWriter.WrittenCount
            + responseBytes.Length
            + data.Length;
        var totalLen = ProtocolConstants.FrameHeaderSize + payloadLength;
        if (totalLen > ProtocolConstants.MaxInlineFrameSize)
            throw new ArgumentException($"Inline download frame too large: {totalLen} bytes", nameof(data));

        WriteInlineDownloadFrameToBuffer(
            writer.GetMemory(totalLen),
            metadataWriter.WrittenSpan,
            responseBytes,
            data.Span,
            totalBytes,
            hash,
            payloadLength);
        writer.Advance(totalLen);
        await writer.FlushAsync(ct).ConfigureAwait(false);
    }

    private static void WriteInlineDownloadFrameToBuffer(
        Memory<byte> buffer,
        ReadOnlySpan<byte> metadataBytes,
        ReadOnlySpan<byte> responseBytes,
        ReadOnlySpan<byte> dataBytes,
        long totalBytes,
        byte[] hash,
        int payloadLength)
    {
        var span = buffer.Span;
        var pos = 0;

        // Field order differs from the upload frames: both length fields come first, then
        // TotalBytes and the hash, then metadata, response and data.
        span[pos++] = FrameTypes.InlineDownload;
        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], payloadLength);
        pos += 4;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], metadataBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt32LittleEndian(span[pos..], responseBytes.Length);
        pos += 4;

        BinaryPrimitives.WriteInt64LittleEndian(span[pos..], totalBytes);
        pos += 8;

        WriteHash(span, ref pos, hash);

        metadataBytes.CopyTo(span[pos..]);
        pos += metadataBytes.Length;

        // pos moves only when response bytes exist; with length 0 the data starts right after the
        // metadata either way.
        if (responseBytes.Length > 0)
        {
            responseBytes.CopyTo(span[pos..(pos + responseBytes.Length)]);
            pos += responseBytes.Length;
        }

        if (dataBytes.Length > 0)
            dataBytes.CopyTo(span[pos..(pos + dataBytes.Length)]);
    }

    /// <summary>
    /// Used by the inline upload, upload result and inline download frames. A hash that is not
    /// exactly HashSize bytes, null included, becomes 32 zero bytes rather than an error.
    /// </summary>
    private static void WriteHash(Span<byte> span, ref int position, byte[] hash)
    {
        if (hash is { Length: ProtocolConstants.HashSize })
            hash.CopyTo(span.Slice(position, ProtocolConstants.HashSize));
        else
            span.Slice(position, ProtocolConstants.HashSize).Clear();

        // position advances by HashSize whichever branch ran, so the fields after the hash keep
        // fixed offsets.
        position += ProtocolConstants.HashSize;
    }
}
