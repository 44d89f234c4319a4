/*
 * Writes one string value to a record writer as encoded bytes, capped at the rounded-up width.
 * Characters are encoded in chunks of up to 1024 into a scratch buffer, copied into a 256-byte
 * cache and handed to the writer in pieces of at most 8 bytes, with the byte count written and the
 * width passed to EndStringVariable.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;

internal sealed class VariableStringWriter
{
    private readonly IRecordWriter writer;
    private readonly System.Text.Encoder encoder;
    private readonly byte[] binaryString;
    private readonly byte[] cache;

    public VariableStringWriter(Encoding encoding, IRecordWriter writer)
    {
        this.writer = writer;
        this.encoder = encoding.GetEncoder();

        // Sized for the worst-case byte count of 1024 characters, so each Convert chunk fits.
        this.binaryString = new byte[encoding.GetMaxByteCount(1024)];

        this.cache = new byte[256];
        // The last cache slot stays a space; the copy never fills it, and it is only emitted when
        // a 255-byte segment completes.
        cache[255] = 32;
    }

    public void WriteString(string value, int longStringLength)
    {
        this.writer.StartString();

        var charValue = (value ?? string.Empty).TrimEnd(' ').ToCharArray();
        var rawLength = VariableRecord.RoundUpLongStringWidth(longStringLength);
        int totalBytesRead = 0;
        int written = 0;
        int writeCacheIndex = 0;

        while (charValue.Length > totalBytesRead && written < rawLength)
        {
            var length = Math.Min(charValue.Length - totalBytesRead, 1024);
            this.encoder.Convert(charValue, totalBytesRead, length, this.binaryString, 0, this.binaryString.Length, false, out var charsUsed, out var byteUsed, out var _);
            totalBytesRead += charsUsed;
            written = this.WriteString(byteUsed, written, rawLength, ref writeCacheIndex);
        }

        // Clears state carried over by converting with flush false, so the next value starts
        // fresh.
        this.encoder.Reset();
        this.writer.EndStringVariable(written, rawLength);
    }

    private int WriteString(int blockLength, int written, int rowLength, ref int writeCacheIndex)
    {
        int index = 0;
        while (blockLength > 0 && written < rowLength )
        {

            var num = Math.Min(blockLength, 255 - writeCacheIndex);
            Buffer.BlockCopy(this.binaryString, index, this.cache, writeCacheIndex, num);
            index += num;

            var num2 = writeCacheIndex + num;

            if (num2 == 255)
            {                    
                // Example: at index 248 with 7 bytes, the end is 255, widened to 256, so one
                // 8-byte piece emits the 7 bytes plus the space and the index wraps to 0.
                num2 = 256;
            }
            

            while (writeCacheIndex < num2 && written < rowLength )
            {
                var num3 = Math.Min(num2 - writeCacheIndex, 8);
                this.writer.WriteCharBytes(this.cache, writeCacheIndex, num3);
                writeCacheIndex += num3;
                written += num3;
            }

            blockLength -= num;
            
            if (writeCacheIndex == 256) writeCacheIndex = 0;
        }

        return written;
    }
}
