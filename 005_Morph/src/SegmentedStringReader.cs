/*
 * Reads length-prefixed strings whose bytes may run across a record's own payload and the payloads
 * of its child records. It starts on the reader it is given and switches to the next child's
 * payload whenever a read runs short. segmentIndex is -1 while the first reader is still in use.
 */
using System.IO;
using System.Text;

internal sealed class SegmentedStringReader
{
    private BiffRecord record;
    private BinaryReader reader;
    private int segmentIndex = -1;

    public SegmentedStringReader(BiffRecord record, BinaryReader reader)
    {
        this.record = record;
        this.reader = reader;
    }

    public string ReadString(int lengthBits)
    {
        // At the end of the current segment the next child is opened, and when none is left, null
        // is returned.
        if (reader.BaseStream.Position == reader.BaseStream.Length)
        {
            if (segmentIndex < record.GetChildren().Count - 1)
            {
                MoveToNextSegment();
            }
            else
            {
                return null;
            }
        }

        int length = lengthBits == 8 ? reader.ReadByte() : reader.ReadUInt16();
        byte options = reader.ReadByte();
        // In the option byte, bit 0 clear means one byte per character, bit 2 adds a 4-byte
        // extended size and bit 3 adds a 2-byte run count. The run and extended data after the
        // text are skipped.
        bool compressed = (options & 1) == 0;
        bool hasExtendedData = (options & 4) == 4;
        bool hasRichText = (options & 8) == 8;
        int richTextRuns = 0;
        int extendedSize = 0;
        if (hasRichText)
        {
            richTextRuns = reader.ReadUInt16();
        }
        if (hasExtendedData)
        {
            extendedSize = reader.ReadInt32();
        }

        string text = ReadString(length, compressed);
        var builder = new StringBuilder();
        builder.Append(text);
        // For example, with length 10, one byte per character and 6 bytes left, 6 characters come
        // from this segment and the other 4 from the next.
        if (text.Length < length)
        {
            MoveToNextSegment();
            builder.Append(ReadContinuation(length - text.Length));
        }
        ReadBytes(4 * richTextRuns + extendedSize);
        return builder.ToString();
    }

    private string ReadString(int charCount, bool compressed)
    {
        byte[] bytes;
        if (compressed)
        {
            byte[] narrow = reader.ReadBytes(charCount);
            // One-byte characters are widened to UTF-16 by adding a zero high byte, so one decode
            // handles both widths.
            bytes = new byte[narrow.Length * 2];
            for (int i = 0; i < narrow.Length; i++)
            {
                bytes[i * 2] = narrow[i];
                bytes[i * 2 + 1] = 0;
            }
        }
        else
        {
            bytes = reader.ReadBytes(charCount * 2);
        }
        return Encoding.Unicode.GetString(bytes);
    }

    private string ReadContinuation(int remaining)
    {
        if (reader.BaseStream.Position == reader.BaseStream.Length)
        {
            return null;
        }
        // Each continuation segment starts with its own option byte, so the character width can
        // change partway through a string.
        bool compressed = (reader.ReadByte() & 1) == 0;
        string text = ReadString(remaining, compressed);
        if (text.Length < remaining)
        {
            MoveToNextSegment();
            var builder = new StringBuilder();
            builder.Append(text);
            builder.Append(ReadContinuation(remaining - text.Length));
            return builder.ToString();
        }
        return text;
    }

    private byte[] ReadBytes(int count)
    {
        byte[] bytes = reader.ReadBytes(count);
        int read = bytes.Length;
        if (read < count)
        {
            MoveToNextSegment();
            byte[] combined = new byte[count];
            byte[] rest = ReadBytes(count - read);
            bytes.CopyTo(combined, 0);
            rest.CopyTo(combined, read);
            return combined;
        }
        return bytes;
    }

    private void MoveToNextSegment()
    {
        segmentIndex++;
        var stream = new MemoryStream(record.GetChildren()[segmentIndex].GetPayload());
        reader = new BinaryReader(stream);
    }
}
