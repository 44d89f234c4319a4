using System;
using System.Threading;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.DataDrivers.Text;

/// <summary>
/// Reads delimited records from a chunked span reader; bufferPos and bufferEnd mark the unread part
/// of the current staging chunk.
/// </summary>
internal class DelimitedLineReader : IDisposable
{
    protected TextSpanReader spanReader;
    protected BufferedDelimitedTextParser lineParser;
    // Number of characters in the current staging chunk.
    protected int bufferEnd;
    protected int bufferPos;
    private System.Text.StringBuilder sb = new System.Text.StringBuilder(512); // For reading input streams

    public DelimitedLineReader(TextSpanReader spanReader, BufferedDelimitedTextParser lineParser) {
        this.spanReader = spanReader;
        this.lineParser = lineParser;
    }

    public bool IsAtEnd() {
        // Only at the end when the stream is exhausted and no staged characters are left.
        return spanReader.EndOfStream && !(bufferPos < bufferEnd);
    }

    public void Dispose()
    {
        if (spanReader != null)
            spanReader.Dispose();
        spanReader = null;
    }

    /// <summary>
    /// This method returns any pending characters in the reader's native staging buffer,
    /// and attempts to read a new chunk of data into it if the native staging buffer is empty.
    /// </summary>
    /// <returns>The characters read, as a ReadOnlySpan over the internal native staging buffer.</returns>
    protected ReadOnlySpan<char> GetBufferedSpan() {
        char[] charBuffer = spanReader.StageBuffer;
        // Leftover characters are returned only when bufferPos > 0; when bufferPos is 0 a new
        // chunk is read, even if bufferEnd is not 0.
        if (bufferPos > 0 && bufferEnd > bufferPos)
            return new ReadOnlySpan<char>(charBuffer, bufferPos, bufferEnd - bufferPos);

        var charsRead = spanReader.ReadChunk();
        bufferEnd = charsRead.Length;
        bufferPos = 0;
        return charsRead;
    }

    /// <summary>
    /// This method skips the given number of lines in the underlying stream without parsing their fields.
    /// </summary>
    /// <param name="recordsToFind">The number of lines to skip.</param>
    /// <returns>True if all of the requested lines were skipped, otherwise false.</returns>
    public bool TryReadLines(CancellationToken cancellationToken, int recordsToFind, int maxPermittedRecordLength)
    {
        // Negative counts throw, and zero succeeds at once without reading anything.
        if (recordsToFind < 0) {
            throw new ArgumentException(StringResolver.Lookup(-1523506239), StringResolver.Lookup(-1523507156));
        }
        if (recordsToFind == 0)
        {
            return true;
        }

        bool haveChars = false;
        do
        {
            haveChars = ConsumeUpToAndIncludingRecordBoundary(cancellationToken, maxPermittedRecordLength);
            if (haveChars)
                recordsToFind--;
        } while (recordsToFind > 0 & haveChars);

        // False means the stream ended before that many records were skipped.
        return recordsToFind == 0;
    }

    /// <summary>
    /// Reads characters from the native staging buffer, extracting the next
    /// line or record.
    /// </summary>
    /// <param name="cancellationToken">Used to allow the host app to interrupt the parsing operation.</param>
    /// <param name="maxPermittedRecordLength">If a record is longer than this threshold, then an exception will be thrown.</param>
    /// <returns>True if a line was consumed, otherwise false</returns>
    private bool ConsumeUpToAndIncludingRecordBoundary(CancellationToken cancellationToken, int maxPermittedRecordLength) {
        var charBuffer = GetBufferedSpan();
        if (charBuffer.IsEmpty)
            return false;

        var charsRead = 0;
        while (!charBuffer.IsEmpty)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var result = lineParser.TryReadLineWithoutParsing(ref charBuffer);
            if (result.Success)
            {
                bufferPos += result.NumCharactersProcessed;
                // The length limit is checked against the characters read so far plus those left
                // in the span after the record boundary.
                if (charsRead + charBuffer.Length > maxPermittedRecordLength) {
                    throw new MaxStringLengthExceeded(maxPermittedRecordLength);
                }
                return true;
            }
            else
            {
                charBuffer = spanReader.ReadChunk();
                charsRead += charBuffer.Length;
                // A record with no boundary inside the limit throws, instead of being buffered
                // without end.
                if (charsRead > maxPermittedRecordLength) {
                    throw new MaxStringLengthExceeded(maxPermittedRecordLength);
                }
                bufferEnd = charBuffer.Length;
                bufferPos = 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads a 'line' from the native staging buffer.
    /// </summary>
    /// <param name="cancellationToken">Used to allow the host app to interrupt the parsing operation.</param>
    /// <param name="maxPermittedRecordLength">If a record is longer than this threshold, then an exception will be thrown.</param>
    /// <returns>A line or record.</returns>
    protected string ReadLine(CancellationToken cancellationToken, int maxPermittedRecordLength)
    {
        // The builder is cleared first because it is shared between calls.
        sb.Length = 0;
        var charBuffer = GetBufferedSpan();
        if (charBuffer.IsEmpty)
            return null;

        while (!charBuffer.IsEmpty)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var result = lineParser.TryReadLineWithoutParsing(ref charBuffer);
            if (result.Success)
            {
                if (sb.Length + charBuffer.Length > maxPermittedRecordLength) {
                    throw new MaxStringLengthExceeded(maxPermittedRecordLength);
                }

                // LineSegment is appended before bufferPos moves, so any earlier partial chunks
                // come first in the text.
                sb.Append(result.LineSegment.ToString());
                bufferPos += result.NumCharactersProcessed;
                if (sb.Length > 0)
                    return TakeBuilderText(sb);
                else
                    return string.Empty;
            }
            else
            {
                // When there is no boundary in this chunk, the whole chunk is kept, and the next
                // one is read from position 0.
                sb.Append(charBuffer.ToString());
                bufferPos = 0;
                charBuffer = spanReader.ReadChunk();
                if (sb.Length + charBuffer.Length > maxPermittedRecordLength) {
                    throw new MaxStringLengthExceeded(maxPermittedRecordLength);
                }
                bufferEnd = charBuffer.Length;
            }
        }

        if (sb.Length > 0)
            return TakeBuilderText(sb);
        else
            return null;
    }

    /// <summary>
    /// Returns the builder text and clears the builder so it can be reused.
    /// </summary>
    internal static string TakeBuilderText(System.Text.StringBuilder stringBuilder)
    {
        var val = stringBuilder.ToString();
        stringBuilder.Length = 0;
        return val;
    }
}
