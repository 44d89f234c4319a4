/*
 * Expands bit-packed runs of small unsigned integers, 5 through 11 bits wide, into arrays of
 * 32-bit ints. Each method handles one width b and works in fixed batches: b consecutive ulong
 * words hold exactly 64 values, because 64 × b bits is b whole words, and each batch writes 64
 * ints. Values are laid end to end from the least significant bit of the first word upward, so
 * value i occupies stream bits i×b through i×b+b−1. A value that crosses a word boundary is
 * rebuilt from the top bits of one word and the bottom bits of the next. The methods share no
 * state and only advance their own copies of src and dest, and none checks bounds, so the caller
 * must supply numBatches × b readable words and numBatches × 64 writable ints.
 */
namespace Morph.DataServices.Aux
{
    public static partial class Bitpacker
    {
        /// <summary>
        /// Unpacks numBatches groups of 64 five-bit values, reading 5 words per group. src must
        /// address at least numBatches × 5 ulongs and dest at least numBatches × 64 ints. If
        /// numBatches is zero or negative, the loop body never runs and nothing is read or written.
        /// Every output lies in 0..31 because of the 0b11111 mask, so the int cast can never yield
        /// a negative number.
        /// </summary>
        private unsafe static void Unpack64Integers_5b(int numBatches, ulong* src, int* dest)
        {
            // Each iteration decodes one self-contained batch. Nothing carries over between
            // batches, because every batch begins on a word boundary.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // All five words are loaded into locals first. A single word feeds up to 13
                // extractions, yet it is read from memory only once per batch.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];

                // Value i starts at stream bit 5i, which is bit 5i mod 64 of word 5i div 64. For
                // example, dest[7] starts at bit 35, so it is input0 >> 35, masked to 5 bits.
                dest[0] = (int)((input0 >> 0) & 0b11111);
                dest[1] = (int)((input0 >> 5) & 0b11111);
                dest[2] = (int)((input0 >> 10) & 0b11111);
                dest[3] = (int)((input0 >> 15) & 0b11111);
                dest[4] = (int)((input0 >> 20) & 0b11111);
                dest[5] = (int)((input0 >> 25) & 0b11111);
                dest[6] = (int)((input0 >> 30) & 0b11111);
                dest[7] = (int)((input0 >> 35) & 0b11111);
                dest[8] = (int)((input0 >> 40) & 0b11111);
                dest[9] = (int)((input0 >> 45) & 0b11111);
                dest[10] = (int)((input0 >> 50) & 0b11111);
                dest[11] = (int)((input0 >> 55) & 0b11111);
                // dest[12] spans stream bits 60..64. input0 >> 60 supplies its low 4 bits, and
                // input1 << 4 moves input1 bit 0 into position 4. The mask then drops every other
                // bit the left shift produced.
                dest[12] = (int)(((input0 >> 60) | (input1 << 4)) & 0b11111);
                // dest[12] used one bit of input1, so the next value starts at input1 bit 1
                // (stream bit 65). Each later offset in this word is 5 higher.
                dest[13] = (int)((input1 >> 1) & 0b11111);
                dest[14] = (int)((input1 >> 6) & 0b11111);
                dest[15] = (int)((input1 >> 11) & 0b11111);
                dest[16] = (int)((input1 >> 16) & 0b11111);
                dest[17] = (int)((input1 >> 21) & 0b11111);
                dest[18] = (int)((input1 >> 26) & 0b11111);
                dest[19] = (int)((input1 >> 31) & 0b11111);
                dest[20] = (int)((input1 >> 36) & 0b11111);
                dest[21] = (int)((input1 >> 41) & 0b11111);
                dest[22] = (int)((input1 >> 46) & 0b11111);
                dest[23] = (int)((input1 >> 51) & 0b11111);
                dest[24] = (int)((input1 >> 56) & 0b11111);
                // Stream bit 125 is input1 bit 61, which gives 3 bits. input2 << 3 supplies the
                // other 2, so dest[26] resumes at input2 bit 2.
                dest[25] = (int)(((input1 >> 61) | (input2 << 3)) & 0b11111);
                dest[26] = (int)((input2 >> 2) & 0b11111);
                dest[27] = (int)((input2 >> 7) & 0b11111);
                dest[28] = (int)((input2 >> 12) & 0b11111);
                dest[29] = (int)((input2 >> 17) & 0b11111);
                dest[30] = (int)((input2 >> 22) & 0b11111);
                dest[31] = (int)((input2 >> 27) & 0b11111);
                dest[32] = (int)((input2 >> 32) & 0b11111);
                dest[33] = (int)((input2 >> 37) & 0b11111);
                dest[34] = (int)((input2 >> 42) & 0b11111);
                dest[35] = (int)((input2 >> 47) & 0b11111);
                dest[36] = (int)((input2 >> 52) & 0b11111);
                dest[37] = (int)((input2 >> 57) & 0b11111);
                // Stream bit 190 is input2 bit 62. Two bits come from input2 and three from input3
                // shifted up by 2.
                dest[38] = (int)(((input2 >> 62) | (input3 << 2)) & 0b11111);
                dest[39] = (int)((input3 >> 3) & 0b11111);
                dest[40] = (int)((input3 >> 8) & 0b11111);
                dest[41] = (int)((input3 >> 13) & 0b11111);
                dest[42] = (int)((input3 >> 18) & 0b11111);
                dest[43] = (int)((input3 >> 23) & 0b11111);
                dest[44] = (int)((input3 >> 28) & 0b11111);
                dest[45] = (int)((input3 >> 33) & 0b11111);
                dest[46] = (int)((input3 >> 38) & 0b11111);
                dest[47] = (int)((input3 >> 43) & 0b11111);
                dest[48] = (int)((input3 >> 48) & 0b11111);
                dest[49] = (int)((input3 >> 53) & 0b11111);
                dest[50] = (int)((input3 >> 58) & 0b11111);
                // Only input3's top bit (stream bit 255) belongs to dest[51]. Its other 4 bits are
                // input4 bits 0..3, so dest[52] begins at input4 bit 4.
                dest[51] = (int)(((input3 >> 63) | (input4 << 1)) & 0b11111);
                dest[52] = (int)((input4 >> 4) & 0b11111);
                dest[53] = (int)((input4 >> 9) & 0b11111);
                dest[54] = (int)((input4 >> 14) & 0b11111);
                dest[55] = (int)((input4 >> 19) & 0b11111);
                dest[56] = (int)((input4 >> 24) & 0b11111);
                dest[57] = (int)((input4 >> 29) & 0b11111);
                dest[58] = (int)((input4 >> 34) & 0b11111);
                dest[59] = (int)((input4 >> 39) & 0b11111);
                dest[60] = (int)((input4 >> 44) & 0b11111);
                dest[61] = (int)((input4 >> 49) & 0b11111);
                dest[62] = (int)((input4 >> 54) & 0b11111);
                // The last value ends exactly at input4 bit 63 (59 + 5 = 64). So 320 bits, or 5
                // words, hold the 64 values with no padding.
                dest[63] = (int)((input4 >> 59) & 0b11111);

                // Pointer arithmetic scales by element size, so this moves src past the batch's 5
                // ulongs (40 bytes) to the next batch's first word.
                src += 5;
                // dest moves 64 ints, so after the loop the buffer holds numBatches × 64
                // consecutive values in packing order.
                dest += 64;
            }
        }

        /// <summary>
        /// Same scheme for six-bit values: 6 words per batch, outputs in 0..63. Because 32 × 6 =
        /// 192 bits is exactly three words, the layout repeats after dest[31]. Values 32..63 read
        /// input3..input5 with the same shifts and straddles that values 0..31 use on
        /// input0..input2.
        /// </summary>
        private unsafe static void Unpack64Integers_6b(int numBatches, ulong* src, int* dest)
        {
            // One batch per iteration. src and dest are advanced at the end of the body, so the
            // indices inside always start from 0.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // Six words are read once into locals, because each is shared by up to 11
                // extractions.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];

                // Offsets step by 6. dest[9] at bit 54 is the last value wholly inside input0,
                // since a value at 60 would need bits up to 65.
                dest[0] = (int)((input0 >> 0) & 0b111111);
                dest[1] = (int)((input0 >> 6) & 0b111111);
                dest[2] = (int)((input0 >> 12) & 0b111111);
                dest[3] = (int)((input0 >> 18) & 0b111111);
                dest[4] = (int)((input0 >> 24) & 0b111111);
                dest[5] = (int)((input0 >> 30) & 0b111111);
                dest[6] = (int)((input0 >> 36) & 0b111111);
                dest[7] = (int)((input0 >> 42) & 0b111111);
                dest[8] = (int)((input0 >> 48) & 0b111111);
                dest[9] = (int)((input0 >> 54) & 0b111111);
                // dest[10] takes input0 bits 60..63 plus input1 bits 0..1, shifted up by 4 to
                // positions 4..5. That is why dest[11] resumes at input1 >> 2.
                dest[10] = (int)(((input0 >> 60) | (input1 << 4)) & 0b111111);
                dest[11] = (int)((input1 >> 2) & 0b111111);
                dest[12] = (int)((input1 >> 8) & 0b111111);
                dest[13] = (int)((input1 >> 14) & 0b111111);
                dest[14] = (int)((input1 >> 20) & 0b111111);
                dest[15] = (int)((input1 >> 26) & 0b111111);
                dest[16] = (int)((input1 >> 32) & 0b111111);
                dest[17] = (int)((input1 >> 38) & 0b111111);
                dest[18] = (int)((input1 >> 44) & 0b111111);
                dest[19] = (int)((input1 >> 50) & 0b111111);
                dest[20] = (int)((input1 >> 56) & 0b111111);
                // Stream bits 126..131 are 2 bits from the top of input1 and 4 from the bottom of
                // input2, which puts dest[22] at input2 >> 4.
                dest[21] = (int)(((input1 >> 62) | (input2 << 2)) & 0b111111);
                dest[22] = (int)((input2 >> 4) & 0b111111);
                dest[23] = (int)((input2 >> 10) & 0b111111);
                dest[24] = (int)((input2 >> 16) & 0b111111);
                dest[25] = (int)((input2 >> 22) & 0b111111);
                dest[26] = (int)((input2 >> 28) & 0b111111);
                dest[27] = (int)((input2 >> 34) & 0b111111);
                dest[28] = (int)((input2 >> 40) & 0b111111);
                dest[29] = (int)((input2 >> 46) & 0b111111);
                dest[30] = (int)((input2 >> 52) & 0b111111);
                // dest[31] fills input2 bits 58..63 and ends that word exactly, so no straddle
                // precedes dest[32].
                dest[31] = (int)((input2 >> 58) & 0b111111);
                // input3 starts a fresh 32-value cycle. The shift by 0 leaves the word as is, and
                // only the mask applies.
                dest[32] = (int)((input3 >> 0) & 0b111111);
                dest[33] = (int)((input3 >> 6) & 0b111111);
                dest[34] = (int)((input3 >> 12) & 0b111111);
                dest[35] = (int)((input3 >> 18) & 0b111111);
                dest[36] = (int)((input3 >> 24) & 0b111111);
                dest[37] = (int)((input3 >> 30) & 0b111111);
                dest[38] = (int)((input3 >> 36) & 0b111111);
                dest[39] = (int)((input3 >> 42) & 0b111111);
                dest[40] = (int)((input3 >> 48) & 0b111111);
                dest[41] = (int)((input3 >> 54) & 0b111111);
                // This mirrors dest[10]: 4 bits from input3 and 2 from input4.
                dest[42] = (int)(((input3 >> 60) | (input4 << 4)) & 0b111111);
                dest[43] = (int)((input4 >> 2) & 0b111111);
                dest[44] = (int)((input4 >> 8) & 0b111111);
                dest[45] = (int)((input4 >> 14) & 0b111111);
                dest[46] = (int)((input4 >> 20) & 0b111111);
                dest[47] = (int)((input4 >> 26) & 0b111111);
                dest[48] = (int)((input4 >> 32) & 0b111111);
                dest[49] = (int)((input4 >> 38) & 0b111111);
                dest[50] = (int)((input4 >> 44) & 0b111111);
                dest[51] = (int)((input4 >> 50) & 0b111111);
                dest[52] = (int)((input4 >> 56) & 0b111111);
                // This mirrors dest[21]: input4 bits 62..63 joined with input5 bits 0..3.
                dest[53] = (int)(((input4 >> 62) | (input5 << 2)) & 0b111111);
                dest[54] = (int)((input5 >> 4) & 0b111111);
                dest[55] = (int)((input5 >> 10) & 0b111111);
                dest[56] = (int)((input5 >> 16) & 0b111111);
                dest[57] = (int)((input5 >> 22) & 0b111111);
                dest[58] = (int)((input5 >> 28) & 0b111111);
                dest[59] = (int)((input5 >> 34) & 0b111111);
                dest[60] = (int)((input5 >> 40) & 0b111111);
                dest[61] = (int)((input5 >> 46) & 0b111111);
                dest[62] = (int)((input5 >> 52) & 0b111111);
                // 58 + 6 = 64, so the second cycle also closes on a word boundary, after 384 bits
                // in total.
                dest[63] = (int)((input5 >> 58) & 0b111111);

                // Moves src past the 6 words just consumed (48 bytes).
                src += 6;
                // Moves dest to the slot for the next batch's first value.
                dest += 64;
            }
        }

        /// <summary>
        /// Seven-bit variant: 7 words per batch (448 bits), outputs in 0..127. 7 shares no factor
        /// with 64, so no layout repeats within a batch. Across the six crossings, input0..input5
        /// hand 1, 2, 3, 4, 5 and 6 leftover bits to the value that continues into the next word.
        /// </summary>
        private unsafe static void Unpack64Integers_7b(int numBatches, ulong* src, int* dest)
        {
            // Batches are decoded one after another with no shared carry, since 448 bits ends on a
            // word boundary.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // Seven words are loaded once each before any extraction.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];
                ulong input6 = src[6];

                // Value i starts at stream bit 7i. For example, dest[5] is at bit 35 and dest[8]
                // at bit 56, the last value wholly inside input0.
                dest[0] = (int)((input0 >> 0) & 0b1111111);
                dest[1] = (int)((input0 >> 7) & 0b1111111);
                dest[2] = (int)((input0 >> 14) & 0b1111111);
                dest[3] = (int)((input0 >> 21) & 0b1111111);
                dest[4] = (int)((input0 >> 28) & 0b1111111);
                dest[5] = (int)((input0 >> 35) & 0b1111111);
                dest[6] = (int)((input0 >> 42) & 0b1111111);
                dest[7] = (int)((input0 >> 49) & 0b1111111);
                dest[8] = (int)((input0 >> 56) & 0b1111111);
                // dest[9] starts at stream bit 63, so only input0's top bit is in it. The
                // remaining 6 bits are input1 bits 0..5, which puts dest[10] at input1 >> 6.
                dest[9] = (int)(((input0 >> 63) | (input1 << 1)) & 0b1111111);
                dest[10] = (int)((input1 >> 6) & 0b1111111);
                dest[11] = (int)((input1 >> 13) & 0b1111111);
                dest[12] = (int)((input1 >> 20) & 0b1111111);
                dest[13] = (int)((input1 >> 27) & 0b1111111);
                dest[14] = (int)((input1 >> 34) & 0b1111111);
                dest[15] = (int)((input1 >> 41) & 0b1111111);
                dest[16] = (int)((input1 >> 48) & 0b1111111);
                dest[17] = (int)((input1 >> 55) & 0b1111111);
                // Two bits from input1 (62..63) and five from input2, shifted up by 2. dest[19]
                // therefore starts at input2 >> 5.
                dest[18] = (int)(((input1 >> 62) | (input2 << 2)) & 0b1111111);
                dest[19] = (int)((input2 >> 5) & 0b1111111);
                dest[20] = (int)((input2 >> 12) & 0b1111111);
                dest[21] = (int)((input2 >> 19) & 0b1111111);
                dest[22] = (int)((input2 >> 26) & 0b1111111);
                dest[23] = (int)((input2 >> 33) & 0b1111111);
                dest[24] = (int)((input2 >> 40) & 0b1111111);
                dest[25] = (int)((input2 >> 47) & 0b1111111);
                dest[26] = (int)((input2 >> 54) & 0b1111111);
                // Three bits from input2 and four from input3, which leads to dest[28] at input3
                // >> 4.
                dest[27] = (int)(((input2 >> 61) | (input3 << 3)) & 0b1111111);
                dest[28] = (int)((input3 >> 4) & 0b1111111);
                dest[29] = (int)((input3 >> 11) & 0b1111111);
                dest[30] = (int)((input3 >> 18) & 0b1111111);
                dest[31] = (int)((input3 >> 25) & 0b1111111);
                dest[32] = (int)((input3 >> 32) & 0b1111111);
                dest[33] = (int)((input3 >> 39) & 0b1111111);
                dest[34] = (int)((input3 >> 46) & 0b1111111);
                dest[35] = (int)((input3 >> 53) & 0b1111111);
                // Four bits from input3 (60..63) and three from input4.
                dest[36] = (int)(((input3 >> 60) | (input4 << 4)) & 0b1111111);
                dest[37] = (int)((input4 >> 3) & 0b1111111);
                dest[38] = (int)((input4 >> 10) & 0b1111111);
                dest[39] = (int)((input4 >> 17) & 0b1111111);
                dest[40] = (int)((input4 >> 24) & 0b1111111);
                dest[41] = (int)((input4 >> 31) & 0b1111111);
                dest[42] = (int)((input4 >> 38) & 0b1111111);
                dest[43] = (int)((input4 >> 45) & 0b1111111);
                dest[44] = (int)((input4 >> 52) & 0b1111111);
                // Five bits from input4 (59..63) and two from input5, so dest[46] starts at input5
                // >> 2.
                dest[45] = (int)(((input4 >> 59) | (input5 << 5)) & 0b1111111);
                dest[46] = (int)((input5 >> 2) & 0b1111111);
                dest[47] = (int)((input5 >> 9) & 0b1111111);
                dest[48] = (int)((input5 >> 16) & 0b1111111);
                dest[49] = (int)((input5 >> 23) & 0b1111111);
                dest[50] = (int)((input5 >> 30) & 0b1111111);
                dest[51] = (int)((input5 >> 37) & 0b1111111);
                dest[52] = (int)((input5 >> 44) & 0b1111111);
                dest[53] = (int)((input5 >> 51) & 0b1111111);
                // dest[54] starts at stream bit 378, which is input5 bit 58. Six bits come from
                // input5 and one from input6, so dest[55] is input6 >> 1.
                dest[54] = (int)(((input5 >> 58) | (input6 << 6)) & 0b1111111);
                dest[55] = (int)((input6 >> 1) & 0b1111111);
                dest[56] = (int)((input6 >> 8) & 0b1111111);
                dest[57] = (int)((input6 >> 15) & 0b1111111);
                dest[58] = (int)((input6 >> 22) & 0b1111111);
                dest[59] = (int)((input6 >> 29) & 0b1111111);
                dest[60] = (int)((input6 >> 36) & 0b1111111);
                dest[61] = (int)((input6 >> 43) & 0b1111111);
                dest[62] = (int)((input6 >> 50) & 0b1111111);
                // 57 + 7 = 64, so the final value uses input6 through its top bit.
                dest[63] = (int)((input6 >> 57) & 0b1111111);

                // Advances past the 7 words of this batch.
                src += 7;
                // 64 outputs were written, so dest moves by 64 ints.
                dest += 64;
            }
        }

        /// <summary>
        /// Byte-width variant: 8 words per batch, eight values per word, outputs in 0..255. No
        /// value crosses a word boundary, so no OR step is needed. Value i is byte i mod 8 of word
        /// i div 8, counted from the least significant end of the ulong value, which does not
        /// depend on how that value sits in memory.
        /// </summary>
        private unsafe static void Unpack64Integers_8b(int numBatches, ulong* src, int* dest)
        {
            // Each pass consumes 8 words and yields 64 values.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // Each word is read once and then split into its eight bytes.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];
                ulong input6 = src[6];
                ulong input7 = src[7];

                // Shift 8k with mask 0xFF selects byte k. For example, dest[13] is input1 >> 40,
                // byte 5 of the second word.
                dest[0] = (int)((input0 >> 0) & 0b11111111);
                dest[1] = (int)((input0 >> 8) & 0b11111111);
                dest[2] = (int)((input0 >> 16) & 0b11111111);
                dest[3] = (int)((input0 >> 24) & 0b11111111);
                dest[4] = (int)((input0 >> 32) & 0b11111111);
                dest[5] = (int)((input0 >> 40) & 0b11111111);
                dest[6] = (int)((input0 >> 48) & 0b11111111);
                dest[7] = (int)((input0 >> 56) & 0b11111111);
                // Because 64 is a multiple of 8, each new word starts a new value at shift 0.
                dest[8] = (int)((input1 >> 0) & 0b11111111);
                dest[9] = (int)((input1 >> 8) & 0b11111111);
                dest[10] = (int)((input1 >> 16) & 0b11111111);
                dest[11] = (int)((input1 >> 24) & 0b11111111);
                dest[12] = (int)((input1 >> 32) & 0b11111111);
                dest[13] = (int)((input1 >> 40) & 0b11111111);
                dest[14] = (int)((input1 >> 48) & 0b11111111);
                dest[15] = (int)((input1 >> 56) & 0b11111111);
                dest[16] = (int)((input2 >> 0) & 0b11111111);
                dest[17] = (int)((input2 >> 8) & 0b11111111);
                dest[18] = (int)((input2 >> 16) & 0b11111111);
                dest[19] = (int)((input2 >> 24) & 0b11111111);
                dest[20] = (int)((input2 >> 32) & 0b11111111);
                dest[21] = (int)((input2 >> 40) & 0b11111111);
                dest[22] = (int)((input2 >> 48) & 0b11111111);
                dest[23] = (int)((input2 >> 56) & 0b11111111);
                dest[24] = (int)((input3 >> 0) & 0b11111111);
                dest[25] = (int)((input3 >> 8) & 0b11111111);
                dest[26] = (int)((input3 >> 16) & 0b11111111);
                dest[27] = (int)((input3 >> 24) & 0b11111111);
                dest[28] = (int)((input3 >> 32) & 0b11111111);
                dest[29] = (int)((input3 >> 40) & 0b11111111);
                dest[30] = (int)((input3 >> 48) & 0b11111111);
                dest[31] = (int)((input3 >> 56) & 0b11111111);
                dest[32] = (int)((input4 >> 0) & 0b11111111);
                dest[33] = (int)((input4 >> 8) & 0b11111111);
                dest[34] = (int)((input4 >> 16) & 0b11111111);
                dest[35] = (int)((input4 >> 24) & 0b11111111);
                dest[36] = (int)((input4 >> 32) & 0b11111111);
                dest[37] = (int)((input4 >> 40) & 0b11111111);
                dest[38] = (int)((input4 >> 48) & 0b11111111);
                dest[39] = (int)((input4 >> 56) & 0b11111111);
                dest[40] = (int)((input5 >> 0) & 0b11111111);
                dest[41] = (int)((input5 >> 8) & 0b11111111);
                dest[42] = (int)((input5 >> 16) & 0b11111111);
                dest[43] = (int)((input5 >> 24) & 0b11111111);
                dest[44] = (int)((input5 >> 32) & 0b11111111);
                dest[45] = (int)((input5 >> 40) & 0b11111111);
                dest[46] = (int)((input5 >> 48) & 0b11111111);
                dest[47] = (int)((input5 >> 56) & 0b11111111);
                dest[48] = (int)((input6 >> 0) & 0b11111111);
                dest[49] = (int)((input6 >> 8) & 0b11111111);
                dest[50] = (int)((input6 >> 16) & 0b11111111);
                dest[51] = (int)((input6 >> 24) & 0b11111111);
                dest[52] = (int)((input6 >> 32) & 0b11111111);
                dest[53] = (int)((input6 >> 40) & 0b11111111);
                dest[54] = (int)((input6 >> 48) & 0b11111111);
                dest[55] = (int)((input6 >> 56) & 0b11111111);
                dest[56] = (int)((input7 >> 0) & 0b11111111);
                dest[57] = (int)((input7 >> 8) & 0b11111111);
                dest[58] = (int)((input7 >> 16) & 0b11111111);
                dest[59] = (int)((input7 >> 24) & 0b11111111);
                dest[60] = (int)((input7 >> 32) & 0b11111111);
                dest[61] = (int)((input7 >> 40) & 0b11111111);
                dest[62] = (int)((input7 >> 48) & 0b11111111);
                // A shift of 56 already leaves only 8 bits, so the mask changes nothing here.
                dest[63] = (int)((input7 >> 56) & 0b11111111);

                // Moves src past the 8 words (64 bytes) of this batch.
                src += 8;
                // Moves dest past the batch's 64 outputs.
                dest += 64;
            }
        }

        /// <summary>
        /// Nine-bit variant: 9 words per batch (576 bits), outputs in 0..511. Every adjacent word
        /// pair has one crossing value, and input0..input7 contribute 1 through 8 bits respectively
        /// to it.
        /// </summary>
        private unsafe static void Unpack64Integers_9b(int numBatches, ulong* src, int* dest)
        {
            // Each iteration handles a self-contained 576-bit batch.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // The nine words are read into locals once and reused by the extractions below.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];
                ulong input6 = src[6];
                ulong input7 = src[7];
                ulong input8 = src[8];

                // Value i starts at stream bit 9i. dest[6] at bit 54 is the last value wholly
                // inside input0 (54 + 9 = 63).
                dest[0] = (int)((input0 >> 0) & 0b111111111);
                dest[1] = (int)((input0 >> 9) & 0b111111111);
                dest[2] = (int)((input0 >> 18) & 0b111111111);
                dest[3] = (int)((input0 >> 27) & 0b111111111);
                dest[4] = (int)((input0 >> 36) & 0b111111111);
                dest[5] = (int)((input0 >> 45) & 0b111111111);
                dest[6] = (int)((input0 >> 54) & 0b111111111);
                // Stream bit 63 gives 1 bit from input0 and 8 from input1 (input1 << 1), so
                // dest[8] begins at input1 bit 8.
                dest[7] = (int)(((input0 >> 63) | (input1 << 1)) & 0b111111111);
                dest[8] = (int)((input1 >> 8) & 0b111111111);
                dest[9] = (int)((input1 >> 17) & 0b111111111);
                dest[10] = (int)((input1 >> 26) & 0b111111111);
                dest[11] = (int)((input1 >> 35) & 0b111111111);
                dest[12] = (int)((input1 >> 44) & 0b111111111);
                dest[13] = (int)((input1 >> 53) & 0b111111111);
                // Two bits from input1 and seven from input2, which puts dest[15] at input2 >> 7.
                dest[14] = (int)(((input1 >> 62) | (input2 << 2)) & 0b111111111);
                dest[15] = (int)((input2 >> 7) & 0b111111111);
                dest[16] = (int)((input2 >> 16) & 0b111111111);
                dest[17] = (int)((input2 >> 25) & 0b111111111);
                dest[18] = (int)((input2 >> 34) & 0b111111111);
                dest[19] = (int)((input2 >> 43) & 0b111111111);
                dest[20] = (int)((input2 >> 52) & 0b111111111);
                dest[21] = (int)(((input2 >> 61) | (input3 << 3)) & 0b111111111);
                dest[22] = (int)((input3 >> 6) & 0b111111111);
                dest[23] = (int)((input3 >> 15) & 0b111111111);
                dest[24] = (int)((input3 >> 24) & 0b111111111);
                dest[25] = (int)((input3 >> 33) & 0b111111111);
                dest[26] = (int)((input3 >> 42) & 0b111111111);
                dest[27] = (int)((input3 >> 51) & 0b111111111);
                // Four bits from input3 (60..63) and five from input4, so dest[29] is input4 >> 5.
                dest[28] = (int)(((input3 >> 60) | (input4 << 4)) & 0b111111111);
                dest[29] = (int)((input4 >> 5) & 0b111111111);
                dest[30] = (int)((input4 >> 14) & 0b111111111);
                dest[31] = (int)((input4 >> 23) & 0b111111111);
                dest[32] = (int)((input4 >> 32) & 0b111111111);
                dest[33] = (int)((input4 >> 41) & 0b111111111);
                dest[34] = (int)((input4 >> 50) & 0b111111111);
                dest[35] = (int)(((input4 >> 59) | (input5 << 5)) & 0b111111111);
                dest[36] = (int)((input5 >> 4) & 0b111111111);
                dest[37] = (int)((input5 >> 13) & 0b111111111);
                dest[38] = (int)((input5 >> 22) & 0b111111111);
                dest[39] = (int)((input5 >> 31) & 0b111111111);
                dest[40] = (int)((input5 >> 40) & 0b111111111);
                dest[41] = (int)((input5 >> 49) & 0b111111111);
                // Six bits from input5 and three from input6, which leads to dest[43] at input6 >>
                // 3.
                dest[42] = (int)(((input5 >> 58) | (input6 << 6)) & 0b111111111);
                dest[43] = (int)((input6 >> 3) & 0b111111111);
                dest[44] = (int)((input6 >> 12) & 0b111111111);
                dest[45] = (int)((input6 >> 21) & 0b111111111);
                dest[46] = (int)((input6 >> 30) & 0b111111111);
                dest[47] = (int)((input6 >> 39) & 0b111111111);
                dest[48] = (int)((input6 >> 48) & 0b111111111);
                dest[49] = (int)(((input6 >> 57) | (input7 << 7)) & 0b111111111);
                dest[50] = (int)((input7 >> 2) & 0b111111111);
                dest[51] = (int)((input7 >> 11) & 0b111111111);
                dest[52] = (int)((input7 >> 20) & 0b111111111);
                dest[53] = (int)((input7 >> 29) & 0b111111111);
                dest[54] = (int)((input7 >> 38) & 0b111111111);
                dest[55] = (int)((input7 >> 47) & 0b111111111);
                // Stream bit 504 is input7 bit 56. Eight bits come from input7 and one from
                // input8, so dest[57] is input8 >> 1.
                dest[56] = (int)(((input7 >> 56) | (input8 << 8)) & 0b111111111);
                dest[57] = (int)((input8 >> 1) & 0b111111111);
                dest[58] = (int)((input8 >> 10) & 0b111111111);
                dest[59] = (int)((input8 >> 19) & 0b111111111);
                dest[60] = (int)((input8 >> 28) & 0b111111111);
                dest[61] = (int)((input8 >> 37) & 0b111111111);
                dest[62] = (int)((input8 >> 46) & 0b111111111);
                // input8 >> 55 leaves exactly 9 bits (55 + 9 = 64), closing the batch on a word
                // boundary.
                dest[63] = (int)((input8 >> 55) & 0b111111111);

                // Advances past the 9 words just decoded.
                src += 9;
                // Advances past the 64 values just written.
                dest += 64;
            }
        }

        /// <summary>
        /// Ten-bit variant: 10 words per batch, outputs in 0..1023. 32 × 10 = 320 bits is exactly 5
        /// words, so dest[32..63] repeat the shift pattern of dest[0..31] over input5..input9.
        /// </summary>
        private unsafe static void Unpack64Integers_10b(int numBatches, ulong* src, int* dest)
        {
            // One 640-bit batch per iteration.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // Ten words are read once each before extraction.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];
                ulong input6 = src[6];
                ulong input7 = src[7];
                ulong input8 = src[8];
                ulong input9 = src[9];

                // Value i starts at stream bit 10i. Six values fit wholly in input0, the last at
                // bit 50.
                dest[0] = (int)((input0 >> 0) & 0b1111111111);
                dest[1] = (int)((input0 >> 10) & 0b1111111111);
                dest[2] = (int)((input0 >> 20) & 0b1111111111);
                dest[3] = (int)((input0 >> 30) & 0b1111111111);
                dest[4] = (int)((input0 >> 40) & 0b1111111111);
                dest[5] = (int)((input0 >> 50) & 0b1111111111);
                // dest[6] spans stream bits 60..69: 4 bits from input0 and 6 from input1, placed
                // at positions 4..9 by << 4. So dest[7] starts at input1 >> 6.
                dest[6] = (int)(((input0 >> 60) | (input1 << 4)) & 0b1111111111);
                dest[7] = (int)((input1 >> 6) & 0b1111111111);
                dest[8] = (int)((input1 >> 16) & 0b1111111111);
                dest[9] = (int)((input1 >> 26) & 0b1111111111);
                dest[10] = (int)((input1 >> 36) & 0b1111111111);
                dest[11] = (int)((input1 >> 46) & 0b1111111111);
                // Stream bits 120..129 take 8 bits from input1 bits 56..63 and 2 from input2,
                // hence dest[13] at input2 >> 2.
                dest[12] = (int)(((input1 >> 56) | (input2 << 8)) & 0b1111111111);
                dest[13] = (int)((input2 >> 2) & 0b1111111111);
                dest[14] = (int)((input2 >> 12) & 0b1111111111);
                dest[15] = (int)((input2 >> 22) & 0b1111111111);
                dest[16] = (int)((input2 >> 32) & 0b1111111111);
                dest[17] = (int)((input2 >> 42) & 0b1111111111);
                dest[18] = (int)((input2 >> 52) & 0b1111111111);
                // Only bits 62 and 63 remain in input2, so 8 come from input3 and dest[20] starts
                // at input3 >> 8.
                dest[19] = (int)(((input2 >> 62) | (input3 << 2)) & 0b1111111111);
                dest[20] = (int)((input3 >> 8) & 0b1111111111);
                dest[21] = (int)((input3 >> 18) & 0b1111111111);
                dest[22] = (int)((input3 >> 28) & 0b1111111111);
                dest[23] = (int)((input3 >> 38) & 0b1111111111);
                dest[24] = (int)((input3 >> 48) & 0b1111111111);
                // Six bits from input3 (58..63) and four from input4, which leads to dest[26] at
                // input4 >> 4.
                dest[25] = (int)(((input3 >> 58) | (input4 << 6)) & 0b1111111111);
                dest[26] = (int)((input4 >> 4) & 0b1111111111);
                dest[27] = (int)((input4 >> 14) & 0b1111111111);
                dest[28] = (int)((input4 >> 24) & 0b1111111111);
                dest[29] = (int)((input4 >> 34) & 0b1111111111);
                dest[30] = (int)((input4 >> 44) & 0b1111111111);
                // dest[31] ends at input4 bit 63 (54 + 10 = 64), completing the first 32-value
                // cycle.
                dest[31] = (int)((input4 >> 54) & 0b1111111111);
                // A fresh cycle starts here. The offsets and straddles below match those of
                // dest[0..31], shifted five words later.
                dest[32] = (int)((input5 >> 0) & 0b1111111111);
                dest[33] = (int)((input5 >> 10) & 0b1111111111);
                dest[34] = (int)((input5 >> 20) & 0b1111111111);
                dest[35] = (int)((input5 >> 30) & 0b1111111111);
                dest[36] = (int)((input5 >> 40) & 0b1111111111);
                dest[37] = (int)((input5 >> 50) & 0b1111111111);
                dest[38] = (int)(((input5 >> 60) | (input6 << 4)) & 0b1111111111);
                dest[39] = (int)((input6 >> 6) & 0b1111111111);
                dest[40] = (int)((input6 >> 16) & 0b1111111111);
                dest[41] = (int)((input6 >> 26) & 0b1111111111);
                dest[42] = (int)((input6 >> 36) & 0b1111111111);
                dest[43] = (int)((input6 >> 46) & 0b1111111111);
                // This mirrors dest[12]: 8 bits from input6 and 2 from input7.
                dest[44] = (int)(((input6 >> 56) | (input7 << 8)) & 0b1111111111);
                dest[45] = (int)((input7 >> 2) & 0b1111111111);
                dest[46] = (int)((input7 >> 12) & 0b1111111111);
                dest[47] = (int)((input7 >> 22) & 0b1111111111);
                dest[48] = (int)((input7 >> 32) & 0b1111111111);
                dest[49] = (int)((input7 >> 42) & 0b1111111111);
                dest[50] = (int)((input7 >> 52) & 0b1111111111);
                dest[51] = (int)(((input7 >> 62) | (input8 << 2)) & 0b1111111111);
                dest[52] = (int)((input8 >> 8) & 0b1111111111);
                dest[53] = (int)((input8 >> 18) & 0b1111111111);
                dest[54] = (int)((input8 >> 28) & 0b1111111111);
                dest[55] = (int)((input8 >> 38) & 0b1111111111);
                dest[56] = (int)((input8 >> 48) & 0b1111111111);
                // This mirrors dest[25]: 6 bits from input8 and 4 from input9.
                dest[57] = (int)(((input8 >> 58) | (input9 << 6)) & 0b1111111111);
                dest[58] = (int)((input9 >> 4) & 0b1111111111);
                dest[59] = (int)((input9 >> 14) & 0b1111111111);
                dest[60] = (int)((input9 >> 24) & 0b1111111111);
                dest[61] = (int)((input9 >> 34) & 0b1111111111);
                dest[62] = (int)((input9 >> 44) & 0b1111111111);
                // 54 + 10 = 64, so the batch ends at input9's top bit.
                dest[63] = (int)((input9 >> 54) & 0b1111111111);

                // Advances past the 10 words of this batch.
                src += 10;
                // Advances past the batch's 64 outputs.
                dest += 64;
            }
        }

        /// <summary>
        /// Eleven-bit variant: 11 words per batch (704 bits), outputs in 0..2047. A crossing value
        /// can take up to 10 bits from the earlier word. Across the batch, the left shift on the
        /// following word runs through 9, 7, 5, 3, 1, 10, 8, 6, 4, 2.
        /// </summary>
        private unsafe static void Unpack64Integers_11b(int numBatches, ulong* src, int* dest)
        {
            // Batches are independent, since 704 bits is a whole number of words.
            for(int batch = 0;batch < numBatches;batch++)
            {
                // All 11 words are read up front. Every word except input10 holds a value that
                // spills into the next word.
                ulong input0 = *src;
                ulong input1 = src[1];
                ulong input2 = src[2];
                ulong input3 = src[3];
                ulong input4 = src[4];
                ulong input5 = src[5];
                ulong input6 = src[6];
                ulong input7 = src[7];
                ulong input8 = src[8];
                ulong input9 = src[9];
                ulong input10 = src[10];

                // Value i starts at stream bit 11i. Only five values fit wholly in input0, the
                // last at bit 44.
                dest[0] = (int)((input0 >> 0) & 0b11111111111);
                dest[1] = (int)((input0 >> 11) & 0b11111111111);
                dest[2] = (int)((input0 >> 22) & 0b11111111111);
                dest[3] = (int)((input0 >> 33) & 0b11111111111);
                dest[4] = (int)((input0 >> 44) & 0b11111111111);
                // dest[5] starts at stream bit 55. It takes 9 bits from input0 (55..63) and 2 from
                // input1, placed at positions 9..10 by << 9, so dest[6] is input1 >> 2.
                dest[5] = (int)(((input0 >> 55) | (input1 << 9)) & 0b11111111111);
                dest[6] = (int)((input1 >> 2) & 0b11111111111);
                dest[7] = (int)((input1 >> 13) & 0b11111111111);
                dest[8] = (int)((input1 >> 24) & 0b11111111111);
                dest[9] = (int)((input1 >> 35) & 0b11111111111);
                dest[10] = (int)((input1 >> 46) & 0b11111111111);
                // Seven bits from input1 (57..63) and four from input2, which puts dest[12] at
                // input2 >> 4.
                dest[11] = (int)(((input1 >> 57) | (input2 << 7)) & 0b11111111111);
                dest[12] = (int)((input2 >> 4) & 0b11111111111);
                dest[13] = (int)((input2 >> 15) & 0b11111111111);
                dest[14] = (int)((input2 >> 26) & 0b11111111111);
                dest[15] = (int)((input2 >> 37) & 0b11111111111);
                dest[16] = (int)((input2 >> 48) & 0b11111111111);
                // Five bits from input2 and six from input3, so dest[18] is input3 >> 6.
                dest[17] = (int)(((input2 >> 59) | (input3 << 5)) & 0b11111111111);
                dest[18] = (int)((input3 >> 6) & 0b11111111111);
                dest[19] = (int)((input3 >> 17) & 0b11111111111);
                dest[20] = (int)((input3 >> 28) & 0b11111111111);
                dest[21] = (int)((input3 >> 39) & 0b11111111111);
                dest[22] = (int)((input3 >> 50) & 0b11111111111);
                // Three bits from input3 and eight from input4, which leads to dest[24] at input4
                // >> 8.
                dest[23] = (int)(((input3 >> 61) | (input4 << 3)) & 0b11111111111);
                dest[24] = (int)((input4 >> 8) & 0b11111111111);
                dest[25] = (int)((input4 >> 19) & 0b11111111111);
                dest[26] = (int)((input4 >> 30) & 0b11111111111);
                dest[27] = (int)((input4 >> 41) & 0b11111111111);
                dest[28] = (int)((input4 >> 52) & 0b11111111111);
                // Stream bit 319 is input4 bit 63. It gives 1 bit from input4 and 10 from input5,
                // so dest[30] starts at input5 >> 10.
                dest[29] = (int)(((input4 >> 63) | (input5 << 1)) & 0b11111111111);
                dest[30] = (int)((input5 >> 10) & 0b11111111111);
                dest[31] = (int)((input5 >> 21) & 0b11111111111);
                dest[32] = (int)((input5 >> 32) & 0b11111111111);
                dest[33] = (int)((input5 >> 43) & 0b11111111111);
                // input5 has 10 bits left (54..63), and input6 supplies only its bit 0, so
                // dest[35] is input6 >> 1.
                dest[34] = (int)(((input5 >> 54) | (input6 << 10)) & 0b11111111111);
                dest[35] = (int)((input6 >> 1) & 0b11111111111);
                dest[36] = (int)((input6 >> 12) & 0b11111111111);
                dest[37] = (int)((input6 >> 23) & 0b11111111111);
                dest[38] = (int)((input6 >> 34) & 0b11111111111);
                dest[39] = (int)((input6 >> 45) & 0b11111111111);
                // Eight bits from input6 and three from input7, which leads to dest[41] at input7
                // >> 3.
                dest[40] = (int)(((input6 >> 56) | (input7 << 8)) & 0b11111111111);
                dest[41] = (int)((input7 >> 3) & 0b11111111111);
                dest[42] = (int)((input7 >> 14) & 0b11111111111);
                dest[43] = (int)((input7 >> 25) & 0b11111111111);
                dest[44] = (int)((input7 >> 36) & 0b11111111111);
                dest[45] = (int)((input7 >> 47) & 0b11111111111);
                // Six bits from input7 and five from input8, so dest[47] starts at input8 >> 5.
                dest[46] = (int)(((input7 >> 58) | (input8 << 6)) & 0b11111111111);
                dest[47] = (int)((input8 >> 5) & 0b11111111111);
                dest[48] = (int)((input8 >> 16) & 0b11111111111);
                dest[49] = (int)((input8 >> 27) & 0b11111111111);
                dest[50] = (int)((input8 >> 38) & 0b11111111111);
                dest[51] = (int)((input8 >> 49) & 0b11111111111);
                // Four bits from input8 and seven from input9, which puts dest[53] at input9 >> 7.
                dest[52] = (int)(((input8 >> 60) | (input9 << 4)) & 0b11111111111);
                dest[53] = (int)((input9 >> 7) & 0b11111111111);
                dest[54] = (int)((input9 >> 18) & 0b11111111111);
                dest[55] = (int)((input9 >> 29) & 0b11111111111);
                dest[56] = (int)((input9 >> 40) & 0b11111111111);
                dest[57] = (int)((input9 >> 51) & 0b11111111111);
                // Stream bit 638 is input9 bit 62. It gives 2 bits plus 9 from input10, so
                // dest[59] starts at input10 >> 9.
                dest[58] = (int)(((input9 >> 62) | (input10 << 2)) & 0b11111111111);
                dest[59] = (int)((input10 >> 9) & 0b11111111111);
                dest[60] = (int)((input10 >> 20) & 0b11111111111);
                dest[61] = (int)((input10 >> 31) & 0b11111111111);
                dest[62] = (int)((input10 >> 42) & 0b11111111111);
                // 53 + 11 = 64, so the last value ends on the final word's top bit.
                dest[63] = (int)((input10 >> 53) & 0b11111111111);

                // Advances past the 11 words (88 bytes) just consumed.
                src += 11;
                // Advances past the batch's 64 outputs.
                dest += 64;
            }
        }
    }
}
