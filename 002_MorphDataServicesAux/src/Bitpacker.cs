/*
 * Packs 32-bit integers into a dense stream of 64-bit words at a chosen width of 1 to 31 bits per
 * value, and also routes packed streams to unpack routines by width. Compress checks that the
 * destination holds enough bits. It hands whole groups of 64 values to BatchCompressReturnTail,
 * then packs the leftover values one at a time using computed word indexes and offsets.
 * BatchCompressReturnTail pins both spans and switches on the width to an unrolled Compress_Nb
 * helper. In that helper, value k of a group lands at bit k*width of the group's output, low bits
 * first, and a group of 64 values at width w fills exactly w words. BatchUnpackExact and
 * BatchUnpack64 select the width-specific unpack routine in the same way: the first validates span
 * lengths, and the second works on raw pointers and returns the advanced source pointer.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace Morph.DataServices.Aux
{
    /// <summary>
    /// High-performance bit-packing engine designed for compressing sequential integer 
    /// data into continuous 64-bit word streams.
    /// <para>
    /// Implementation note: the packing routines rely on explicit loop unrolling and 
    /// pre-calculated fixed bit-shifts, with one isolated method per bit-width.
    /// </para>
    /// </summary>
    public static partial class Bitpacker
    {
        /// <summary>
        /// Compresses an entire collection of 32-bit integers into a continuous bit-packed 
        /// 64-bit output stream.
        /// </summary>
        /// <param name="source">The raw, unpacked source integer values.</param>
        /// <param name="destination">The buffer to write the bitpacked 64-bit words into.</param>
        /// <param name="bitWidth">The target bit-width precision to compress each element into.</param>
        /// <remarks>
        /// Operation Strategy:
        /// 1. Processes batches of 64 elements at a time via 
        ///    <see cref="BatchCompressReturnTail"/>.
        /// 2. Scalar-processes any remainder elements (the tail) using dynamic bit shifting,
        ///    handling values that cross a word boundary.
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// Thrown if the destination span is too small to hold the compressed bits.
        /// </exception>
        public static void Compress(Span<int> source, Span<ulong> destination, byte bitWidth)
        {
            // Capacity is compared in bits. For example, 100 values at 7 bits need 700 bits, so a
            // destination of 11 words (704 bits) passes and one of 10 words (640 bits) throws.
            int destLength = destination.Length;
            int sourceLength = source.Length;

            // Validate bitwise capacity using integer math expansion (destLength * 64 < sourceLength * bitWidth)
            if ((destLength * 64) < (sourceLength * bitWidth))
            {
                throw new ArgumentException("Invalid output data size for bit compression.");
            }

            // The batched path packs the first processedCount values and returns the remaining
            // fewer-than-64 values. With 150 inputs it packs 128 and returns a 22-element tail. A
            // bitWidth outside 1..31 throws from inside this call.
            Span<int> dataTail = BatchCompressReturnTail(source, destination, bitWidth, out int processedCount);

            // The tail starts right after the batched bits. Because a full group at width w spans
            // exactly w words, this start is always on a word boundary: for example, 128 values at
            // 5 bits give 640 bits, which is word 10 at offset 0.
            ulong bitsWritten = (ulong)processedCount * bitWidth;
            // Each tail value is placed from the running bit count, so there are no constant
            // shifts here; the offset can be any value 0..63.
            for (int i = 0; i < dataTail.Length; i++)
            {
                // With 80 values at 5 bits, tail index 12 starts at bit 320 + 60 = 380, which
                // gives word 5 and offset 60.
                int wordIdx = (int)bitsWritten / 64;
                int bitOffset = (int)bitsWritten % 64;
                // Nothing masks the value, so it must already fit in bitWidth bits; any higher
                // bits would overlap the fields of the values that follow.
                int value = dataTail[i];

                // The first value in a word assigns rather than ORs, so anything left in the
                // buffer from earlier use is cleared before later values are ORed on top.
                if (bitOffset == 0)
                {
                    destination[wordIdx] = (ulong)value;
                }
                else
                {
                    // A 64-bit left shift drops bits pushed past bit 63, so only the low 64 -
                    // bitOffset bits of the value stay in this word.
                    destination[wordIdx] |= (ulong)value << bitOffset;
                    int bitsInFirstPart = 64 - bitOffset;
                    // The value spills when its width exceeds the room left in the word. At offset
                    // 60 with width 5, four bits fit and 5 - 4 = 1 bit goes to the next word as
                    // value >> 4.
                    if (bitWidth - bitsInFirstPart > 0)
                    {
                        // The next word never receives an offset-0 write, so the spilled part
                        // assigns it, clearing any stale content at that index.
                        destination[wordIdx + 1] = (ulong)value >> bitsInFirstPart;
                    }
                }
                // The running count is kept as ulong, so the product and the sums stay unsigned;
                // they are only narrowed to int for the index and offset.
                bitsWritten += bitWidth;
            }
        }

        /// <summary>
        /// Compresses the major portion of an integer input sequence into contiguous 
        /// 64-bit blocks, returning any non-full tail elements.
        /// </summary>
        /// <param name="source">Input sequence of unpacked values.</param>
        /// <param name="destination">Target memory buffer for the packed blocks.</param>
        /// <param name="bitWidth">Bit-width (1..31) to compress per value.</param>
        /// <param name="processedCount">Outputs the total number of values successfully packed.</param>
        /// <returns>The unprocessed remainder span, if the source length was not a multiple of 64.</returns>
        /// <remarks>
        /// Optimization Strategy:
        /// Uses a dispatch pattern that matches the <paramref name="bitWidth"/> 
        /// to a specific static loop pipeline. Inside each block, shifts are constant.
        /// </remarks>
        public static unsafe Span<int> BatchCompressReturnTail(
            Span<int> source, Span<ulong> destination, byte bitWidth, out int processedCount)
        {
            processedCount = 0;
            int destLength = destination.Length;
            int sourceLength = source.Length;

            // The bit-capacity check is repeated so this method can be called on its own. The
            // width range is checked only later, in the switch, after both spans have been pinned.
            if ((destLength * 64) < (sourceLength * bitWidth))
            {
                throw new ArgumentException("Invalid output data size for bit compression.");
            }

            // Pinning lets the helpers walk raw pointers without per-element bounds checks. For an
            // empty span the pinned pointer is null, but zero batches means no helper reads or
            // writes through it.
            fixed (int* sourcePtr = &source.GetPinnableReference())
            fixed (ulong* destPtr = &destination.GetPinnableReference())
            {
                // Integer division drops the remainder: 150 values give 2 batches and 128 packed
                // values, leaving 22 for the scalar loop in Compress.
                int numBatches = sourceLength / 64;
                int processedInBatch = numBatches * 64;
                processedCount = processedInBatch;

                // Cast pointers to strictly typed unmanaged unsigned integers
                uint* srcPtrTyped = (uint*)sourcePtr;
                // The source is viewed as uint so that each value is zero-extended, not
                // sign-extended, when a helper widens it to ulong.
                ulong* destPtrTyped = destPtr;

                // Each width has its own helper with constant shifts, and each writes bitWidth
                // words per batch. The capacity check guarantees room: numBatches * 64 * w ≤
                // sourceLength * w ≤ destLength * 64, so numBatches * w ≤ destLength.
                switch (bitWidth)
                {
                    case 1: Compress_1b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 2: Compress_2b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 3: Compress_3b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 4: Compress_4b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 5: Compress_5b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 6: Compress_6b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 7: Compress_7b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 8: Compress_8b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 9: Compress_9b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 10: Compress_10b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 11: Compress_11b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 12: Compress_12b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 13: Compress_13b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 14: Compress_14b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 15: Compress_15b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 16: Compress_16b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 17: Compress_17b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 18: Compress_18b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 19: Compress_19b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 20: Compress_20b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 21: Compress_21b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 22: Compress_22b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 23: Compress_23b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 24: Compress_24b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 25: Compress_25b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 26: Compress_26b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 27: Compress_27b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 28: Compress_28b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 29: Compress_29b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 30: Compress_30b(numBatches, srcPtrTyped, destPtrTyped); break;
                    case 31: Compress_31b(numBatches, srcPtrTyped, destPtrTyped); break;
                    // Width 0 and widths of 32 or more are rejected here, even though the capacity
                    // check above has already passed.
                    default: throw new ArgumentOutOfRangeException(nameof(bitWidth), "Value must be between 1 and 31.");
                }

                // Return remaining tail slice
                return new Span<int>(sourcePtr + processedInBatch, sourceLength - processedInBatch);
            }
        }

        /// <summary>
        /// Unpacks bitpacked 64-bit data exactly into a 32-bit unpacked integer layout.
        /// </summary>
        /// <param name="source">The contiguous bitpacked 64-bit word sequence.</param>
        /// <param name="destination">The target buffer to spread unpacked values into.</param>
        /// <param name="bitWidth">The bit-width indicating bit storage density per element.</param>
        /// <exception cref="ArgumentException">Thrown on size or bounds matching failures.</exception>
        public static unsafe void BatchUnpackExact(Span<ulong> source, Span<int> destination, byte bitWidth)
        {
            int sourceLength = source.Length;
            int destLength = destination.Length;

            // The destination must be whole groups of 64 values, and the source must hold exactly
            // bitWidth words per group. At width 5, 128 outputs need 10 words, since 128 / 64 = 2
            // and 10 / 5 = 2.
            bool isMultipleOf64 = destLength % 64 == 0;
            // A bitWidth of 0 makes this modulo throw DivideByZeroException before the width range
            // check in the switch is reached.
            bool isMultipleOfBitWidth = sourceLength % bitWidth == 0;
            // Requiring both lengths above zero rejects empty input, which would otherwise pass
            // the equal-group-count test as 0 == 0.
            bool isExpectedSize = (destLength / 64) == (sourceLength / bitWidth) && (sourceLength > 0 && destLength > 0);

            if (!isMultipleOf64 || !isMultipleOfBitWidth || !isExpectedSize)
            {
                throw new ArgumentException("Invalid arguments for BatchUnpackExact.");
            }

            fixed (ulong* srcPtr = &source.GetPinnableReference())
            fixed (int* destPtr = &destination.GetPinnableReference())
            {
                // Every group of 64 outputs consumes bitWidth source words, matching the
                // Compress_Nb layout, so the validated lengths determine the batch count.
                int batchCount = destLength / 64;
                ulong* srcCursor = srcPtr;
                int* destCursor = destPtr;

                // Unlike BatchUnpack64, this path does not report how far the source advanced,
                // because the length checks already require the whole source to be consumed.
                switch (bitWidth)
                {
                    case 1: Unpack64Integers_1b(batchCount, srcCursor, destCursor); break;
                    case 2: Unpack64Integers_2b(batchCount, srcCursor, destCursor); break;
                    case 3: Unpack64Integers_3b(batchCount, srcCursor, destCursor); break;
                    case 4: Unpack64Integers_4b(batchCount, srcCursor, destCursor); break;
                    case 5: Unpack64Integers_5b(batchCount, srcCursor, destCursor); break;
                    case 6: Unpack64Integers_6b(batchCount, srcCursor, destCursor); break;
                    case 7: Unpack64Integers_7b(batchCount, srcCursor, destCursor); break;
                    case 8: Unpack64Integers_8b(batchCount, srcCursor, destCursor); break;
                    case 9: Unpack64Integers_9b(batchCount, srcCursor, destCursor); break;
                    case 10: Unpack64Integers_10b(batchCount, srcCursor, destCursor); break;
                    case 11: Unpack64Integers_11b(batchCount, srcCursor, destCursor); break;
                    case 12: Unpack64Integers_12b(batchCount, srcCursor, destCursor); break;
                    case 13: Unpack64Integers_13b(batchCount, srcCursor, destCursor); break;
                    case 14: Unpack64Integers_14b(batchCount, srcCursor, destCursor); break;
                    case 15: Unpack64Integers_15b(batchCount, srcCursor, destCursor); break;
                    case 16: Unpack64Integers_16b(batchCount, srcCursor, destCursor); break;
                    case 17: Unpack64Integers_17b(batchCount, srcCursor, destCursor); break;
                    case 18: Unpack64Integers_18b(batchCount, srcCursor, destCursor); break;
                    case 19: Unpack64Integers_19b(batchCount, srcCursor, destCursor); break;
                    case 20: Unpack64Integers_20b(batchCount, srcCursor, destCursor); break;
                    case 21: Unpack64Integers_21b(batchCount, srcCursor, destCursor); break;
                    case 22: Unpack64Integers_22b(batchCount, srcCursor, destCursor); break;
                    case 23: Unpack64Integers_23b(batchCount, srcCursor, destCursor); break;
                    case 24: Unpack64Integers_24b(batchCount, srcCursor, destCursor); break;
                    case 25: Unpack64Integers_25b(batchCount, srcCursor, destCursor); break;
                    case 26: Unpack64Integers_26b(batchCount, srcCursor, destCursor); break;
                    case 27: Unpack64Integers_27b(batchCount, srcCursor, destCursor); break;
                    case 28: Unpack64Integers_28b(batchCount, srcCursor, destCursor); break;
                    case 29: Unpack64Integers_29b(batchCount, srcCursor, destCursor); break;
                    case 30: Unpack64Integers_30b(batchCount, srcCursor, destCursor); break;
                    case 31: Unpack64Integers_31b(batchCount, srcCursor, destCursor); break;
                    default: throw new ArgumentOutOfRangeException(nameof(bitWidth), "Value must be between 1 and 31.");
                }
            }
        }

        /// <summary>
        /// Unpacks a raw block of 64-bit words into 32-bit target representation dynamically.
        /// </summary>
        /// <param name="srcStart">Starting pointer of bitpacked words.</param>
        /// <param name="destCursor">Target array cursor pointer.</param>
        /// <param name="bitWidth">Dynamic bit step offset width between fields.</param>
        /// <param name="batchCount">Number of batches to process.</param>
        /// <returns>Cursor pointer advanced past processed structures.</returns>
        internal static unsafe ulong* BatchUnpack64(ulong* srcStart, int* destCursor, byte bitWidth, int batchCount)
        {
            // Nothing here checks pointers, lengths or nulls. The returned pointer assumes
            // bitWidth * batchCount words were consumed, so callers must size both buffers to
            // match.
            switch (bitWidth)
            {
                case 1: Unpack64Integers_1b(batchCount, srcStart, destCursor); break;
                case 2: Unpack64Integers_2b(batchCount, srcStart, destCursor); break;
                case 3: Unpack64Integers_3b(batchCount, srcStart, destCursor); break;
                case 4: Unpack64Integers_4b(batchCount, srcStart, destCursor); break;
                case 5: Unpack64Integers_5b(batchCount, srcStart, destCursor); break;
                case 6: Unpack64Integers_6b(batchCount, srcStart, destCursor); break;
                case 7: Unpack64Integers_7b(batchCount, srcStart, destCursor); break;
                case 8: Unpack64Integers_8b(batchCount, srcStart, destCursor); break;
                case 9: Unpack64Integers_9b(batchCount, srcStart, destCursor); break;
                case 10: Unpack64Integers_10b(batchCount, srcStart, destCursor); break;
                case 11: Unpack64Integers_11b(batchCount, srcStart, destCursor); break;
                case 12: Unpack64Integers_12b(batchCount, srcStart, destCursor); break;
                case 13: Unpack64Integers_13b(batchCount, srcStart, destCursor); break;
                case 14: Unpack64Integers_14b(batchCount, srcStart, destCursor); break;
                case 15: Unpack64Integers_15b(batchCount, srcStart, destCursor); break;
                case 16: Unpack64Integers_16b(batchCount, srcStart, destCursor); break;
                case 17: Unpack64Integers_17b(batchCount, srcStart, destCursor); break;
                case 18: Unpack64Integers_18b(batchCount, srcStart, destCursor); break;
                case 19: Unpack64Integers_19b(batchCount, srcStart, destCursor); break;
                case 20: Unpack64Integers_20b(batchCount, srcStart, destCursor); break;
                case 21: Unpack64Integers_21b(batchCount, srcStart, destCursor); break;
                case 22: Unpack64Integers_22b(batchCount, srcStart, destCursor); break;
                case 23: Unpack64Integers_23b(batchCount, srcStart, destCursor); break;
                case 24: Unpack64Integers_24b(batchCount, srcStart, destCursor); break;
                case 25: Unpack64Integers_25b(batchCount, srcStart, destCursor); break;
                case 26: Unpack64Integers_26b(batchCount, srcStart, destCursor); break;
                case 27: Unpack64Integers_27b(batchCount, srcStart, destCursor); break;
                case 28: Unpack64Integers_28b(batchCount, srcStart, destCursor); break;
                case 29: Unpack64Integers_29b(batchCount, srcStart, destCursor); break;
                case 30: Unpack64Integers_30b(batchCount, srcStart, destCursor); break;
                case 31: Unpack64Integers_31b(batchCount, srcStart, destCursor); break;
                default: throw new ArgumentOutOfRangeException(nameof(bitWidth), "Value must be between 1 and 31.");
            }

            // Return cursor advanced past the processed payload: bitWidth * batchCount words
            srcStart += bitWidth * batchCount;
            // For example, width 5 and 3 batches advance the pointer by 15 words, to where the
            // next block of the packed stream starts. The destination pointer is passed by value
            // and not returned, so a caller tracking it must add 64 * batchCount itself.
            return srcStart;
        }

        // ---------------------------------------------------------
        // Unrolled Compress Pipeline Helpers
        // ---------------------------------------------------------

        private static unsafe void Compress_1b(int numBatches, uint* src, ulong* dest)
        {
            // Each batch of 64 one-bit values becomes one word, with value k at bit k. srcEnd
            // marks the end of the last whole batch, so the loop never reads the tail elements.
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 1 | (ulong)src[2] << 2 | (ulong)src[3] << 3 | (ulong)src[4] << 4 | (ulong)src[5] << 5 | (ulong)src[6] << 6 | (ulong)src[7] << 7 | (ulong)src[8] << 8 | (ulong)src[9] << 9 | (ulong)src[10] << 10 | (ulong)src[11] << 11 | (ulong)src[12] << 12 | (ulong)src[13] << 13 | (ulong)src[14] << 14 | (ulong)src[15] << 15 | (ulong)src[16] << 16 | (ulong)src[17] << 17 | (ulong)src[18] << 18 | (ulong)src[19] << 19 | (ulong)src[20] << 20 | (ulong)src[21] << 21 | (ulong)src[22] << 22 | (ulong)src[23] << 23 | (ulong)src[24] << 24 | (ulong)src[25] << 25 | (ulong)src[26] << 26 | (ulong)src[27] << 27 | (ulong)src[28] << 28 | (ulong)src[29] << 29 | (ulong)src[30] << 30 | (ulong)src[31] << 31 | (ulong)src[32] << 32 | (ulong)src[33] << 33 | (ulong)src[34] << 34 | (ulong)src[35] << 35 | (ulong)src[36] << 36 | (ulong)src[37] << 37 | (ulong)src[38] << 38 | (ulong)src[39] << 39 | (ulong)src[40] << 40 | (ulong)src[41] << 41 | (ulong)src[42] << 42 | (ulong)src[43] << 43 | (ulong)src[44] << 44 | (ulong)src[45] << 45 | (ulong)src[46] << 46 | (ulong)src[47] << 47 | (ulong)src[48] << 48 | (ulong)src[49] << 49 | (ulong)src[50] << 50 | (ulong)src[51] << 51 | (ulong)src[52] << 52 | (ulong)src[53] << 53 | (ulong)src[54] << 54 | (ulong)src[55] << 55 | (ulong)src[56] << 56 | (ulong)src[57] << 57 | (ulong)src[58] << 58 | (ulong)src[59] << 59 | (ulong)src[60] << 60 | (ulong)src[61] << 61 | (ulong)src[62] << 62 | (ulong)src[63] << 63;
                // Moving src by 64 and dest by the width after each batch keeps batch b's output
                // in words b*w through b*w + w - 1.
                src += 64; dest += 1;
            }
        }

        /// <summary>
        /// Widths that divide 64 (here 2, and below 4 and 8) never split a value across words.
        /// Thirty-two two-bit values fill a word exactly, so dest[1] starts fresh at value 32 with
        /// shift 0.
        /// </summary>
        private static unsafe void Compress_2b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 2 | (ulong)src[2] << 4 | (ulong)src[3] << 6 | (ulong)src[4] << 8 | (ulong)src[5] << 10 | (ulong)src[6] << 12 | (ulong)src[7] << 14 | (ulong)src[8] << 16 | (ulong)src[9] << 18 | (ulong)src[10] << 20 | (ulong)src[11] << 22 | (ulong)src[12] << 24 | (ulong)src[13] << 26 | (ulong)src[14] << 28 | (ulong)src[15] << 30 | (ulong)src[16] << 32 | (ulong)src[17] << 34 | (ulong)src[18] << 36 | (ulong)src[19] << 38 | (ulong)src[20] << 40 | (ulong)src[21] << 42 | (ulong)src[22] << 44 | (ulong)src[23] << 46 | (ulong)src[24] << 48 | (ulong)src[25] << 50 | (ulong)src[26] << 52 | (ulong)src[27] << 54 | (ulong)src[28] << 56 | (ulong)src[29] << 58 | (ulong)src[30] << 60 | (ulong)src[31] << 62;
                dest[1] = src[32] | (ulong)src[33] << 2 | (ulong)src[34] << 4 | (ulong)src[35] << 6 | (ulong)src[36] << 8 | (ulong)src[37] << 10 | (ulong)src[38] << 12 | (ulong)src[39] << 14 | (ulong)src[40] << 16 | (ulong)src[41] << 18 | (ulong)src[42] << 20 | (ulong)src[43] << 22 | (ulong)src[44] << 24 | (ulong)src[45] << 26 | (ulong)src[46] << 28 | (ulong)src[47] << 30 | (ulong)src[48] << 32 | (ulong)src[49] << 34 | (ulong)src[50] << 36 | (ulong)src[51] << 38 | (ulong)src[52] << 40 | (ulong)src[53] << 42 | (ulong)src[54] << 44 | (ulong)src[55] << 46 | (ulong)src[56] << 48 | (ulong)src[57] << 50 | (ulong)src[58] << 52 | (ulong)src[59] << 54 | (ulong)src[60] << 56 | (ulong)src[61] << 58 | (ulong)src[62] << 60 | (ulong)src[63] << 62;
                // Two words per batch, since 64 * 2 bits = 128 bits.
                src += 64; dest += 2;
            }
        }

        /// <summary>
        /// Three bits do not divide 64, so some values straddle words. Value k sits at bit 3k,
        /// which means value 21 starts at bit 63 with only its lowest bit in dest[0]; its higher
        /// bits are dropped by the 63-bit shift.
        /// </summary>
        private static unsafe void Compress_3b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 3 | (ulong)src[2] << 6 | (ulong)src[3] << 9 | (ulong)src[4] << 12 | (ulong)src[5] << 15 | (ulong)src[6] << 18 | (ulong)src[7] << 21 | (ulong)src[8] << 24 | (ulong)src[9] << 27 | (ulong)src[10] << 30 | (ulong)src[11] << 33 | (ulong)src[12] << 36 | (ulong)src[13] << 39 | (ulong)src[14] << 42 | (ulong)src[15] << 45 | (ulong)src[16] << 48 | (ulong)src[17] << 51 | (ulong)src[18] << 54 | (ulong)src[19] << 57 | (ulong)src[20] << 60 | (ulong)src[21] << 63;
                // The right shift by 1 moves value 21's remaining two bits to bits 0-1 of dest[1].
                // Value 22 then follows at bit 66 - 64 = 2.
                dest[1] = (ulong)src[21] >> 1 | (ulong)src[22] << 2 | (ulong)src[23] << 5 | (ulong)src[24] << 8 | (ulong)src[25] << 11 | (ulong)src[26] << 14 | (ulong)src[27] << 17 | (ulong)src[28] << 20 | (ulong)src[29] << 23 | (ulong)src[30] << 26 | (ulong)src[31] << 29 | (ulong)src[32] << 32 | (ulong)src[33] << 35 | (ulong)src[34] << 38 | (ulong)src[35] << 41 | (ulong)src[36] << 44 | (ulong)src[37] << 47 | (ulong)src[38] << 50 | (ulong)src[39] << 53 | (ulong)src[40] << 56 | (ulong)src[41] << 59 | (ulong)src[42] << 62;
                // Value 42 starts at bit 126, which is word 1 at offset 62. Two of its bits sit in
                // dest[1], the third arrives here via >> 2, and value 43 begins at bit 129 - 128 =
                // 1.
                dest[2] = (ulong)src[42] >> 2 | (ulong)src[43] << 1 | (ulong)src[44] << 4 | (ulong)src[45] << 7 | (ulong)src[46] << 10 | (ulong)src[47] << 13 | (ulong)src[48] << 16 | (ulong)src[49] << 19 | (ulong)src[50] << 22 | (ulong)src[51] << 25 | (ulong)src[52] << 28 | (ulong)src[53] << 31 | (ulong)src[54] << 34 | (ulong)src[55] << 37 | (ulong)src[56] << 40 | (ulong)src[57] << 43 | (ulong)src[58] << 46 | (ulong)src[59] << 49 | (ulong)src[60] << 52 | (ulong)src[61] << 55 | (ulong)src[62] << 58 | (ulong)src[63] << 61;
                // A 3-bit batch is 192 bits, so exactly three words are written and the next batch
                // starts at offset 0.
                src += 64; dest += 3;
            }
        }

        /// <summary>
        /// Sixteen four-bit values fill each word, so dest[k] holds values 16k through 16k + 15
        /// with shifts stepping by 4 from 0.
        /// </summary>
        private static unsafe void Compress_4b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 4 | (ulong)src[2] << 8 | (ulong)src[3] << 12 | (ulong)src[4] << 16 | (ulong)src[5] << 20 | (ulong)src[6] << 24 | (ulong)src[7] << 28 | (ulong)src[8] << 32 | (ulong)src[9] << 36 | (ulong)src[10] << 40 | (ulong)src[11] << 44 | (ulong)src[12] << 48 | (ulong)src[13] << 52 | (ulong)src[14] << 56 | (ulong)src[15] << 60;
                dest[1] = src[16] | (ulong)src[17] << 4 | (ulong)src[18] << 8 | (ulong)src[19] << 12 | (ulong)src[20] << 16 | (ulong)src[21] << 20 | (ulong)src[22] << 24 | (ulong)src[23] << 28 | (ulong)src[24] << 32 | (ulong)src[25] << 36 | (ulong)src[26] << 40 | (ulong)src[27] << 44 | (ulong)src[28] << 48 | (ulong)src[29] << 52 | (ulong)src[30] << 56 | (ulong)src[31] << 60;
                dest[2] = src[32] | (ulong)src[33] << 4 | (ulong)src[34] << 8 | (ulong)src[35] << 12 | (ulong)src[36] << 16 | (ulong)src[37] << 20 | (ulong)src[38] << 24 | (ulong)src[39] << 28 | (ulong)src[40] << 32 | (ulong)src[41] << 36 | (ulong)src[42] << 40 | (ulong)src[43] << 44 | (ulong)src[44] << 48 | (ulong)src[45] << 52 | (ulong)src[46] << 56 | (ulong)src[47] << 60;
                dest[3] = src[48] | (ulong)src[49] << 4 | (ulong)src[50] << 8 | (ulong)src[51] << 12 | (ulong)src[52] << 16 | (ulong)src[53] << 20 | (ulong)src[54] << 24 | (ulong)src[55] << 28 | (ulong)src[56] << 32 | (ulong)src[57] << 36 | (ulong)src[58] << 40 | (ulong)src[59] << 44 | (ulong)src[60] << 48 | (ulong)src[61] << 52 | (ulong)src[62] << 56 | (ulong)src[63] << 60;
                src += 64; dest += 4;
            }
        }

        /// <summary>
        /// Value 12 starts at bit 60 and keeps 4 of its bits in dest[0]. Its fifth bit is picked up
        /// at the start of dest[1] by the shift right of 4.
        /// </summary>
        private static unsafe void Compress_5b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 5 | (ulong)src[2] << 10 | (ulong)src[3] << 15 | (ulong)src[4] << 20 | (ulong)src[5] << 25 | (ulong)src[6] << 30 | (ulong)src[7] << 35 | (ulong)src[8] << 40 | (ulong)src[9] << 45 | (ulong)src[10] << 50 | (ulong)src[11] << 55 | (ulong)src[12] << 60;
                // After the carried bit of value 12, value 13 sits at bit 65 - 64 = 1, so every
                // shift in this word is offset by one bit from a fresh word.
                dest[1] = (ulong)src[12] >> 4 | (ulong)src[13] << 1 | (ulong)src[14] << 6 | (ulong)src[15] << 11 | (ulong)src[16] << 16 | (ulong)src[17] << 21 | (ulong)src[18] << 26 | (ulong)src[19] << 31 | (ulong)src[20] << 36 | (ulong)src[21] << 41 | (ulong)src[22] << 46 | (ulong)src[23] << 51 | (ulong)src[24] << 56 | (ulong)src[25] << 61;
                // Value 25 starts at bit 125, which is word 1 at offset 61, so 3 bits stay there.
                // The >> 3 carries its last 2 bits here, and value 26 lands at bit 2.
                dest[2] = (ulong)src[25] >> 3 | (ulong)src[26] << 2 | (ulong)src[27] << 7 | (ulong)src[28] << 12 | (ulong)src[29] << 17 | (ulong)src[30] << 22 | (ulong)src[31] << 27 | (ulong)src[32] << 32 | (ulong)src[33] << 37 | (ulong)src[34] << 42 | (ulong)src[35] << 47 | (ulong)src[36] << 52 | (ulong)src[37] << 57 | (ulong)src[38] << 62;
                // Value 38 starts at bit 190, which is word 2 at offset 62, so 2 bits stay there.
                // Its other 3 bits come here, and value 39 begins at bit 195 - 192 = 3.
                dest[3] = (ulong)src[38] >> 2 | (ulong)src[39] << 3 | (ulong)src[40] << 8 | (ulong)src[41] << 13 | (ulong)src[42] << 18 | (ulong)src[43] << 23 | (ulong)src[44] << 28 | (ulong)src[45] << 33 | (ulong)src[46] << 38 | (ulong)src[47] << 43 | (ulong)src[48] << 48 | (ulong)src[49] << 53 | (ulong)src[50] << 58 | (ulong)src[51] << 63;
                // Value 51 starts at bit 255, leaving one bit in dest[3] and four here. Value 63
                // sits at bit 315 - 256 = 59 and ends at bit 63, so the five words are filled
                // exactly.
                dest[4] = (ulong)src[51] >> 1 | (ulong)src[52] << 4 | (ulong)src[53] << 9 | (ulong)src[54] << 14 | (ulong)src[55] << 19 | (ulong)src[56] << 24 | (ulong)src[57] << 29 | (ulong)src[58] << 34 | (ulong)src[59] << 39 | (ulong)src[60] << 44 | (ulong)src[61] << 49 | (ulong)src[62] << 54 | (ulong)src[63] << 59;
                src += 64; dest += 5;
            }
        }

        /// <summary>
        /// Thirty-two six-bit values fill 192 bits, which is exactly 3 words. The batch is
        /// therefore two identical halves, and dest[3] restarts dest[0]'s pattern with value 32 at
        /// shift 0.
        /// </summary>
        private static unsafe void Compress_6b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 6 | (ulong)src[2] << 12 | (ulong)src[3] << 18 | (ulong)src[4] << 24 | (ulong)src[5] << 30 | (ulong)src[6] << 36 | (ulong)src[7] << 42 | (ulong)src[8] << 48 | (ulong)src[9] << 54 | (ulong)src[10] << 60;
                // Value 10 starts at bit 60, so 4 bits stay in dest[0] and the remaining 2 arrive
                // here via >> 4. Value 11 then sits at bit 2.
                dest[1] = (ulong)src[10] >> 4 | (ulong)src[11] << 2 | (ulong)src[12] << 8 | (ulong)src[13] << 14 | (ulong)src[14] << 20 | (ulong)src[15] << 26 | (ulong)src[16] << 32 | (ulong)src[17] << 38 | (ulong)src[18] << 44 | (ulong)src[19] << 50 | (ulong)src[20] << 56 | (ulong)src[21] << 62;
                // Value 21 starts at bit 126, which is word 1 at offset 62. Its last 4 bits come
                // here, and value 31 ends exactly at bit 63, closing the first half.
                dest[2] = (ulong)src[21] >> 2 | (ulong)src[22] << 4 | (ulong)src[23] << 10 | (ulong)src[24] << 16 | (ulong)src[25] << 22 | (ulong)src[26] << 28 | (ulong)src[27] << 34 | (ulong)src[28] << 40 | (ulong)src[29] << 46 | (ulong)src[30] << 52 | (ulong)src[31] << 58;
                // This word and the two after it repeat the first three, with each source index
                // raised by 32.
                dest[3] = src[32] | (ulong)src[33] << 6 | (ulong)src[34] << 12 | (ulong)src[35] << 18 | (ulong)src[36] << 24 | (ulong)src[37] << 30 | (ulong)src[38] << 36 | (ulong)src[39] << 42 | (ulong)src[40] << 48 | (ulong)src[41] << 54 | (ulong)src[42] << 60;
                dest[4] = (ulong)src[42] >> 4 | (ulong)src[43] << 2 | (ulong)src[44] << 8 | (ulong)src[45] << 14 | (ulong)src[46] << 20 | (ulong)src[47] << 26 | (ulong)src[48] << 32 | (ulong)src[49] << 38 | (ulong)src[50] << 44 | (ulong)src[51] << 50 | (ulong)src[52] << 56 | (ulong)src[53] << 62;
                dest[5] = (ulong)src[53] >> 2 | (ulong)src[54] << 4 | (ulong)src[55] << 10 | (ulong)src[56] << 16 | (ulong)src[57] << 22 | (ulong)src[58] << 28 | (ulong)src[59] << 34 | (ulong)src[60] << 40 | (ulong)src[61] << 46 | (ulong)src[62] << 52 | (ulong)src[63] << 58;
                // Six words per batch, since 64 * 6 bits = 384 bits.
                src += 64; dest += 6;
            }
        }

        /// <summary>
        /// Value 9 starts at bit 63, leaving one bit in dest[0]. In each later word the carried
        /// part takes one more bit (&gt;&gt; 1 up to &gt;&gt; 6), because each word boundary falls
        /// one bit later inside a value.
        /// </summary>
        private static unsafe void Compress_7b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 7 | (ulong)src[2] << 14 | (ulong)src[3] << 21 | (ulong)src[4] << 28 | (ulong)src[5] << 35 | (ulong)src[6] << 42 | (ulong)src[7] << 49 | (ulong)src[8] << 56 | (ulong)src[9] << 63;
                // Value 18 starts at bit 126, which is word 1 at offset 62. Two of its bits stay
                // in dest[1] and its rest opens dest[2] via >> 2.
                dest[1] = (ulong)src[9] >> 1 | (ulong)src[10] << 6 | (ulong)src[11] << 13 | (ulong)src[12] << 20 | (ulong)src[13] << 27 | (ulong)src[14] << 34 | (ulong)src[15] << 41 | (ulong)src[16] << 48 | (ulong)src[17] << 55 | (ulong)src[18] << 62;
                dest[2] = (ulong)src[18] >> 2 | (ulong)src[19] << 5 | (ulong)src[20] << 12 | (ulong)src[21] << 19 | (ulong)src[22] << 26 | (ulong)src[23] << 33 | (ulong)src[24] << 40 | (ulong)src[25] << 47 | (ulong)src[26] << 54 | (ulong)src[27] << 61;
                dest[3] = (ulong)src[27] >> 3 | (ulong)src[28] << 4 | (ulong)src[29] << 11 | (ulong)src[30] << 18 | (ulong)src[31] << 25 | (ulong)src[32] << 32 | (ulong)src[33] << 39 | (ulong)src[34] << 46 | (ulong)src[35] << 53 | (ulong)src[36] << 60;
                dest[4] = (ulong)src[36] >> 4 | (ulong)src[37] << 3 | (ulong)src[38] << 10 | (ulong)src[39] << 17 | (ulong)src[40] << 24 | (ulong)src[41] << 31 | (ulong)src[42] << 38 | (ulong)src[43] << 45 | (ulong)src[44] << 52 | (ulong)src[45] << 59;
                dest[5] = (ulong)src[45] >> 5 | (ulong)src[46] << 2 | (ulong)src[47] << 9 | (ulong)src[48] << 16 | (ulong)src[49] << 23 | (ulong)src[50] << 30 | (ulong)src[51] << 37 | (ulong)src[52] << 44 | (ulong)src[53] << 51 | (ulong)src[54] << 58;
                // Value 54 starts at bit 378, which is word 5 at offset 58, so 6 bits stay there
                // and one bit comes here via >> 6. Value 63 sits at bit 441 - 384 = 57 and ends at
                // bit 63.
                dest[6] = (ulong)src[54] >> 6 | (ulong)src[55] << 1 | (ulong)src[56] << 8 | (ulong)src[57] << 15 | (ulong)src[58] << 22 | (ulong)src[59] << 29 | (ulong)src[60] << 36 | (ulong)src[61] << 43 | (ulong)src[62] << 50 | (ulong)src[63] << 57;
                // Seven words per batch, since 64 * 7 bits = 448 bits.
                src += 64; dest += 7;
            }
        }

        /// <summary>
        /// Each word holds 8 byte-aligned values, so dest[k] carries values 8k through 8k + 7 in
        /// ascending byte order, lowest byte first.
        /// </summary>
        private static unsafe void Compress_8b(int numBatches, uint* src, ulong* dest)
        {
            uint* srcEnd = src + 64 * numBatches;
            while (src < srcEnd)
            {
                *dest = *src | (ulong)src[1] << 8 | (ulong)src[2] << 16 | (ulong)src[3] << 24 | (ulong)src[4] << 32 | (ulong)src[5] << 40 | (ulong)src[6] << 48 | (ulong)src[7] << 56;
                dest[1] = src[8] | (ulong)src[9] << 8 | (ulong)src[10] << 16 | (ulong)src[11] << 24 | (ulong)src[12] << 32 | (ulong)src[13] << 40 | (ulong)src[14] << 48 | (ulong)src[15] << 56;
                dest[2] = src[16] | (ulong)src[17] << 8 | (ulong)src[18] << 16 | (ulong)src[19] << 24 | (ulong)src[20] << 32 | (ulong)src[21] << 40 | (ulong)src[22] << 48 | (ulong)src[23] << 56;
                dest[3] = src[24] | (ulong)src[25] << 8 | (ulong)src[26] << 16 | (ulong)src[27] << 24 | (ulong)src[28] << 32 | (ulong)src[29] << 40 | (ulong)src[30] << 48 | (ulong)src[31] << 56;
                dest[4] = src[32] | (ulong)src[33] << 8 | (ulong)src[34] << 16 | (ulong)src[35] << 24 | (ulong)src[36] << 32 | (ulong)src[37] << 40 | (ulong)src[38] << 48 | (ulong)src[39] << 56;
                dest[5] = src[40] | (ulong)src[41] << 8 | (ulong)src[42] << 16 | (ulong)src[43] << 24 | (ulong)src[44] << 32 | (ulong)src[45] << 40 | (ulong)src[46] << 48 | (ulong)src[47] << 56;
                dest[6] = src[48] | (ulong)src[49] << 8 | (ulong)src[50] << 16 | (ulong)src[51] << 24 | (ulong)src[52] << 32 | (ulong)src[53] << 40 | (ulong)src[54] << 48 | (ulong)src[55] << 56;
                dest[7] = src[56] | (ulong)src[57] << 8 | (ulong)src[58] << 16 | (ulong)src[59] << 24 | (ulong)src[60] << 32 | (ulong)src[61] << 40 | (ulong)src[62] << 48 | (ulong)src[63] << 56;
                // Eight words per batch, since 64 * 8 bits = 512 bits.
                src += 64; dest += 8;
            }
        }
    }
}
