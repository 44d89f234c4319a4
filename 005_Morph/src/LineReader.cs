using System;
using System.IO;
using System.Text;
using System.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// Reads delimited text files range by range
/// Ranges could be either ranges of lines or ranges of records
/// </summary>
internal sealed class LineReader : IDisposable {

    private TextReader textReader;

    private StringBuilder stringBuilder;

    private int maxCharCount;

    private char[] charBuffer;

    private int charsRead;

    private int currentCharPositionCharBuffer;

    private CancellationToken Cancellation;

    /// <summary>
    /// Standard constructor
    /// </summary>
    private LineReader(TextReader textReader, Encoding encoding, CancellationToken cancellation) {
        if (textReader == null)
            throw new ArgumentNullException(nameof(textReader));
        this.textReader = textReader;
        // Buffer length is the most characters 1024 bytes can decode to in this encoding, matching
        // the 1024-byte StreamReader buffer used by OpenFile.
        this.maxCharCount = encoding.GetMaxCharCount(1024);
        charBuffer = new char[maxCharCount];
        this.charsRead = 0;
        this.currentCharPositionCharBuffer = 0;
        stringBuilder = new StringBuilder(1024);
        Cancellation = cancellation;
    }

    /// <summary>
    /// Creates an instance for reading from file
    /// </summary>
    public static LineReader OpenFile(string path, Encoding encoding, CancellationToken cancellation) {
        FileSystemUtil.CheckFile(path, true);
        // Byte order mark detection is off, so text is always decoded with the caller's encoding.
        return new LineReader(new StreamReader(FileSystemUtil.OpenFileForImport(path), encoding, false, 1024), encoding, cancellation);
    }

    /// <summary>
    /// Creates an instance for reading from string
    /// </summary>
    public static LineReader FromString(string text, CancellationToken cancellation) {
        // Encoding.Unicode only sizes charBuffer here; StringReader does no decoding.
        return new LineReader(new StringReader(text), Encoding.Unicode, cancellation);
    }

    /// <summary>
    /// Implements IDisposable
    /// </summary>
    public void Dispose() {
        textReader.Dispose();
    }

    /// <summary>
    /// Checks whether we've reached the end of file
    /// </summary>
    public bool IsAtEnd() {
        // End is reached only when the buffer is fully consumed and the underlying reader has no
        // more characters.
        return currentCharPositionCharBuffer == charsRead && textReader.Peek() == -1;
    }

    /// <summary>
    /// Reads a chunk of characters
    /// </summary>
    private int ReadChunk() {
        // Position resets before the read, so after a refill the scan restarts at index 0.
        currentCharPositionCharBuffer = 0;
        charsRead = textReader.Read(charBuffer, 0, maxCharCount);
        return charsRead;
    }

    /// <summary>
    /// Skips a range of records or lines.
    /// Note that if record separator is \n then lines and records could be considered the same
    /// </summary>
    public void SkipRecords(int count, int maxStringLength) {
        if (count <= 0)
            return;

        string firstWord;
        bool hadQuotes;

        do {
            string dummyNextWordSeparator;

            // Stops early at end of input; empty lines still count toward count.
            firstWord = ReadLine(maxStringLength, out dummyNextWordSeparator, out hadQuotes);

            count--;

        } while (count > 0 && firstWord != null);

    }

    /// <summary>
    /// Skips a range of records or lines and returns the next one.
    /// Note that if record separator is \n then lines and records could be considered the same
    /// </summary>
    public string SkipAndReadLine(int count, int maxStringLength) {
        SkipRecords(count, maxStringLength);

        string dummyNextWordSeparator;
        bool dummyHadQuotes;

        return ReadLine(maxStringLength, out dummyNextWordSeparator, out dummyHadQuotes);
    }

    /// <summary>
    /// Reads a block of consecutive lines and returns them joined with their separators
    /// Note that if record separator is \n then lines and records could be considered the same
    /// </summary>
    public string ReadBlock(int count, int maxStringLength) {
        if (count <= 0)
            return string.Empty;

        StringBuilder result = new StringBuilder();
        string nextWordSeparator;
        bool dummyHadQuotes;
        string foundWord;

        // The count test runs first, so no line beyond count is consumed from the reader.
        while (count-- > 0 && (foundWord = ReadLine(maxStringLength, out nextWordSeparator, out dummyHadQuotes)) != null) {
            result.Append(foundWord);
            result.Append(nextWordSeparator);
        }

        return result.ToString();
    }

    /// <summary>
    /// Returns the next line followed by its line ending
    /// </summary>
    public string ReadLineWithEnding(int maxStringLength) {
        string nextWordSeparator;
        bool dummyHadQuotes;
        // At end of input ReadLine gives null and an empty separator, so this returns "", while an
        // empty line returns just its ending, such as "\n".
        return ReadLine(maxStringLength, out nextWordSeparator, out dummyHadQuotes) + nextWordSeparator;
    }

    /// <summary>
    /// Returns the next line
    /// </summary>
    public string ReadLine(int maxStringLength) {
        string dummyNextWordSeparator;
        bool dummyHadQuotes;
        return ReadLine(maxStringLength, out dummyNextWordSeparator, out dummyHadQuotes);
    }

    /// <summary>
    /// Returns the next line
    /// </summary>
    public string ReadLine(int maxStringLength, out string nextWordSeparator, out bool hadQuotes) {

        if (Cancellation.IsCancellationRequested) {
            throw new OperationCanceledException(Cancellation);
        }

        // Zero means no limit, capped at int.MaxValue >> 1 = 1073741823 characters. A negative
        // value disables the per-character check below.
        if (maxStringLength == 0) // setting it to the maximum possible value
            maxStringLength = int.MaxValue >> 1;

        nextWordSeparator = string.Empty;
        hadQuotes = false;

        // Null is returned only at end of input; an empty line yields "".
        if (currentCharPositionCharBuffer == charsRead && ReadChunk() == 0)
            return null;

        // Note that we start stringBuilder *AFTER* we found the end of the string
        // and only in case we encountered strings longer than the charBuffer.
        // This helps to avoid a dip into stringBuilder for the typical case
        // when most strings are shorter than charBuffer
        stringBuilder.Clear();
        int endCharPosition = 0; // since 0 is not a valid position we use it as a flag for the StringBuilder path

        while (true) {
            if (Cancellation.IsCancellationRequested) {
                throw new OperationCanceledException(Cancellation);
            }

            int i = currentCharPositionCharBuffer;
            char c = charBuffer[i];
            // Quotes are only noted; a line ending inside quotes still ends the line here.
            while (c != '\r' && c != '\n') {

                if (c == '"') {
                    hadQuotes = true;
                }

                // Counts characters already in stringBuilder plus those scanned in this chunk. The
                // limit is hit on the first character past it: with a limit of 3, "abc" passes and
                // "abcd" throws.
                if (maxStringLength > 0 && endCharPosition + (i - currentCharPositionCharBuffer) == maxStringLength)
                    throw new MaxStringLengthExceeded(maxStringLength);

                i++;
                if (i == charsRead)
                    break;

                c = charBuffer[i];
            }

            // The chunk ran out before a line ending: keep the partial line and refill.
            if (i == charsRead) {
                int len = charsRead - currentCharPositionCharBuffer;
                stringBuilder.Append(charBuffer, currentCharPositionCharBuffer, len);
                endCharPosition += len;
            } else {
                string result;

                if (endCharPosition > 0) {
                    // This cap applies even when a negative maxStringLength turned off the check
                    // above.
                    if (endCharPosition + (i - currentCharPositionCharBuffer) > int.MaxValue >> 1)
                        throw new MaxStringLengthExceeded(int.MaxValue >> 1);
                    stringBuilder.Append(charBuffer, currentCharPositionCharBuffer, i - currentCharPositionCharBuffer);
                    endCharPosition += i - currentCharPositionCharBuffer;
                    result = stringBuilder.ToString();
                } else {
                    result = new string(charBuffer, currentCharPositionCharBuffer, i - currentCharPositionCharBuffer);
                }

                currentCharPositionCharBuffer = i + 1;

                if (c == '\n') {
                    nextWordSeparator = "\n";
                } else {
                    // A "\r" at the end of a chunk needs the next chunk to tell "\r\n" from a lone
                    // "\r". Refilling here is possible because the line was already copied into
                    // result.
                    if (currentCharPositionCharBuffer < charsRead || ReadChunk() > 0) {
                        if (charBuffer[currentCharPositionCharBuffer] == '\n') {
                            currentCharPositionCharBuffer++;
                            nextWordSeparator = "\r\n";
                        } else {
                            nextWordSeparator = "\r";
                        }
                    } else
                        nextWordSeparator = "\r";
                }

                return result;
            }

            if (ReadChunk() == 0)
                break;
        }

        // Input ended without a final line ending: the last line is returned with an empty
        // separator.
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reads the rest of the text.
    /// When omitTrailingSeparator is set, the line ending after the last line is not included
    /// </summary>
    public string ReadText(int maxStringLength, bool omitTrailingSeparator) {
        StringBuilder result = new StringBuilder();
        string previousSeparator = null;
        string foundWord;

        do {
            string nextWordSeparator;
            bool dummyHadQuotes;

            foundWord = ReadLine(maxStringLength, out nextWordSeparator, out dummyHadQuotes);
            // A separator is written only before the next line, so with omitTrailingSeparator
            // "a\nb\n" gives "a\nb" and without it "a\nb\n". Endings keep their original form,
            // such as "\r\n".
            if (foundWord != null || !omitTrailingSeparator)
                result.Append(previousSeparator);

            previousSeparator = nextWordSeparator;
            result.Append(foundWord);

        } while (foundWord != null);

        return result.ToString();
    }

}
