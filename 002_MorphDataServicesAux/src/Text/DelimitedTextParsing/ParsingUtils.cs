/*
 * Finds the index of the first '"' character in a run of chars given as a reference to its first
 * element and a count. It checks blocks of eight, then one block of four, then single chars, and
 * returns the index relative to the start, or -1 when there is no quote.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

internal static class ParsingUtils
{
    /// <summary>
    /// The caller must ensure that length chars are readable from spanStart, because Unsafe.Add
    /// does no bounds checks. A length of zero or less returns -1. For example, with length 11 one
    /// block of eight is checked, the block of four is skipped because 3 &lt; 4, and the last three
    /// chars are checked one at a time.
    /// </summary>
    internal static int IndexOfQuote(ref char spanStart, int length)
    {
        int offset = 0;

        // Loop that unwinds 8 iterations at a time
        while (length >= 8)
        {
            // length is reduced before the block is compared, so it always counts the chars after
            // the current block. offset moves forward only when the whole block has no quote.
            length -= 8;
            if (Unsafe.Add(ref spanStart, offset) == '"')
                goto Found;
            if (Unsafe.Add(ref spanStart, offset + 1) == '"')
                goto Found1;
            if (Unsafe.Add(ref spanStart, offset + 2) == '"')
                goto Found2;
            if (Unsafe.Add(ref spanStart, offset + 3) == '"')
                goto Found3;
            if (Unsafe.Add(ref spanStart, offset + 4) == '"')
                goto Found4;
            if (Unsafe.Add(ref spanStart, offset + 5) == '"')
                goto Found5;
            if (Unsafe.Add(ref spanStart, offset + 6) == '"')
                goto Found6;
            if (Unsafe.Add(ref spanStart, offset + 7) == '"')
                goto Found7;

            offset += 8;
        }

        // Loop that unwinds 4 iterations at a time
        if (length >= 4)
        {
            length -= 4;
            if (Unsafe.Add(ref spanStart, offset) == '"')
                goto Found;
            if (Unsafe.Add(ref spanStart, offset + 1) == '"')
                goto Found1;
            if (Unsafe.Add(ref spanStart, offset + 2) == '"')
                goto Found2;
            if (Unsafe.Add(ref spanStart, offset + 3) == '"')
                goto Found3;

            offset += 4;
        }

        while (length > 0)
        {
            length--;
            if (Unsafe.Add(ref spanStart, offset) == '"')
                goto Found;

            offset += 1;
        }

        // Nothing found
        return -1;

    // Each label adds the quote's position within the current block to offset, which still points
    // at the start of that block.
    Found3:
        return offset + 3;
    Found2:
        return offset + 2;
    Found1:
        return offset + 1;
    Found7:
        return offset + 7;
    Found6:
        return offset + 6;
    Found5:
        return offset + 5;
    Found4:
        return offset + 4;
    Found:
        return offset;
    }
}
