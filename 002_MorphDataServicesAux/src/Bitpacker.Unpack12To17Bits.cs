/*
 * Decodes bit-packed unsigned integers of one fixed width, from 12 to 17 bits, into 32-bit ints.
 * There is one private routine per width, and each works in batches of 64 values. A batch of width
 * n takes exactly n consecutive ulong words (64 × n bits). Value k starts at bit n × k, counted
 * from the least significant bit of the batch's first word, so some values straddle two words.
 * Each routine loops numBatches times, loads the batch's n words, writes 64 ints, then steps both
 * pointers past the batch. Nothing checks bounds: the caller must supply numBatches × n readable
 * words and room for numBatches × 64 ints.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux
{
    public static partial class Bitpacker
    {
        #region unpack_64Integers
        // The following Unpack64Integers_n functions unpack an array of
        // 64 n-bit integers into an array of 64 32-bit integers.

        private static unsafe void Unpack64Integers_12b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // The loop runs once per 64-value batch, and if numBatches is zero or negative neither
            // buffer is touched. Iterations share nothing but the advanced pointers. That holds
            // because 64 × 12 = 768 bits is exactly 12 words, so each batch starts word-aligned,
            // with value 0 at bit 0 of its first word.
            for (int i = 0; i < numBatches; i++)
            {

                // All twelve words of the batch are loaded into locals before any value is
                // extracted, so a word that feeds a straddling value is read once and used by both
                // extractions. At 12 bits the layout realigns every three words (16 × 12 = 192 = 3
                // × 64). That is why the same shift pattern repeats for s_0–s_2, s_3–s_5, s_6–s_8
                // and s_9–s_11.
                var s_0 = *src;
                // Value 5 starts at bit 60, so its low 4 bits are the top of s_0 and its high 8
                // bits are the bottom of s_1. s_0 >> 60 leaves those 4 bits at positions 0–3, s_1
                // << 4 lifts s_1's low bits to position 4 and up, and 0xFFF keeps only 12 bits.
                // Shift binds tighter than |, so the expression is (s_0 >> 60) | (s_1 << 4).
                var s_1 = *(src + 1);
                // Value 10 starts at bit 120, which is bit 56 of s_1; it takes 8 bits there and
                // its top 4 bits from the bottom of s_2 via s_2 << 8. Value 11 then starts at bit
                // 132, bit 4 of s_2, hence the >> 4 on the first plain extraction from s_2. Value
                // 15 ends on bit 191, the last bit of s_2.
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                // s_11 supplies the top 4 bits of value 58 and all of values 59 to 63. Value 63
                // starts at bit 756 = 11 × 64 + 52 and ends on bit 767, the last bit of the batch,
                // so no bits spill into the next batch's words.
                var s_11 = *(src + 11);

                // Shift bits to zero out: 12 bits per int
                *dest = (int)(s_0 & (ulong)0xFFF);         // 12 bits - 1
                *(dest + 1) = (int)((s_0 >> 12) & (ulong)0xFFF); //12
                *(dest + 2) = (int)((s_0 >> 24) & (ulong)0xFFF); //12
                *(dest + 3) = (int)((s_0 >> 36) & (ulong)0xFFF); //12
                *(dest + 4) = (int)((s_0 >> 48) & (ulong)0xFFF); //12
                *(dest + 5) = (int)((s_0 >> 60 | (s_1 << 4)) & (ulong)0xFFF); //12: +4 from next

                *(dest + 6) = (int)((s_1 >> 8) & (ulong)0xFFF); //12
                *(dest + 7) = (int)((s_1 >> 20) & (ulong)0xFFF); //12
                *(dest + 8) = (int)((s_1 >> 32) & (ulong)0xFFF); //12
                *(dest + 9) = (int)((s_1 >> 44) & (ulong)0xFFF); //12
                *(dest + 10) = (int)((s_1 >> 56 | (s_2 << 8)) & (ulong)0xFFF); //12: +8

                *(dest + 11) = (int)((s_2 >> 4) & (ulong)0xFFF); //12
                *(dest + 12) = (int)((s_2 >> 16) & (ulong)0xFFF); //12
                *(dest + 13) = (int)((s_2 >> 28) & (ulong)0xFFF); //12
                *(dest + 14) = (int)((s_2 >> 40) & (ulong)0xFFF); //12
                *(dest + 15) = (int)((s_2 >> 52) & (ulong)0xFFF); //12

                //=====

                *(dest + 16) = (int)(s_3 & 0xFFF); //12
                *(dest + 17) = (int)((s_3 >> 12) & (ulong)0xFFF); //12
                *(dest + 18) = (int)((s_3 >> 24) & (ulong)0xFFF); //12
                *(dest + 19) = (int)((s_3 >> 36) & (ulong)0xFFF); //12
                *(dest + 20) = (int)((s_3 >> 48) & (ulong)0xFFF); //12
                *(dest + 21) = (int)((s_3 >> 60 | (s_4 << 4)) & (ulong)0xFFF); //12: +4

                *(dest + 22) = (int)((s_4 >> 8) & (ulong)0xFFF); //12
                *(dest + 23) = (int)((s_4 >> 20) & (ulong)0xFFF); //12
                *(dest + 24) = (int)((s_4 >> 32) & (ulong)0xFFF); //12
                *(dest + 25) = (int)((s_4 >> 44) & (ulong)0xFFF); //12
                *(dest + 26) = (int)((s_4 >> 56 | (s_5 << 8)) & (ulong)0xFFF); //12: +8

                //=====
                *(dest + 27) = (int)((s_5 >> 4) & (ulong)0xFFF); //12
                *(dest + 28) = (int)((s_5 >> 16) & (ulong)0xFFF); //12
                *(dest + 29) = (int)((s_5 >> 28) & (ulong)0xFFF); //12
                *(dest + 30) = (int)((s_5 >> 40) & (ulong)0xFFF); //12
                *(dest + 31) = (int)((s_5 >> 52) & (ulong)0xFFF); //12

                //=====
                *(dest + 32) = (int)(s_6 & 0xFFF); //12
                *(dest + 33) = (int)((s_6 >> 12) & (ulong)0xFFF); //12
                *(dest + 34) = (int)((s_6 >> 24) & (ulong)0xFFF); //12
                *(dest + 35) = (int)((s_6 >> 36) & (ulong)0xFFF); //12
                *(dest + 36) = (int)((s_6 >> 48) & (ulong)0xFFF); //12
                *(dest + 37) = (int)((s_6 >> 60 | (s_7 << 4)) & (ulong)0xFFF); //12: +4

                *(dest + 38) = (int)((s_7 >> 8) & (ulong)0xFFF); //12
                *(dest + 39) = (int)((s_7 >> 20) & (ulong)0xFFF); //12
                *(dest + 40) = (int)((s_7 >> 32) & (ulong)0xFFF); //12
                *(dest + 41) = (int)((s_7 >> 44) & (ulong)0xFFF); //12
                *(dest + 42) = (int)((s_7 >> 56 | (s_8 << 8)) & (ulong)0xFFF); //12: +8

                //=====
                *(dest + 43) = (int)((s_8 >> 4) & (ulong)0xFFF); //12
                *(dest + 44) = (int)((s_8 >> 16) & (ulong)0xFFF); //12
                *(dest + 45) = (int)((s_8 >> 28) & (ulong)0xFFF); //12
                *(dest + 46) = (int)((s_8 >> 40) & (ulong)0xFFF); //12
                *(dest + 47) = (int)((s_8 >> 52) & (ulong)0xFFF); //12

                //======
                *(dest + 48) = (int)(s_9 & 0xFFF); //12
                *(dest + 49) = (int)((s_9 >> 12) & (ulong)0xFFF); //12
                *(dest + 50) = (int)((s_9 >> 24) & (ulong)0xFFF); //12
                *(dest + 51) = (int)((s_9 >> 36) & (ulong)0xFFF); //12
                *(dest + 52) = (int)((s_9 >> 48) & (ulong)0xFFF); //12
                *(dest + 53) = (int)((s_9 >> 60 | (s_10 << 4)) & (ulong)0xFFF); //12: +4

                *(dest + 54) = (int)((s_10 >> 8) & (ulong)0xFFF); //12
                *(dest + 55) = (int)((s_10 >> 20) & (ulong)0xFFF); //12
                *(dest + 56) = (int)((s_10 >> 32) & (ulong)0xFFF); //12
                *(dest + 57) = (int)((s_10 >> 44) & (ulong)0xFFF); //12
                *(dest + 58) = (int)((s_10 >> 56 | (s_11 << 8)) & (ulong)0xFFF); //12: +8

                //======
                *(dest + 59) = (int)((s_11 >> 4) & (ulong)0xFFF); //12
                *(dest + 60) = (int)((s_11 >> 16) & (ulong)0xFFF); //12
                *(dest + 61) = (int)((s_11 >> 28) & (ulong)0xFFF); //12
                *(dest + 62) = (int)((s_11 >> 40) & (ulong)0xFFF); //12
                *(dest + 63) = (int)((s_11 >> 52) & (ulong)0xFFF); //12

                //======
                src += 12;
                // Together with the src step above, this skips exactly one batch: 12 packed words
                // in and 64 ints out. These are the method's own copies of the pointer parameters,
                // so the caller's pointers stay where they were. The end positions are base +
                // numBatches × 12 and base + numBatches × 64.
                dest += 64;
            }
        }

        /// <summary>
        /// Same scheme for 13-bit values, with mask 0x1FFF (2^13 − 1). Because 13 shares no factor
        /// with 64, the offset of the first whole value grows by one per word (s_1 starts at
        /// &gt;&gt; 1, s_2 at &gt;&gt; 2, up to s_12 at &gt;&gt; 12). No value boundary meets a
        /// word boundary until the end of the 13-word batch, and each of s_0 to s_11 ends with a
        /// straddling value.
        /// </summary>
        private static unsafe void Unpack64Integers_13b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // Each iteration handles one batch; 64 × 13 = 832 bits = 13 words, so the next batch
            // again starts at bit 0 of a word. A zero or negative numBatches writes nothing.
            for (int i = 0; i < numBatches; i++)
            {

                // Value 4, which starts at bit 52, is the first straddler. Its low 12 bits come
                // from s_0 >> 52, and its 13th bit is bit 0 of s_1, moved into place by s_1 << 12.
                // The next value begins at bit 65, bit 1 of s_1, which is why the plain
                // extractions from s_1 start at >> 1.
                var s_0 = *src;
                var s_1 = *(src + 1);
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                var s_11 = *(src + 11);
                // Value 59 starts at bit 767, the very last bit of s_11, so s_11 >> 63 gives a
                // single bit and s_12 << 1 gives the other 12. Values 60–63 lie wholly in s_12 at
                // offsets 12, 25, 38 and 51. The last one ends on bit 63, which closes the batch.
                var s_12 = *(src + 12);

                *dest = (int)(s_0 & (ulong)0x1FFF);
                *(dest + 1) = (int)((s_0 >> 13) & (ulong)0x1FFF);
                *(dest + 2) = (int)((s_0 >> 26) & (ulong)0x1FFF);
                *(dest + 3) = (int)((s_0 >> 39) & (ulong)0x1FFF);
                *(dest + 4) = (int)((s_0 >> 52 | (s_1 << 12)) & (ulong)0x1FFF);

                *(dest + 5) = (int)((s_1 >> 1) & (ulong)0x1FFF);
                *(dest + 6) = (int)((s_1 >> 14) & (ulong)0x1FFF);
                *(dest + 7) = (int)((s_1 >> 27) & (ulong)0x1FFF);
                *(dest + 8) = (int)((s_1 >> 40) & (ulong)0x1FFF);
                *(dest + 9) = (int)((s_1 >> 53 | (s_2 << 11)) & (ulong)0x1FFF);

                *(dest + 10) = (int)((s_2 >> 2) & (ulong)0x1FFF);
                *(dest + 11) = (int)((s_2 >> 15) & (ulong)0x1FFF);
                *(dest + 12) = (int)((s_2 >> 28) & (ulong)0x1FFF);
                *(dest + 13) = (int)((s_2 >> 41) & (ulong)0x1FFF);

                *(dest + 14) = (int)((s_2 >> 54 | (s_3 << 10)) & (ulong)0x1FFF);
                *(dest + 15) = (int)((s_3 >> 3) & (ulong)0x1FFF);
                *(dest + 16) = (int)((s_3 >> 16) & (ulong)0x1FFF);
                *(dest + 17) = (int)((s_3 >> 29) & (ulong)0x1FFF);
                *(dest + 18) = (int)((s_3 >> 42) & (ulong)0x1FFF);
                *(dest + 19) = (int)((s_3 >> 55 | (s_4 << 9)) & (ulong)0x1FFF);

                *(dest + 20) = (int)((s_4 >> 4) & (ulong)0x1FFF);
                *(dest + 21) = (int)((s_4 >> 17) & (ulong)0x1FFF);
                *(dest + 22) = (int)((s_4 >> 30) & (ulong)0x1FFF);
                *(dest + 23) = (int)((s_4 >> 43) & (ulong)0x1FFF);

                *(dest + 24) = (int)((s_4 >> 56 | (s_5 << 8)) & (ulong)0x1FFF);
                *(dest + 25) = (int)((s_5 >> 5) & (ulong)0x1FFF);
                *(dest + 26) = (int)((s_5 >> 18) & (ulong)0x1FFF);
                *(dest + 27) = (int)((s_5 >> 31) & (ulong)0x1FFF);
                *(dest + 28) = (int)((s_5 >> 44) & (ulong)0x1FFF);

                *(dest + 29) = (int)((s_5 >> 57 | (s_6 << 7)) & (ulong)0x1FFF);
                *(dest + 30) = (int)((s_6 >> 6) & (ulong)0x1FFF);
                *(dest + 31) = (int)((s_6 >> 19) & (ulong)0x1FFF);
                *(dest + 32) = (int)((s_6 >> 32) & (ulong)0x1FFF);
                *(dest + 33) = (int)((s_6 >> 45) & (ulong)0x1FFF);
                *(dest + 34) = (int)((s_6 >> 58 | (s_7 << 6)) & (ulong)0x1FFF);

                *(dest + 35) = (int)((s_7 >> 7) & (ulong)0x1FFF);
                *(dest + 36) = (int)((s_7 >> 20) & (ulong)0x1FFF);
                *(dest + 37) = (int)((s_7 >> 33) & (ulong)0x1FFF);
                *(dest + 38) = (int)((s_7 >> 46) & (ulong)0x1FFF);
                *(dest + 39) = (int)((s_7 >> 59 | (s_8 << 5)) & (ulong)0x1FFF);

                *(dest + 40) = (int)((s_8 >> 8) & (ulong)0x1FFF);
                *(dest + 41) = (int)((s_8 >> 21) & (ulong)0x1FFF);
                *(dest + 42) = (int)((s_8 >> 34) & (ulong)0x1FFF);
                *(dest + 43) = (int)((s_8 >> 47) & (ulong)0x1FFF);

                *(dest + 44) = (int)((s_8 >> 60 | (s_9 << 4)) & (ulong)0x1FFF);
                *(dest + 45) = (int)((s_9 >> 9) & (ulong)0x1FFF);
                *(dest + 46) = (int)((s_9 >> 22) & (ulong)0x1FFF);
                *(dest + 47) = (int)((s_9 >> 35) & (ulong)0x1FFF);
                *(dest + 48) = (int)((s_9 >> 48) & (ulong)0x1FFF);

                *(dest + 49) = (int)((s_9 >> 61 | (s_10 << 3)) & (ulong)0x1FFF);
                *(dest + 50) = (int)((s_10 >> 10) & (ulong)0x1FFF);
                *(dest + 51) = (int)((s_10 >> 23) & (ulong)0x1FFF);
                *(dest + 52) = (int)((s_10 >> 36) & (ulong)0x1FFF);
                *(dest + 53) = (int)((s_10 >> 49) & (ulong)0x1FFF);

                *(dest + 54) = (int)((s_10 >> 62 | (s_11 << 2)) & (ulong)0x1FFF);
                *(dest + 55) = (int)((s_11 >> 11) & (ulong)0x1FFF);
                *(dest + 56) = (int)((s_11 >> 24) & (ulong)0x1FFF);
                *(dest + 57) = (int)((s_11 >> 37) & (ulong)0x1FFF);
                *(dest + 58) = (int)((s_11 >> 50) & (ulong)0x1FFF);

                *(dest + 59) = (int)((s_11 >> 63 | (s_12 << 1)) & (ulong)0x1FFF);
                *(dest + 60) = (int)((s_12 >> 12) & (ulong)0x1FFF);
                *(dest + 61) = (int)((s_12 >> 25) & (ulong)0x1FFF);
                *(dest + 62) = (int)((s_12 >> 38) & (ulong)0x1FFF);
                *(dest + 63) = (int)((s_12 >> 51) & (ulong)0x1FFF);

                // Skip the 13 words just decoded. With the dest step below, iteration i begins at
                // src = base + 13i and dest = base + 64i.
                src += 13;
                dest += 64;
            }
        }

        /// <summary>
        /// 14-bit variant, mask 0x3FFF. Since 32 × 14 = 448 = 7 × 64, the batch splits into two
        /// identical halves: values 0–31 in s_0–s_6 and values 32–63 in s_7–s_13, with the same
        /// shifts in each half. So value 32 is simply s_7 &amp; 0x3FFF.
        /// </summary>
        private static unsafe void Unpack64Integers_14b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // Each batch reads 14 words (896 bits) and writes 64 ints. A numBatches of zero or
            // less leaves both buffers untouched.
            for (int i = 0; i < numBatches; i++)
            {

                // Value 4 begins at bit 56: 8 bits come from s_0 >> 56 and 6 from the bottom of
                // s_1 through s_1 << 8. Value 5 begins at bit 70, which is bit 6 of s_1 and
                // matches the first plain shift on s_1.
                var s_0 = *src;
                var s_1 = *(src + 1);
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                // Value 27 starts at bit 378 = 5 × 64 + 58, so 6 bits come from s_5 and 8 from s_6
                // via s_6 << 6. Value 31 ends at bit 447, the last bit of s_6, which is where the
                // second half realigns.
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                var s_11 = *(src + 11);
                var s_12 = *(src + 12);
                // s_13 holds the upper 8 bits of value 59 (s_12 >> 58 gives the low 6, s_13 << 6
                // places the rest). It also holds values 60–63 at offsets 8, 22, 36 and 50; 50 +
                // 14 = 64 ends the batch.
                var s_13 = *(src + 13);

                *dest = (int)(s_0 & (ulong)0x3FFF);
                *(dest + 1) = (int)((s_0 >> 14) & (ulong)0x3FFF);
                *(dest + 2) = (int)((s_0 >> 28) & (ulong)0x3FFF);
                *(dest + 3) = (int)((s_0 >> 42) & (ulong)0x3FFF);
                *(dest + 4) = (int)((s_0 >> 56 | (s_1 << 8)) & (ulong)0x3FFF);

                *(dest + 5) = (int)((s_1 >> 6) & (ulong)0x3FFF);
                *(dest + 6) = (int)((s_1 >> 20) & (ulong)0x3FFF);
                *(dest + 7) = (int)((s_1 >> 34) & (ulong)0x3FFF);
                *(dest + 8) = (int)((s_1 >> 48) & (ulong)0x3FFF);
                *(dest + 9) = (int)((s_1 >> 62 | (s_2 << 2)) & (ulong)0x3FFF);

                *(dest + 10) = (int)((s_2 >> 12) & (ulong)0x3FFF);
                *(dest + 11) = (int)((s_2 >> 26) & (ulong)0x3FFF);
                *(dest + 12) = (int)((s_2 >> 40) & (ulong)0x3FFF);
                *(dest + 13) = (int)((s_2 >> 54 | (s_3 << 10)) & (ulong)0x3FFF);

                *(dest + 14) = (int)((s_3 >> 4) & (ulong)0x3FFF);
                *(dest + 15) = (int)((s_3 >> 18) & (ulong)0x3FFF);
                *(dest + 16) = (int)((s_3 >> 32) & (ulong)0x3FFF);
                *(dest + 17) = (int)((s_3 >> 46) & (ulong)0x3FFF);
                *(dest + 18) = (int)((s_3 >> 60 | (s_4 << 4)) & (ulong)0x3FFF);

                *(dest + 19) = (int)((s_4 >> 10) & (ulong)0x3FFF);
                *(dest + 20) = (int)((s_4 >> 24) & (ulong)0x3FFF);
                *(dest + 21) = (int)((s_4 >> 38) & (ulong)0x3FFF);
                *(dest + 22) = (int)((s_4 >> 52 | (s_5 << 12)) & (ulong)0x3FFF);

                *(dest + 23) = (int)((s_5 >> 2) & (ulong)0x3FFF);
                *(dest + 24) = (int)((s_5 >> 16) & (ulong)0x3FFF);
                *(dest + 25) = (int)((s_5 >> 30) & (ulong)0x3FFF);
                *(dest + 26) = (int)((s_5 >> 44) & (ulong)0x3FFF);
                *(dest + 27) = (int)((s_5 >> 58 | (s_6 << 6)) & (ulong)0x3FFF);

                *(dest + 28) = (int)((s_6 >> 8) & (ulong)0x3FFF);
                *(dest + 29) = (int)((s_6 >> 22) & (ulong)0x3FFF);
                *(dest + 30) = (int)((s_6 >> 36) & (ulong)0x3FFF);
                *(dest + 31) = (int)((s_6 >> 50) & (ulong)0x3FFF);

                *(dest + 32) = (int)((s_7) & (ulong)0x3FFF);
                *(dest + 33) = (int)((s_7 >> 14) & (ulong)0x3FFF);
                *(dest + 34) = (int)((s_7 >> 28) & (ulong)0x3FFF);
                *(dest + 35) = (int)((s_7 >> 42) & (ulong)0x3FFF);
                *(dest + 36) = (int)((s_7 >> 56 | (s_8 << 8)) & (ulong)0x3FFF);

                *(dest + 37) = (int)((s_8 >> 6) & (ulong)0x3FFF);
                *(dest + 38) = (int)((s_8 >> 20) & (ulong)0x3FFF);
                *(dest + 39) = (int)((s_8 >> 34) & (ulong)0x3FFF);
                *(dest + 40) = (int)((s_8 >> 48) & (ulong)0x3FFF);
                *(dest + 41) = (int)((s_8 >> 62 | (s_9 << 2)) & (ulong)0x3FFF);

                *(dest + 42) = (int)((s_9 >> 12) & (ulong)0x3FFF);
                *(dest + 43) = (int)((s_9 >> 26) & (ulong)0x3FFF);
                *(dest + 44) = (int)((s_9 >> 40) & (ulong)0x3FFF);
                *(dest + 45) = (int)((s_9 >> 54 | (s_10 << 10)) & (ulong)0x3FFF);

                *(dest + 46) = (int)((s_10 >> 4) & (ulong)0x3FFF);
                *(dest + 47) = (int)((s_10 >> 18) & (ulong)0x3FFF);
                *(dest + 48) = (int)((s_10 >> 32) & (ulong)0x3FFF);
                *(dest + 49) = (int)((s_10 >> 46) & (ulong)0x3FFF);
                *(dest + 50) = (int)((s_10 >> 60 | (s_11 << 4)) & (ulong)0x3FFF);

                *(dest + 51) = (int)((s_11 >> 10) & (ulong)0x3FFF);
                *(dest + 52) = (int)((s_11 >> 24) & (ulong)0x3FFF);
                *(dest + 53) = (int)((s_11 >> 38) & (ulong)0x3FFF);
                *(dest + 54) = (int)((s_11 >> 52 | (s_12 << 12)) & (ulong)0x3FFF);

                *(dest + 55) = (int)((s_12 >> 2) & (ulong)0x3FFF);
                *(dest + 56) = (int)((s_12 >> 16) & (ulong)0x3FFF);
                *(dest + 57) = (int)((s_12 >> 30) & (ulong)0x3FFF);
                *(dest + 58) = (int)((s_12 >> 44) & (ulong)0x3FFF);
                *(dest + 59) = (int)((s_12 >> 58 | (s_13 << 6)) & (ulong)0x3FFF);

                *(dest + 60) = (int)((s_13 >> 8) & (ulong)0x3FFF);
                *(dest + 61) = (int)((s_13 >> 22) & (ulong)0x3FFF);
                *(dest + 62) = (int)((s_13 >> 36) & (ulong)0x3FFF);
                *(dest + 63) = (int)((s_13 >> 50) & (ulong)0x3FFF);

                // Move to the next 14-word batch. In every routine here the packed stride equals
                // the bit width, because 64 values × n bits is exactly n words.
                src += 14;
                dest += 64;
            }
        }

        /// <summary>
        /// 15-bit variant, mask 0x7FFF. As with 13 bits, 15 is odd, so word and value boundaries
        /// meet only at the end of the 15-word batch. The number of bits a straddling value takes
        /// from the later word ranges from 1 to 14, so each straddling line has its own shift pair.
        /// </summary>
        private static unsafe void Unpack64Integers_15b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // One pass per batch of 64 values taken from 15 words (960 bits). Nothing runs when
            // numBatches is not positive.
            for (int i = 0; i < numBatches; i++)
            {

                // Value 4 begins at bit 60, taking 4 bits from s_0 and 11 from s_1 through s_1 <<
                // 4; value 5 then starts at bit 75, bit 11 of s_1. Value 8 starts at bit 120, so
                // it straddles as (s_1 >> 56) | (s_2 << 8), and value 9 sits at bit 7 of s_2.
                var s_0 = *src;
                var s_1 = *(src + 1);
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                // Value 17 starts at bit 255, the last bit of s_3. Only one bit comes from s_3 >>
                // 63 and the other 14 come from s_4 << 1, the smallest share the earlier word
                // gives at this width.
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                // Value 46 starts at bit 690 = 10 × 64 + 50, so 14 bits come from s_10 >> 50 and
                // just one from bit 0 of s_11 via s_11 << 14. Value 47 then starts at bit 1 of
                // s_11.
                var s_11 = *(src + 11);
                var s_12 = *(src + 12);
                var s_13 = *(src + 13);
                // Values 60–63 lie wholly in s_14 at offsets 4, 19, 34 and 49. Since 49 + 15 = 64,
                // the batch ends exactly on the word boundary.
                var s_14 = *(src + 14);

                *dest = (int)(s_0 & (ulong)0x7FFF);
                *(dest + 1) = (int)((s_0 >> 15) & (ulong)0x7FFF);
                *(dest + 2) = (int)((s_0 >> 30) & (ulong)0x7FFF);
                *(dest + 3) = (int)((s_0 >> 45) & (ulong)0x7FFF);
                *(dest + 4) = (int)((s_0 >> 60 | (s_1 << 4)) & (ulong)0x7FFF);

                *(dest + 5) = (int)((s_1 >> 11) & (ulong)0x7FFF);
                *(dest + 6) = (int)((s_1 >> 26) & (ulong)0x7FFF);
                *(dest + 7) = (int)((s_1 >> 41) & (ulong)0x7FFF);
                *(dest + 8) = (int)((s_1 >> 56 | (s_2 << 8)) & (ulong)0x7FFF);
                *(dest + 9) = (int)((s_2 >> 7) & (ulong)0x7FFF);

                *(dest + 10) = (int)((s_2 >> 22) & (ulong)0x7FFF);
                *(dest + 11) = (int)((s_2 >> 37) & (ulong)0x7FFF);
                *(dest + 12) = (int)((s_2 >> 52 | (s_3 << 12)) & (ulong)0x7FFF);
                *(dest + 13) = (int)((s_3 >> 3) & (ulong)0x7FFF);

                *(dest + 14) = (int)((s_3 >> 18) & (ulong)0x7FFF);
                *(dest + 15) = (int)((s_3 >> 33) & (ulong)0x7FFF);
                *(dest + 16) = (int)((s_3 >> 48) & (ulong)0x7FFF);
                *(dest + 17) = (int)((s_3 >> 63 | (s_4 << 1)) & (ulong)0x7FFF);

                *(dest + 18) = (int)((s_4 >> 14) & (ulong)0x7FFF);
                *(dest + 19) = (int)((s_4 >> 29) & (ulong)0x7FFF);
                *(dest + 20) = (int)((s_4 >> 44) & (ulong)0x7FFF);
                *(dest + 21) = (int)((s_4 >> 59 | (s_5 << 5)) & (ulong)0x7FFF);

                *(dest + 22) = (int)((s_5 >> 10) & (ulong)0x7FFF);
                *(dest + 23) = (int)((s_5 >> 25) & (ulong)0x7FFF);
                *(dest + 24) = (int)((s_5 >> 40) & (ulong)0x7FFF);
                *(dest + 25) = (int)((s_5 >> 55 | (s_6 << 9)) & (ulong)0x7FFF);

                *(dest + 26) = (int)((s_6 >> 6) & (ulong)0x7FFF);
                *(dest + 27) = (int)((s_6 >> 21) & (ulong)0x7FFF);
                *(dest + 28) = (int)((s_6 >> 36) & (ulong)0x7FFF);
                *(dest + 29) = (int)((s_6 >> 51 | (s_7 << 13)) & (ulong)0x7FFF);

                *(dest + 30) = (int)((s_7 >> 2) & (ulong)0x7FFF);
                *(dest + 31) = (int)((s_7 >> 17) & (ulong)0x7FFF);
                *(dest + 32) = (int)((s_7 >> 32) & (ulong)0x7FFF);
                *(dest + 33) = (int)((s_7 >> 47) & (ulong)0x7FFF);
                *(dest + 34) = (int)((s_7 >> 62 | (s_8 << 2)) & (ulong)0x7FFF);

                *(dest + 35) = (int)((s_8 >> 13) & (ulong)0x7FFF);
                *(dest + 36) = (int)((s_8 >> 28) & (ulong)0x7FFF);
                *(dest + 37) = (int)((s_8 >> 43) & (ulong)0x7FFF);
                *(dest + 38) = (int)((s_8 >> 58 | (s_9 << 6)) & (ulong)0x7FFF);

                *(dest + 39) = (int)((s_9 >> 9) & (ulong)0x7FFF);
                *(dest + 40) = (int)((s_9 >> 24) & (ulong)0x7FFF);
                *(dest + 41) = (int)((s_9 >> 39) & (ulong)0x7FFF);
                *(dest + 42) = (int)((s_9 >> 54 | (s_10 << 10)) & (ulong)0x7FFF);

                *(dest + 43) = (int)((s_10 >> 5) & (ulong)0x7FFF);
                *(dest + 44) = (int)((s_10 >> 20) & (ulong)0x7FFF);
                *(dest + 45) = (int)((s_10 >> 35) & (ulong)0x7FFF);
                *(dest + 46) = (int)((s_10 >> 50 | (s_11 << 14)) & (ulong)0x7FFF);

                *(dest + 47) = (int)((s_11 >> 1) & (ulong)0x7FFF);
                *(dest + 48) = (int)((s_11 >> 16) & (ulong)0x7FFF);
                *(dest + 49) = (int)((s_11 >> 31) & (ulong)0x7FFF);
                *(dest + 50) = (int)((s_11 >> 46) & (ulong)0x7FFF);
                *(dest + 51) = (int)((s_11 >> 61 | (s_12 << 3)) & (ulong)0x7FFF);

                *(dest + 52) = (int)((s_12 >> 12) & (ulong)0x7FFF);
                *(dest + 53) = (int)((s_12 >> 27) & (ulong)0x7FFF);
                *(dest + 54) = (int)((s_12 >> 42) & (ulong)0x7FFF);
                *(dest + 55) = (int)((s_12 >> 57 | (s_13 << 7)) & (ulong)0x7FFF);

                *(dest + 56) = (int)((s_13 >> 8) & (ulong)0x7FFF);
                *(dest + 57) = (int)((s_13 >> 23) & (ulong)0x7FFF);
                *(dest + 58) = (int)((s_13 >> 38) & (ulong)0x7FFF);
                *(dest + 59) = (int)((s_13 >> 53 | (s_14 << 11)) & (ulong)0x7FFF);

                *(dest + 60) = (int)((s_14 >> 4) & (ulong)0x7FFF);
                *(dest + 61) = (int)((s_14 >> 19) & (ulong)0x7FFF);
                *(dest + 62) = (int)((s_14 >> 34) & (ulong)0x7FFF);
                *(dest + 63) = (int)((s_14 >> 49) & (ulong)0x7FFF);

                // Skip the 15 words just decoded so the next iteration reads a fresh, word-aligned
                // batch.
                src += 15;
                dest += 64;
            }
        }

        /// <summary>
        /// 16-bit variant. 16 divides 64, so each word holds exactly four whole values at offsets
        /// 0, 16, 32 and 48, and no value straddles two words. The mask 0xFFFF keeps each result in
        /// 0–65535.
        /// </summary>
        private static unsafe void Unpack64Integers_16b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // One iteration per 16-word batch; a numBatches of zero or less does no work.
            for (int i = 0; i < numBatches; i++)
            {

                // Value k comes from word k / 4 at bit offset 16 × (k % 4). For example, value 37
                // is bits 16–31 of s_9, and value 63 is the top 16 bits of s_15.
                var s_0 = *src;
                var s_1 = *(src + 1);
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                var s_11 = *(src + 11);
                var s_12 = *(src + 12);
                var s_13 = *(src + 13);
                var s_14 = *(src + 14);
                var s_15 = *(src + 15);

                *dest = (int)(s_0 & (ulong)0xFFFF);
                *(dest + 1) = (int)((s_0 >> 16) & (ulong)0xFFFF);
                *(dest + 2) = (int)((s_0 >> 32) & (ulong)0xFFFF);
                *(dest + 3) = (int)((s_0 >> 48) & (ulong)0xFFFF);

                *(dest + 4) = (int)((s_1) & (ulong)0xFFFF);
                *(dest + 5) = (int)((s_1 >> 16) & (ulong)0xFFFF);
                *(dest + 6) = (int)((s_1 >> 32) & (ulong)0xFFFF);
                *(dest + 7) = (int)((s_1 >> 48) & (ulong)0xFFFF);

                *(dest + 8) = (int)((s_2) & (ulong)0xFFFF);
                *(dest + 9) = (int)((s_2 >> 16) & (ulong)0xFFFF);
                *(dest + 10) = (int)((s_2 >> 32) & (ulong)0xFFFF);
                *(dest + 11) = (int)((s_2 >> 48) & (ulong)0xFFFF);

                *(dest + 12) = (int)((s_3) & (ulong)0xFFFF);
                *(dest + 13) = (int)((s_3 >> 16) & (ulong)0xFFFF);
                *(dest + 14) = (int)((s_3 >> 32) & (ulong)0xFFFF);
                *(dest + 15) = (int)((s_3 >> 48) & (ulong)0xFFFF);

                *(dest + 16) = (int)((s_4) & (ulong)0xFFFF);
                *(dest + 17) = (int)((s_4 >> 16) & (ulong)0xFFFF);
                *(dest + 18) = (int)((s_4 >> 32) & (ulong)0xFFFF);
                *(dest + 19) = (int)((s_4 >> 48) & (ulong)0xFFFF);

                *(dest + 20) = (int)((s_5) & (ulong)0xFFFF);
                *(dest + 21) = (int)((s_5 >> 16) & (ulong)0xFFFF);
                *(dest + 22) = (int)((s_5 >> 32) & (ulong)0xFFFF);
                *(dest + 23) = (int)((s_5 >> 48) & (ulong)0xFFFF);

                *(dest + 24) = (int)((s_6) & (ulong)0xFFFF);
                *(dest + 25) = (int)((s_6 >> 16) & (ulong)0xFFFF);
                *(dest + 26) = (int)((s_6 >> 32) & (ulong)0xFFFF);
                *(dest + 27) = (int)((s_6 >> 48) & (ulong)0xFFFF);

                *(dest + 28) = (int)((s_7) & (ulong)0xFFFF);
                *(dest + 29) = (int)((s_7 >> 16) & (ulong)0xFFFF);
                *(dest + 30) = (int)((s_7 >> 32) & (ulong)0xFFFF);
                *(dest + 31) = (int)((s_7 >> 48) & (ulong)0xFFFF);

                *(dest + 32) = (int)((s_8) & (ulong)0xFFFF);
                *(dest + 33) = (int)((s_8 >> 16) & (ulong)0xFFFF);
                *(dest + 34) = (int)((s_8 >> 32) & (ulong)0xFFFF);
                *(dest + 35) = (int)((s_8 >> 48) & (ulong)0xFFFF);

                *(dest + 36) = (int)((s_9) & (ulong)0xFFFF);
                *(dest + 37) = (int)((s_9 >> 16) & (ulong)0xFFFF);
                *(dest + 38) = (int)((s_9 >> 32) & (ulong)0xFFFF);
                *(dest + 39) = (int)((s_9 >> 48) & (ulong)0xFFFF);

                *(dest + 40) = (int)((s_10) & (ulong)0xFFFF);
                *(dest + 41) = (int)((s_10 >> 16) & (ulong)0xFFFF);
                *(dest + 42) = (int)((s_10 >> 32) & (ulong)0xFFFF);
                *(dest + 43) = (int)((s_10 >> 48) & (ulong)0xFFFF);

                *(dest + 44) = (int)((s_11) & (ulong)0xFFFF);
                *(dest + 45) = (int)((s_11 >> 16) & (ulong)0xFFFF);
                *(dest + 46) = (int)((s_11 >> 32) & (ulong)0xFFFF);
                *(dest + 47) = (int)((s_11 >> 48) & (ulong)0xFFFF);

                *(dest + 48) = (int)((s_12) & (ulong)0xFFFF);
                *(dest + 49) = (int)((s_12 >> 16) & (ulong)0xFFFF);
                *(dest + 50) = (int)((s_12 >> 32) & (ulong)0xFFFF);
                *(dest + 51) = (int)((s_12 >> 48) & (ulong)0xFFFF);

                *(dest + 52) = (int)((s_13) & (ulong)0xFFFF);
                *(dest + 53) = (int)((s_13 >> 16) & (ulong)0xFFFF);
                *(dest + 54) = (int)((s_13 >> 32) & (ulong)0xFFFF);
                *(dest + 55) = (int)((s_13 >> 48) & (ulong)0xFFFF);

                *(dest + 56) = (int)((s_14) & (ulong)0xFFFF);
                *(dest + 57) = (int)((s_14 >> 16) & (ulong)0xFFFF);
                *(dest + 58) = (int)((s_14 >> 32) & (ulong)0xFFFF);
                *(dest + 59) = (int)((s_14 >> 48) & (ulong)0xFFFF);

                *(dest + 60) = (int)((s_15) & (ulong)0xFFFF);
                *(dest + 61) = (int)((s_15 >> 16) & (ulong)0xFFFF);
                *(dest + 62) = (int)((s_15 >> 32) & (ulong)0xFFFF);
                *(dest + 63) = (int)((s_15 >> 48) & (ulong)0xFFFF);

                // Skip 16 words; the dest step below keeps output in step at 64 ints per batch.
                src += 16;
                dest += 64;
            }
        }

        /// <summary>
        /// 17-bit variant, mask 0x1FFFF (131071), the widest width here. Even this largest value
        /// fits in a non-negative int, so the (int) casts in every routine keep the value
        /// unchanged. A word here holds three or four whole values, so each word feeds four or five
        /// extractions once straddlers are counted.
        /// </summary>
        private static unsafe void Unpack64Integers_17b(int numBatches,
                                                        ulong* src,
                                                        int* dest)
        {
            // Each batch reads 17 words (1088 bits) and writes 64 ints. When numBatches is not
            // positive, neither buffer is used.
            for (int i = 0; i < numBatches; i++)
            {

                // Value 3 starts at bit 51: 13 bits come from s_0 >> 51 and 4 from s_1 via s_1 <<
                // 13. Value 4 then starts at bit 68, which is bit 4 of s_1.
                var s_0 = *src;
                var s_1 = *(src + 1);
                var s_2 = *(src + 2);
                var s_3 = *(src + 3);
                // Value 15 starts at bit 255, the last bit of s_3, so s_3 >> 63 gives one bit and
                // s_4 << 1 gives the other 16. Value 16 then begins at bit 272, which is bit 16 of
                // s_4.
                var s_4 = *(src + 4);
                var s_5 = *(src + 5);
                var s_6 = *(src + 6);
                var s_7 = *(src + 7);
                var s_8 = *(src + 8);
                var s_9 = *(src + 9);
                var s_10 = *(src + 10);
                var s_11 = *(src + 11);
                var s_12 = *(src + 12);
                // Value 48 starts at bit 816 = 12 × 64 + 48, so 16 bits come from s_12 >> 48 and
                // only one from s_13 << 16. Value 49 begins at bit 1 of s_13.
                var s_13 = *(src + 13);
                var s_14 = *(src + 14);
                var s_15 = *(src + 15);
                // Value 60 starts at bit 1020 = 15 × 64 + 60, taking 4 bits from s_15 and 13 from
                // s_16 via s_16 << 4. Values 61–63 sit at offsets 13, 30 and 47 of s_16, and 47 +
                // 17 = 64 closes the batch.
                var s_16 = *(src + 16);

                *dest = (int)(s_0 & (ulong)0x1FFFF);
                *(dest + 1) = (int)((s_0 >> 17) & (ulong)0x1FFFF);
                *(dest + 2) = (int)((s_0 >> 34) & (ulong)0x1FFFF);
                *(dest + 3) = (int)((s_0 >> 51 | (s_1 << 13)) & (ulong)0x1FFFF);

                *(dest + 4) = (int)((s_1 >> 4) & (ulong)0x1FFFF);
                *(dest + 5) = (int)((s_1 >> 21) & (ulong)0x1FFFF);
                *(dest + 6) = (int)((s_1 >> 38) & (ulong)0x1FFFF);
                *(dest + 7) = (int)((s_1 >> 55 | (s_2 << 9)) & (ulong)0x1FFFF);

                *(dest + 8) = (int)((s_2 >> 8) & (ulong)0x1FFFF);
                *(dest + 9) = (int)((s_2 >> 25) & (ulong)0x1FFFF);
                *(dest + 10) = (int)((s_2 >> 42) & (ulong)0x1FFFF);
                *(dest + 11) = (int)((s_2 >> 59 | (s_3 << 5)) & (ulong)0x1FFFF);

                *(dest + 12) = (int)((s_3 >> 12) & (ulong)0x1FFFF);
                *(dest + 13) = (int)((s_3 >> 29) & (ulong)0x1FFFF);
                *(dest + 14) = (int)((s_3 >> 46) & (ulong)0x1FFFF);
                *(dest + 15) = (int)((s_3 >> 63 | (s_4 << 1)) & (ulong)0x1FFFF);

                *(dest + 16) = (int)((s_4 >> 16) & (ulong)0x1FFFF);
                *(dest + 17) = (int)((s_4 >> 33) & (ulong)0x1FFFF);
                *(dest + 18) = (int)((s_4 >> 50 | (s_5 << 14)) & (ulong)0x1FFFF);

                *(dest + 19) = (int)((s_5 >> 3) & (ulong)0x1FFFF);
                *(dest + 20) = (int)((s_5 >> 20) & (ulong)0x1FFFF);
                *(dest + 21) = (int)((s_5 >> 37) & (ulong)0x1FFFF);
                *(dest + 22) = (int)((s_5 >> 54 | (s_6 << 10)) & (ulong)0x1FFFF);

                *(dest + 23) = (int)((s_6 >> 7) & (ulong)0x1FFFF);
                *(dest + 24) = (int)((s_6 >> 24) & (ulong)0x1FFFF);
                *(dest + 25) = (int)((s_6 >> 41) & (ulong)0x1FFFF);
                *(dest + 26) = (int)((s_6 >> 58 | (s_7 << 6)) & (ulong)0x1FFFF);

                *(dest + 27) = (int)((s_7 >> 11) & (ulong)0x1FFFF);
                *(dest + 28) = (int)((s_7 >> 28) & (ulong)0x1FFFF);
                *(dest + 29) = (int)((s_7 >> 45) & (ulong)0x1FFFF);
                *(dest + 30) = (int)((s_7 >> 62 | (s_8 << 2)) & (ulong)0x1FFFF);

                *(dest + 31) = (int)((s_8 >> 15) & (ulong)0x1FFFF);
                *(dest + 32) = (int)((s_8 >> 32) & (ulong)0x1FFFF);
                *(dest + 33) = (int)((s_8 >> 49 | (s_9 << 15)) & (ulong)0x1FFFF);

                *(dest + 34) = (int)((s_9 >> 2) & (ulong)0x1FFFF);
                *(dest + 35) = (int)((s_9 >> 19) & (ulong)0x1FFFF);
                *(dest + 36) = (int)((s_9 >> 36) & (ulong)0x1FFFF);
                *(dest + 37) = (int)((s_9 >> 53 | (s_10 << 11)) & (ulong)0x1FFFF);

                *(dest + 38) = (int)((s_10 >> 6) & (ulong)0x1FFFF);
                *(dest + 39) = (int)((s_10 >> 23) & (ulong)0x1FFFF);
                *(dest + 40) = (int)((s_10 >> 40) & (ulong)0x1FFFF);
                *(dest + 41) = (int)((s_10 >> 57 | (s_11 << 7)) & (ulong)0x1FFFF);

                *(dest + 42) = (int)((s_11 >> 10) & (ulong)0x1FFFF);
                *(dest + 43) = (int)((s_11 >> 27) & (ulong)0x1FFFF);
                *(dest + 44) = (int)((s_11 >> 44) & (ulong)0x1FFFF);
                *(dest + 45) = (int)((s_11 >> 61 | (s_12 << 3)) & (ulong)0x1FFFF);

                *(dest + 46) = (int)((s_12 >> 14) & (ulong)0x1FFFF);
                *(dest + 47) = (int)((s_12 >> 31) & (ulong)0x1FFFF);
                *(dest + 48) = (int)((s_12 >> 48 | (s_13 << 16)) & (ulong)0x1FFFF);

                *(dest + 49) = (int)((s_13 >> 1) & (ulong)0x1FFFF);
                *(dest + 50) = (int)((s_13 >> 18) & (ulong)0x1FFFF);
                *(dest + 51) = (int)((s_13 >> 35) & (ulong)0x1FFFF);
                *(dest + 52) = (int)((s_13 >> 52 | (s_14 << 12)) & (ulong)0x1FFFF);

                *(dest + 53) = (int)((s_14 >> 5) & (ulong)0x1FFFF);
                *(dest + 54) = (int)((s_14 >> 22) & (ulong)0x1FFFF);
                *(dest + 55) = (int)((s_14 >> 39) & (ulong)0x1FFFF);
                *(dest + 56) = (int)((s_14 >> 56 | (s_15 << 8)) & (ulong)0x1FFFF);

                *(dest + 57) = (int)((s_15 >> 9) & (ulong)0x1FFFF);
                *(dest + 58) = (int)((s_15 >> 26) & (ulong)0x1FFFF);
                *(dest + 59) = (int)((s_15 >> 43) & (ulong)0x1FFFF);
                *(dest + 60) = (int)((s_15 >> 60 | (s_16 << 4)) & (ulong)0x1FFFF);

                *(dest + 61) = (int)((s_16 >> 13) & (ulong)0x1FFFF);
                *(dest + 62) = (int)((s_16 >> 30) & (ulong)0x1FFFF);
                *(dest + 63) = (int)((s_16 >> 47) & (ulong)0x1FFFF);

                // Skip the 17 words of this batch. With dest += 64, the pointers stay in step, so
                // batch i reads words 17i to 17i + 16 and writes ints 64i to 64i + 63.
                src += 17;
                dest += 64;
            }
        }
        #endregion
    }
}
