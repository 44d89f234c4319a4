/*
 * Reads text from a file or string in chunks of up to 2048 characters through one reusable buffer
 * and reports progress as characters read over a size given at creation: the file length in bytes,
 * or twice the string's length. Dispose releases the reader, so no other member may be used
 * afterwards.
 */
using System;
using System.IO;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;

namespace Morph.DataDrivers.Text;

/// <summary>
/// A wrapper around standard stream reader that uses spans and reports progress.
/// </summary>
public class TextSpanReader : IDisposable
{
    private long fileSize;

    private long bytesRead;

    private char[] stageBuffer = new char[2048];

    private TextReader? textReader;

    public TextSpanReader(TextReader textReader, long fileSize)
    {
        if (textReader == null)
        {
            throw new ArgumentNullException(nameof(textReader));
        }

        this.textReader = textReader;
        this.fileSize = fileSize;
    }

    public float Progress
    {
        get
        {
            // A size of zero or less reports progress as complete and avoids dividing by zero.
            if (this.fileSize <= 0)
            {
                return 1;
            }

            return ((float)bytesRead) / ((float)this.fileSize);
        }
    }

    public char[] StageBuffer
    {
        get
        {
            return this.stageBuffer;
        }
    }

    public bool EndOfStream
    {
        get
        {
            return textReader!.Peek() == -1;
        }
    }

    public static TextSpanReader CreateFromFile(string fileName, Encoding encoding)
    {
        FileSystemUtil.CheckFile(fileName, true);

        FileInfo fi = new FileInfo(fileName);

        // Byte-order-mark detection is off, so the given encoding is always used; the 2048 buffer
        // size matches the stage buffer.
        var reader = new StreamReader(FileSystemUtil.OpenFileForImport(fileName), encoding, false, 2048);

        return new TextSpanReader(reader, fi.Length);
    }

    public static TextSpanReader CreateFromString(string textString)
    {
        var reader = new StringReader(textString);

        return new TextSpanReader(reader, textString.Length * 2);
    }

    public void Dispose()
    {
        this.textReader!.Dispose();

        this.textReader = null;
    }

    /// <summary>
    /// Reads chunk of text from the stream.
    /// </summary>
    /// <returns>A span with all characters the <see cref="TextSpanReader"/> managed to read.</returns>
    public ReadOnlySpan<char> ReadChunk()
    {
        // The returned span points into the shared stage buffer, so the next call overwrites it;
        // an empty span means the input is exhausted.
        var read = this.textReader!.Read(this.stageBuffer, 0, this.stageBuffer.Length);
        this.bytesRead += read;

        return new ReadOnlySpan<char>(this.stageBuffer,0,read);
    }
}
