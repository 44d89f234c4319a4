/*
 * Decodes bit-packed streams of unsigned integers 18 to 23 bits wide into 32-bit ints, with one
 * private method per width. Each method walks numBatches blocks. A block is exactly b consecutive
 * ulong words holding 64 values of b bits, because 64 × b bits fill b words with no padding.
 * Values are laid out low bit first: value i starts at block bit i × b, which is in word i × b /
 * 64 at bit i × b mod 64. A value that crosses a word boundary is rebuilt from the top of one word
 * and the bottom of the next. Nothing here checks buffer lengths; the caller supplies both
 * pointers and the batch count.
 */
namespace Morph.DataServices.Aux
{
    public static partial class Bitpacker
    {
        /// <summary>
        /// Unpacks numBatches blocks of 64 values, 18 bits each, from 18 words per block into dest.
        /// src must point at numBatches × 18 readable ulongs and dest at numBatches × 64 writable
        /// ints. A count of zero or less runs no iteration and touches neither buffer. Each output
        /// lies in 0..262143 (2^18 − 1), so it is never negative as an int.
        /// </summary>
        private static unsafe void Unpack64Integers_18b(int numBatches, ulong* src, int* dest)
        {
            // Each pass decodes one self-contained block. Nothing carries between passes except
            // the two advancing pointers.
            for (int index = 0; index < numBatches; ++index)
            {
                // All 18 words of the block are loaded into locals, in the platform's native byte
                // order, before any output is written. Word k holds block bits 64k through 64k +
                // 63.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                // val17 is the last word of the block: 18 words × 64 bits = 1152 bits = 64 values
                // × 18 bits.
                ulong val17 = *((ulong*)src + 17);
                *dest = (int)(val & 262143UL);
                // A value that lies wholly inside one word is a right shift by its bit offset plus
                // a mask of the low 18 bits: value 1 starts at bit 18, and value 2 at bit 36.
                dest[1] = (int)(val >> 18 & 262143UL);
                dest[2] = (int)(val >> 36 & 262143UL);
                // Value 3 starts at bit 54, so only 10 of its bits are in val. val >> 54 gives
                // those 10 bits as bits 0..9, val1 << 10 lifts the low 8 bits of val1 to bits
                // 10..17, and the mask drops everything above bit 17. The OR is done in ulong and
                // cast to long before masking; because the mask is positive, the result is the
                // same.
                dest[3] = (int)((long)(val >> 54 | val1 << 10) & 262143L);
                // val1 lost its low 8 bits to value 3, so its own values start at bit 8, with
                // offsets 8, 26 and 44.
                dest[4] = (int)(val1 >> 8 & 262143UL);
                dest[5] = (int)(val1 >> 26 & 262143UL);
                dest[6] = (int)(val1 >> 44 & 262143UL);
                // Only 2 bits of val1 remain at offset 62, so value 7 takes its other 16 bits from
                // val2. Each value advances the offset by 18 mod 64, which is why the straddling
                // positions are irregular.
                dest[7] = (int)((long)(val1 >> 62 | val2 << 2) & 262143L);
                dest[8] = (int)(val2 >> 16 & 262143UL);
                dest[9] = (int)(val2 >> 34 & 262143UL);
                // Value 10 starts at bit 180 = 2 × 64 + 52: 12 bits come from val2 and 6 from
                // val3, so val3's own values begin at bit 6.
                dest[10] = (int)((long)(val2 >> 52 | val3 << 12) & 262143L);
                dest[11] = (int)(val3 >> 6 & 262143UL);
                dest[12] = (int)(val3 >> 24 & 262143UL);
                dest[13] = (int)(val3 >> 42 & 262143UL);
                dest[14] = (int)((long)(val3 >> 60 | val4 << 4) & 262143L);
                dest[15] = (int)(val4 >> 14 & 262143UL);
                dest[16] = (int)(val4 >> 32 & 262143UL);
                dest[17] = (int)((long)(val4 >> 50 | val5 << 14) & 262143L);
                dest[18] = (int)(val5 >> 4 & 262143UL);
                dest[19] = (int)(val5 >> 22 & 262143UL);
                dest[20] = (int)(val5 >> 40 & 262143UL);
                dest[21] = (int)((long)(val5 >> 58 | val6 << 6) & 262143L);
                dest[22] = (int)(val6 >> 12 & 262143UL);
                dest[23] = (int)(val6 >> 30 & 262143UL);
                dest[24] = (int)((long)(val6 >> 48 | val7 << 16) & 262143L);
                dest[25] = (int)(val7 >> 2 & 262143UL);
                dest[26] = (int)(val7 >> 20 & 262143UL);
                dest[27] = (int)(val7 >> 38 & 262143UL);
                dest[28] = (int)((long)(val7 >> 56 | val8 << 8) & 262143L);
                dest[29] = (int)(val8 >> 10 & 262143UL);
                dest[30] = (int)(val8 >> 28 & 262143UL);
                dest[31] = (int)(val8 >> 46 & 262143UL);
                // Value 32 starts at bit 32 × 18 = 576 = 9 × 64, the first bit of val9. The second
                // half therefore repeats the first half's shifts, with words 9 to 17 in place of
                // words 0 to 8.
                dest[32] = (int)(val9 & 262143UL);
                dest[33] = (int)(val9 >> 18 & 262143UL);
                dest[34] = (int)(val9 >> 36 & 262143UL);
                dest[35] = (int)((long)(val9 >> 54 | val10 << 10) & 262143L);
                dest[36] = (int)(val10 >> 8 & 262143UL);
                dest[37] = (int)(val10 >> 26 & 262143UL);
                dest[38] = (int)(val10 >> 44 & 262143UL);
                dest[39] = (int)((long)(val10 >> 62 | val11 << 2) & 262143L);
                dest[40] = (int)(val11 >> 16 & 262143UL);
                dest[41] = (int)(val11 >> 34 & 262143UL);
                dest[42] = (int)((long)(val11 >> 52 | val12 << 12) & 262143L);
                dest[43] = (int)(val12 >> 6 & 262143UL);
                dest[44] = (int)(val12 >> 24 & 262143UL);
                dest[45] = (int)(val12 >> 42 & 262143UL);
                dest[46] = (int)((long)(val12 >> 60 | val13 << 4) & 262143L);
                dest[47] = (int)(val13 >> 14 & 262143UL);
                dest[48] = (int)(val13 >> 32 & 262143UL);
                dest[49] = (int)((long)(val13 >> 50 | val14 << 14) & 262143L);
                dest[50] = (int)(val14 >> 4 & 262143UL);
                dest[51] = (int)(val14 >> 22 & 262143UL);
                dest[52] = (int)(val14 >> 40 & 262143UL);
                dest[53] = (int)((long)(val14 >> 58 | val15 << 6) & 262143L);
                dest[54] = (int)(val15 >> 12 & 262143UL);
                dest[55] = (int)(val15 >> 30 & 262143UL);
                dest[56] = (int)((long)(val15 >> 48 | val16 << 16) & 262143L);
                dest[57] = (int)(val16 >> 2 & 262143UL);
                dest[58] = (int)(val16 >> 20 & 262143UL);
                dest[59] = (int)(val16 >> 38 & 262143UL);
                dest[60] = (int)((long)(val16 >> 56 | val17 << 8) & 262143L);
                dest[61] = (int)(val17 >> 10 & 262143UL);
                dest[62] = (int)(val17 >> 28 & 262143UL);
                // Value 63 ends at bit 46 + 18 = 64 of val17, so the block uses every bit of its
                // words.
                dest[63] = (int)(val17 >> 46 & 262143UL);
                // Moves past the 18 consumed words and the 64 produced ints so that the next pass
                // starts on the following block. Only whole blocks are decoded.
                src += 18;
                dest += 64;
            }
        }

        /// <summary>
        /// Uses the same scheme for 19-bit values: 19 words per block and mask 524287 (2^19 − 1).
        /// Because 19 and 64 share no factor, the 64 start offsets mod 64 are all distinct. No
        /// value boundary meets a word boundary until bit 64 × 19 = 1216 at the end of the block,
        /// so unlike the 18- and 20-bit variants there is no aligned midpoint.
        /// </summary>
        private static unsafe void Unpack64Integers_19b(int numBatches, ulong* src, int* dest)
        {
            for (int index = 0; index < numBatches; ++index)
            {
                // val through val18 cover block bits 0 to 1215. Loading them all first means each
                // output line combines at most two locals.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                ulong val17 = *((ulong*)src + 17);

                ulong val18 = *((ulong*)src + 18);
                *dest = (int)(val & 524287UL);
                dest[1] = (int)(val >> 19 & 524287UL);
                dest[2] = (int)(val >> 38 & 524287UL);
                // Value 3 begins at bit 57. val >> 57 gives 7 bits, and val1 << 7 puts val1's low
                // 12 bits at bits 7..18, completing 19 bits.
                dest[3] = (int)((long)(val >> 57 | val1 << 7) & 524287L);
                // val1 continues at bit 12, the first bit that value 3 did not use.
                dest[4] = (int)(val1 >> 12 & 524287UL);
                dest[5] = (int)(val1 >> 31 & 524287UL);
                dest[6] = (int)((long)(val1 >> 50 | val2 << 14) & 524287L);
                dest[7] = (int)(val2 >> 5 & 524287UL);
                dest[8] = (int)(val2 >> 24 & 524287UL);
                dest[9] = (int)(val2 >> 43 & 524287UL);
                dest[10] = (int)((long)(val2 >> 62 | val3 << 2) & 524287L);
                dest[11] = (int)(val3 >> 17 & 524287UL);
                dest[12] = (int)(val3 >> 36 & 524287UL);
                dest[13] = (int)((long)(val3 >> 55 | val4 << 9) & 524287L);
                dest[14] = (int)(val4 >> 10 & 524287UL);
                dest[15] = (int)(val4 >> 29 & 524287UL);
                dest[16] = (int)((long)(val4 >> 48 | val5 << 16) & 524287L);
                dest[17] = (int)(val5 >> 3 & 524287UL);
                dest[18] = (int)(val5 >> 22 & 524287UL);
                dest[19] = (int)(val5 >> 41 & 524287UL);
                dest[20] = (int)((long)(val5 >> 60 | val6 << 4) & 524287L);
                dest[21] = (int)(val6 >> 15 & 524287UL);
                dest[22] = (int)(val6 >> 34 & 524287UL);
                dest[23] = (int)((long)(val6 >> 53 | val7 << 11) & 524287L);
                dest[24] = (int)(val7 >> 8 & 524287UL);
                dest[25] = (int)(val7 >> 27 & 524287UL);
                dest[26] = (int)((long)(val7 >> 46 | val8 << 18) & 524287L);
                dest[27] = (int)(val8 >> 1 & 524287UL);
                dest[28] = (int)(val8 >> 20 & 524287UL);
                dest[29] = (int)(val8 >> 39 & 524287UL);
                dest[30] = (int)((long)(val8 >> 58 | val9 << 6) & 524287L);
                dest[31] = (int)(val9 >> 13 & 524287UL);
                dest[32] = (int)(val9 >> 32 & 524287UL);
                dest[33] = (int)((long)(val9 >> 51 | val10 << 13) & 524287L);
                dest[34] = (int)(val10 >> 6 & 524287UL);
                dest[35] = (int)(val10 >> 25 & 524287UL);
                dest[36] = (int)(val10 >> 44 & 524287UL);
                // Value 37 starts at bit 703 = 10 × 64 + 63, so val10 supplies a single bit and
                // val11 the other 18. val11's own values then begin at bit 18.
                dest[37] = (int)((long)(val10 >> 63 | val11 << 1) & 524287L);
                dest[38] = (int)(val11 >> 18 & 524287UL);
                dest[39] = (int)(val11 >> 37 & 524287UL);
                dest[40] = (int)((long)(val11 >> 56 | val12 << 8) & 524287L);
                dest[41] = (int)(val12 >> 11 & 524287UL);
                dest[42] = (int)(val12 >> 30 & 524287UL);
                dest[43] = (int)((long)(val12 >> 49 | val13 << 15) & 524287L);
                dest[44] = (int)(val13 >> 4 & 524287UL);
                dest[45] = (int)(val13 >> 23 & 524287UL);
                dest[46] = (int)(val13 >> 42 & 524287UL);
                dest[47] = (int)((long)(val13 >> 61 | val14 << 3) & 524287L);
                dest[48] = (int)(val14 >> 16 & 524287UL);
                dest[49] = (int)(val14 >> 35 & 524287UL);
                dest[50] = (int)((long)(val14 >> 54 | val15 << 10) & 524287L);
                dest[51] = (int)(val15 >> 9 & 524287UL);
                dest[52] = (int)(val15 >> 28 & 524287UL);
                dest[53] = (int)((long)(val15 >> 47 | val16 << 17) & 524287L);
                dest[54] = (int)(val16 >> 2 & 524287UL);
                dest[55] = (int)(val16 >> 21 & 524287UL);
                dest[56] = (int)(val16 >> 40 & 524287UL);
                dest[57] = (int)((long)(val16 >> 59 | val17 << 5) & 524287L);
                dest[58] = (int)(val17 >> 14 & 524287UL);
                dest[59] = (int)(val17 >> 33 & 524287UL);
                dest[60] = (int)((long)(val17 >> 52 | val18 << 12) & 524287L);
                dest[61] = (int)(val18 >> 7 & 524287UL);
                dest[62] = (int)(val18 >> 26 & 524287UL);
                // Value 63 ends at bit 45 + 19 = 64 of val18, closing the block with no unused
                // bits.
                dest[63] = (int)(val18 >> 45 & 524287UL);
                // Advances by the block's 19 words and 64 outputs.
                src += 19;
                dest += 64;
            }
        }

        /// <summary>
        /// Handles 20-bit values: 20 words per block and mask 1048575 (2^20 − 1). Because 16 × 20 =
        /// 320 = 5 × 64, the block splits into four 16-value groups of 5 words each. The shift
        /// pattern of values 0..15 on words 0..4 repeats on words 5, 10 and 15.
        /// </summary>
        private static unsafe void Unpack64Integers_20b(int numBatches, ulong* src, int* dest)
        {
            for (int index = 0; index < numBatches; ++index)
            {
                // The 20 locals hold the whole block; each group of five is decoded independently
                // of the others.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                ulong val17 = *((ulong*)src + 17);

                ulong val18 = *((ulong*)src + 18);

                ulong val19 = *((ulong*)src + 19);
                *dest = (int)(val & 1048575UL);
                dest[1] = (int)(val >> 20 & 1048575UL);
                dest[2] = (int)(val >> 40 & 1048575UL);
                // Value 3 starts at bit 60: 4 bits come from the top of val and 16 from the bottom
                // of val1, which is shifted left by 4 to sit above them.
                dest[3] = (int)((long)(val >> 60 | val1 << 4) & 1048575L);
                dest[4] = (int)(val1 >> 16 & 1048575UL);
                dest[5] = (int)(val1 >> 36 & 1048575UL);
                dest[6] = (int)((long)(val1 >> 56 | val2 << 8) & 1048575L);
                dest[7] = (int)(val2 >> 12 & 1048575UL);
                dest[8] = (int)(val2 >> 32 & 1048575UL);
                dest[9] = (int)((long)(val2 >> 52 | val3 << 12) & 1048575L);
                dest[10] = (int)(val3 >> 8 & 1048575UL);
                dest[11] = (int)(val3 >> 28 & 1048575UL);
                dest[12] = (int)((long)(val3 >> 48 | val4 << 16) & 1048575L);
                dest[13] = (int)(val4 >> 4 & 1048575UL);
                dest[14] = (int)(val4 >> 24 & 1048575UL);
                dest[15] = (int)(val4 >> 44 & 1048575UL);
                // Value 16 starts at bit 320, the first bit of val5, so nothing carries over from
                // val4. The same holds at values 32 and 48.
                dest[16] = (int)(val5 & 1048575UL);
                dest[17] = (int)(val5 >> 20 & 1048575UL);
                dest[18] = (int)(val5 >> 40 & 1048575UL);
                dest[19] = (int)((long)(val5 >> 60 | val6 << 4) & 1048575L);
                dest[20] = (int)(val6 >> 16 & 1048575UL);
                dest[21] = (int)(val6 >> 36 & 1048575UL);
                dest[22] = (int)((long)(val6 >> 56 | val7 << 8) & 1048575L);
                dest[23] = (int)(val7 >> 12 & 1048575UL);
                dest[24] = (int)(val7 >> 32 & 1048575UL);
                dest[25] = (int)((long)(val7 >> 52 | val8 << 12) & 1048575L);
                dest[26] = (int)(val8 >> 8 & 1048575UL);
                dest[27] = (int)(val8 >> 28 & 1048575UL);
                dest[28] = (int)((long)(val8 >> 48 | val9 << 16) & 1048575L);
                dest[29] = (int)(val9 >> 4 & 1048575UL);
                dest[30] = (int)(val9 >> 24 & 1048575UL);
                dest[31] = (int)(val9 >> 44 & 1048575UL);
                dest[32] = (int)(val10 & 1048575UL);
                dest[33] = (int)(val10 >> 20 & 1048575UL);
                dest[34] = (int)(val10 >> 40 & 1048575UL);
                dest[35] = (int)((long)(val10 >> 60 | val11 << 4) & 1048575L);
                dest[36] = (int)(val11 >> 16 & 1048575UL);
                dest[37] = (int)(val11 >> 36 & 1048575UL);
                dest[38] = (int)((long)(val11 >> 56 | val12 << 8) & 1048575L);
                dest[39] = (int)(val12 >> 12 & 1048575UL);
                dest[40] = (int)(val12 >> 32 & 1048575UL);
                dest[41] = (int)((long)(val12 >> 52 | val13 << 12) & 1048575L);
                dest[42] = (int)(val13 >> 8 & 1048575UL);
                dest[43] = (int)(val13 >> 28 & 1048575UL);
                dest[44] = (int)((long)(val13 >> 48 | val14 << 16) & 1048575L);
                dest[45] = (int)(val14 >> 4 & 1048575UL);
                dest[46] = (int)(val14 >> 24 & 1048575UL);
                dest[47] = (int)(val14 >> 44 & 1048575UL);
                dest[48] = (int)(val15 & 1048575UL);
                dest[49] = (int)(val15 >> 20 & 1048575UL);
                dest[50] = (int)(val15 >> 40 & 1048575UL);
                dest[51] = (int)((long)(val15 >> 60 | val16 << 4) & 1048575L);
                dest[52] = (int)(val16 >> 16 & 1048575UL);
                dest[53] = (int)(val16 >> 36 & 1048575UL);
                dest[54] = (int)((long)(val16 >> 56 | val17 << 8) & 1048575L);
                dest[55] = (int)(val17 >> 12 & 1048575UL);
                dest[56] = (int)(val17 >> 32 & 1048575UL);
                dest[57] = (int)((long)(val17 >> 52 | val18 << 12) & 1048575L);
                dest[58] = (int)(val18 >> 8 & 1048575UL);
                dest[59] = (int)(val18 >> 28 & 1048575UL);
                dest[60] = (int)((long)(val18 >> 48 | val19 << 16) & 1048575L);
                dest[61] = (int)(val19 >> 4 & 1048575UL);
                dest[62] = (int)(val19 >> 24 & 1048575UL);
                // Value 63 takes bits 44..63 of val19, so the block ends exactly on a word
                // boundary.
                dest[63] = (int)(val19 >> 44 & 1048575UL);
                // Advances by 20 words and 64 outputs per block.
                src += 20;
                dest += 64;
            }
        }

        /// <summary>
        /// Handles 21-bit values: 21 words per block and mask 2097151 (2^21 − 1). Three values fill
        /// 63 bits of a 64-bit word, so the straddling value gains one bit from the earlier word at
        /// each step. It takes 1 bit from val, 2 from val1, 3 from val2, and so on up to 20 bits
        /// from val19.
        /// </summary>
        private static unsafe void Unpack64Integers_21b(int numBatches, ulong* src, int* dest)
        {
            for (int index = 0; index < numBatches; ++index)
            {
                // val through val20 are read first and then combined pairwise for each straddling
                // value.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                ulong val17 = *((ulong*)src + 17);

                ulong val18 = *((ulong*)src + 18);

                ulong val19 = *((ulong*)src + 19);

                ulong val20 = *((ulong*)src + 20);
                *dest = (int)(val & 2097151UL);
                dest[1] = (int)(val >> 21 & 2097151UL);
                dest[2] = (int)(val >> 42 & 2097151UL);
                // Value 3 starts at bit 63: one bit comes from val and val1 << 1 supplies the
                // other 20. val1's own values continue at bit 20.
                dest[3] = (int)((long)(val >> 63 | val1 << 1) & 2097151L);
                dest[4] = (int)(val1 >> 20 & 2097151UL);
                dest[5] = (int)(val1 >> 41 & 2097151UL);
                dest[6] = (int)((long)(val1 >> 62 | val2 << 2) & 2097151L);
                dest[7] = (int)(val2 >> 19 & 2097151UL);
                dest[8] = (int)(val2 >> 40 & 2097151UL);
                dest[9] = (int)((long)(val2 >> 61 | val3 << 3) & 2097151L);
                dest[10] = (int)(val3 >> 18 & 2097151UL);
                dest[11] = (int)(val3 >> 39 & 2097151UL);
                dest[12] = (int)((long)(val3 >> 60 | val4 << 4) & 2097151L);
                dest[13] = (int)(val4 >> 17 & 2097151UL);
                dest[14] = (int)(val4 >> 38 & 2097151UL);
                dest[15] = (int)((long)(val4 >> 59 | val5 << 5) & 2097151L);
                dest[16] = (int)(val5 >> 16 & 2097151UL);
                dest[17] = (int)(val5 >> 37 & 2097151UL);
                dest[18] = (int)((long)(val5 >> 58 | val6 << 6) & 2097151L);
                dest[19] = (int)(val6 >> 15 & 2097151UL);
                dest[20] = (int)(val6 >> 36 & 2097151UL);
                dest[21] = (int)((long)(val6 >> 57 | val7 << 7) & 2097151L);
                dest[22] = (int)(val7 >> 14 & 2097151UL);
                dest[23] = (int)(val7 >> 35 & 2097151UL);
                dest[24] = (int)((long)(val7 >> 56 | val8 << 8) & 2097151L);
                dest[25] = (int)(val8 >> 13 & 2097151UL);
                dest[26] = (int)(val8 >> 34 & 2097151UL);
                dest[27] = (int)((long)(val8 >> 55 | val9 << 9) & 2097151L);
                dest[28] = (int)(val9 >> 12 & 2097151UL);
                dest[29] = (int)(val9 >> 33 & 2097151UL);
                // Value 30 starts at bit 630 = 9 × 64 + 54: 10 bits come from val9 and 11 from
                // val10, so val10's values begin at bit 11.
                dest[30] = (int)((long)(val9 >> 54 | val10 << 10) & 2097151L);
                dest[31] = (int)(val10 >> 11 & 2097151UL);
                dest[32] = (int)(val10 >> 32 & 2097151UL);
                dest[33] = (int)((long)(val10 >> 53 | val11 << 11) & 2097151L);
                dest[34] = (int)(val11 >> 10 & 2097151UL);
                dest[35] = (int)(val11 >> 31 & 2097151UL);
                dest[36] = (int)((long)(val11 >> 52 | val12 << 12) & 2097151L);
                dest[37] = (int)(val12 >> 9 & 2097151UL);
                dest[38] = (int)(val12 >> 30 & 2097151UL);
                dest[39] = (int)((long)(val12 >> 51 | val13 << 13) & 2097151L);
                dest[40] = (int)(val13 >> 8 & 2097151UL);
                dest[41] = (int)(val13 >> 29 & 2097151UL);
                dest[42] = (int)((long)(val13 >> 50 | val14 << 14) & 2097151L);
                dest[43] = (int)(val14 >> 7 & 2097151UL);
                dest[44] = (int)(val14 >> 28 & 2097151UL);
                dest[45] = (int)((long)(val14 >> 49 | val15 << 15) & 2097151L);
                dest[46] = (int)(val15 >> 6 & 2097151UL);
                dest[47] = (int)(val15 >> 27 & 2097151UL);
                dest[48] = (int)((long)(val15 >> 48 | val16 << 16) & 2097151L);
                dest[49] = (int)(val16 >> 5 & 2097151UL);
                dest[50] = (int)(val16 >> 26 & 2097151UL);
                dest[51] = (int)((long)(val16 >> 47 | val17 << 17) & 2097151L);
                dest[52] = (int)(val17 >> 4 & 2097151UL);
                dest[53] = (int)(val17 >> 25 & 2097151UL);
                dest[54] = (int)((long)(val17 >> 46 | val18 << 18) & 2097151L);
                dest[55] = (int)(val18 >> 3 & 2097151UL);
                dest[56] = (int)(val18 >> 24 & 2097151UL);
                dest[57] = (int)((long)(val18 >> 45 | val19 << 19) & 2097151L);
                dest[58] = (int)(val19 >> 2 & 2097151UL);
                dest[59] = (int)(val19 >> 23 & 2097151UL);
                dest[60] = (int)((long)(val19 >> 44 | val20 << 20) & 2097151L);
                // val20 gives only its bit 0 to value 60, so its own values start at bit 1. Value
                // 63 ends at bit 43 + 21 = 64, leaving no unused bits.
                dest[61] = (int)(val20 >> 1 & 2097151UL);
                dest[62] = (int)(val20 >> 22 & 2097151UL);
                dest[63] = (int)(val20 >> 43 & 2097151UL);
                // Advances by 21 words and 64 outputs.
                src += 21;
                dest += 64;
            }
        }

        /// <summary>
        /// Handles 22-bit values: 22 words per block and mask 4194303 (2^22 − 1). Because 32 × 22 =
        /// 704 = 11 × 64, values 32..63 on words 11..21 use the same shifts as values 0..31 on
        /// words 0..10. A word holds two whole values plus part of a third. Within each half,
        /// values 2, 5, 8 and so on up to 29 cross a word boundary.
        /// </summary>
        private static unsafe void Unpack64Integers_22b(int numBatches, ulong* src, int* dest)
        {
            for (int index = 0; index < numBatches; ++index)
            {
                // The 22 locals cover block bits 0 to 1407.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                ulong val17 = *((ulong*)src + 17);

                ulong val18 = *((ulong*)src + 18);

                ulong val19 = *((ulong*)src + 19);

                ulong val20 = *((ulong*)src + 20);

                ulong val21 = *((ulong*)src + 21);
                *dest = (int)(val & 4194303UL);
                dest[1] = (int)(val >> 22 & 4194303UL);
                // Value 2 starts at bit 44, so 20 bits come from val and the remaining 2 from val1
                // shifted left by 20. val1 then resumes at bit 2.
                dest[2] = (int)((long)(val >> 44 | val1 << 20) & 4194303L);
                dest[3] = (int)(val1 >> 2 & 4194303UL);
                dest[4] = (int)(val1 >> 24 & 4194303UL);
                dest[5] = (int)((long)(val1 >> 46 | val2 << 18) & 4194303L);
                dest[6] = (int)(val2 >> 4 & 4194303UL);
                dest[7] = (int)(val2 >> 26 & 4194303UL);
                dest[8] = (int)((long)(val2 >> 48 | val3 << 16) & 4194303L);
                dest[9] = (int)(val3 >> 6 & 4194303UL);
                dest[10] = (int)(val3 >> 28 & 4194303UL);
                dest[11] = (int)((long)(val3 >> 50 | val4 << 14) & 4194303L);
                dest[12] = (int)(val4 >> 8 & 4194303UL);
                dest[13] = (int)(val4 >> 30 & 4194303UL);
                dest[14] = (int)((long)(val4 >> 52 | val5 << 12) & 4194303L);
                dest[15] = (int)(val5 >> 10 & 4194303UL);
                dest[16] = (int)(val5 >> 32 & 4194303UL);
                dest[17] = (int)((long)(val5 >> 54 | val6 << 10) & 4194303L);
                dest[18] = (int)(val6 >> 12 & 4194303UL);
                dest[19] = (int)(val6 >> 34 & 4194303UL);
                dest[20] = (int)((long)(val6 >> 56 | val7 << 8) & 4194303L);
                dest[21] = (int)(val7 >> 14 & 4194303UL);
                dest[22] = (int)(val7 >> 36 & 4194303UL);
                dest[23] = (int)((long)(val7 >> 58 | val8 << 6) & 4194303L);
                dest[24] = (int)(val8 >> 16 & 4194303UL);
                dest[25] = (int)(val8 >> 38 & 4194303UL);
                dest[26] = (int)((long)(val8 >> 60 | val9 << 4) & 4194303L);
                dest[27] = (int)(val9 >> 18 & 4194303UL);
                dest[28] = (int)(val9 >> 40 & 4194303UL);
                dest[29] = (int)((long)(val9 >> 62 | val10 << 2) & 4194303L);
                dest[30] = (int)(val10 >> 20 & 4194303UL);
                dest[31] = (int)(val10 >> 42 & 4194303UL);
                // Value 32 starts at bit 704, the first bit of val11, with nothing carried from
                // val10, whose last value ends at bit 42 + 22 = 64.
                dest[32] = (int)(val11 & 4194303UL);
                dest[33] = (int)(val11 >> 22 & 4194303UL);
                dest[34] = (int)((long)(val11 >> 44 | val12 << 20) & 4194303L);
                dest[35] = (int)(val12 >> 2 & 4194303UL);
                dest[36] = (int)(val12 >> 24 & 4194303UL);
                dest[37] = (int)((long)(val12 >> 46 | val13 << 18) & 4194303L);
                dest[38] = (int)(val13 >> 4 & 4194303UL);
                dest[39] = (int)(val13 >> 26 & 4194303UL);
                dest[40] = (int)((long)(val13 >> 48 | val14 << 16) & 4194303L);
                dest[41] = (int)(val14 >> 6 & 4194303UL);
                dest[42] = (int)(val14 >> 28 & 4194303UL);
                dest[43] = (int)((long)(val14 >> 50 | val15 << 14) & 4194303L);
                dest[44] = (int)(val15 >> 8 & 4194303UL);
                dest[45] = (int)(val15 >> 30 & 4194303UL);
                dest[46] = (int)((long)(val15 >> 52 | val16 << 12) & 4194303L);
                dest[47] = (int)(val16 >> 10 & 4194303UL);
                dest[48] = (int)(val16 >> 32 & 4194303UL);
                dest[49] = (int)((long)(val16 >> 54 | val17 << 10) & 4194303L);
                dest[50] = (int)(val17 >> 12 & 4194303UL);
                dest[51] = (int)(val17 >> 34 & 4194303UL);
                dest[52] = (int)((long)(val17 >> 56 | val18 << 8) & 4194303L);
                dest[53] = (int)(val18 >> 14 & 4194303UL);
                dest[54] = (int)(val18 >> 36 & 4194303UL);
                dest[55] = (int)((long)(val18 >> 58 | val19 << 6) & 4194303L);
                dest[56] = (int)(val19 >> 16 & 4194303UL);
                dest[57] = (int)(val19 >> 38 & 4194303UL);
                dest[58] = (int)((long)(val19 >> 60 | val20 << 4) & 4194303L);
                dest[59] = (int)(val20 >> 18 & 4194303UL);
                dest[60] = (int)(val20 >> 40 & 4194303UL);
                dest[61] = (int)((long)(val20 >> 62 | val21 << 2) & 4194303L);
                dest[62] = (int)(val21 >> 20 & 4194303UL);
                dest[63] = (int)(val21 >> 42 & 4194303UL);
                // Advances by 22 words and 64 outputs.
                src += 22;
                dest += 64;
            }
        }

        /// <summary>
        /// Handles 23-bit values: 23 words per block and mask 8388607 (2^23 − 1). With an odd
        /// width, no value boundary aligns with a word boundary inside the block. Depending on how
        /// many bits carry in from the previous word, a word holds two whole values or only one;
        /// for example, val4 holds only value 12 whole.
        /// </summary>
        private static unsafe void Unpack64Integers_23b(int numBatches, ulong* src, int* dest)
        {
            for (int index = 0; index < numBatches; ++index)
            {
                // All 23 words are loaded first; each output then reads one or two of them.
                ulong val = *((ulong*)src);

                ulong val1 = *((ulong*)src + 1);

                ulong val2 = *((ulong*)src + 2);

                ulong val3 = *((ulong*)src + 3);

                ulong val4 = *((ulong*)src + 4);

                ulong val5 = *((ulong*)src + 5);

                ulong val6 = *((ulong*)src + 6);

                ulong val7 = *((ulong*)src + 7);

                ulong val8 = *((ulong*)src + 8);

                ulong val9 = *((ulong*)src + 9);

                ulong val10 = *((ulong*)src + 10);

                ulong val11 = *((ulong*)src + 11);

                ulong val12 = *((ulong*)src + 12);

                ulong val13 = *((ulong*)src + 13);

                ulong val14 = *((ulong*)src + 14);

                ulong val15 = *((ulong*)src + 15);

                ulong val16 = *((ulong*)src + 16);

                ulong val17 = *((ulong*)src + 17);

                ulong val18 = *((ulong*)src + 18);

                ulong val19 = *((ulong*)src + 19);

                ulong val20 = *((ulong*)src + 20);

                ulong val21 = *((ulong*)src + 21);

                ulong val22 = *((ulong*)src + 22);
                *dest = (int)(val & 8388607UL);
                dest[1] = (int)(val >> 23 & 8388607UL);
                // Value 2 starts at bit 46: 18 bits come from val and 5 from val1, which then
                // resumes at bit 5.
                dest[2] = (int)((long)(val >> 46 | val1 << 18) & 8388607L);
                dest[3] = (int)(val1 >> 5 & 8388607UL);
                dest[4] = (int)(val1 >> 28 & 8388607UL);
                dest[5] = (int)((long)(val1 >> 51 | val2 << 13) & 8388607L);
                dest[6] = (int)(val2 >> 10 & 8388607UL);
                dest[7] = (int)(val2 >> 33 & 8388607UL);
                dest[8] = (int)((long)(val2 >> 56 | val3 << 8) & 8388607L);
                dest[9] = (int)(val3 >> 15 & 8388607UL);
                dest[10] = (int)(val3 >> 38 & 8388607UL);
                dest[11] = (int)((long)(val3 >> 61 | val4 << 3) & 8388607L);
                dest[12] = (int)(val4 >> 20 & 8388607UL);
                // val4 gave 20 bits to value 11 and holds value 12 at bit 20. Value 13 starts at
                // bit 43 and takes 21 bits from val4 plus 2 from val5.
                dest[13] = (int)((long)(val4 >> 43 | val5 << 21) & 8388607L);
                dest[14] = (int)(val5 >> 2 & 8388607UL);
                dest[15] = (int)(val5 >> 25 & 8388607UL);
                dest[16] = (int)((long)(val5 >> 48 | val6 << 16) & 8388607L);
                dest[17] = (int)(val6 >> 7 & 8388607UL);
                dest[18] = (int)(val6 >> 30 & 8388607UL);
                dest[19] = (int)((long)(val6 >> 53 | val7 << 11) & 8388607L);
                dest[20] = (int)(val7 >> 12 & 8388607UL);
                dest[21] = (int)(val7 >> 35 & 8388607UL);
                dest[22] = (int)((long)(val7 >> 58 | val8 << 6) & 8388607L);
                dest[23] = (int)(val8 >> 17 & 8388607UL);
                dest[24] = (int)(val8 >> 40 & 8388607UL);
                // Value 25 starts at bit 575 = 8 × 64 + 63, so val8 contributes a single bit and
                // val9 the remaining 22.
                dest[25] = (int)((long)(val8 >> 63 | val9 << 1) & 8388607L);
                dest[26] = (int)(val9 >> 22 & 8388607UL);
                dest[27] = (int)((long)(val9 >> 45 | val10 << 19) & 8388607L);
                dest[28] = (int)(val10 >> 4 & 8388607UL);
                dest[29] = (int)(val10 >> 27 & 8388607UL);
                dest[30] = (int)((long)(val10 >> 50 | val11 << 14) & 8388607L);
                dest[31] = (int)(val11 >> 9 & 8388607UL);
                dest[32] = (int)(val11 >> 32 & 8388607UL);
                dest[33] = (int)((long)(val11 >> 55 | val12 << 9) & 8388607L);
                dest[34] = (int)(val12 >> 14 & 8388607UL);
                dest[35] = (int)(val12 >> 37 & 8388607UL);
                dest[36] = (int)((long)(val12 >> 60 | val13 << 4) & 8388607L);
                dest[37] = (int)(val13 >> 19 & 8388607UL);
                dest[38] = (int)((long)(val13 >> 42 | val14 << 22) & 8388607L);
                dest[39] = (int)(val14 >> 1 & 8388607UL);
                dest[40] = (int)(val14 >> 24 & 8388607UL);
                dest[41] = (int)((long)(val14 >> 47 | val15 << 17) & 8388607L);
                dest[42] = (int)(val15 >> 6 & 8388607UL);
                dest[43] = (int)(val15 >> 29 & 8388607UL);
                dest[44] = (int)((long)(val15 >> 52 | val16 << 12) & 8388607L);
                dest[45] = (int)(val16 >> 11 & 8388607UL);
                dest[46] = (int)(val16 >> 34 & 8388607UL);
                dest[47] = (int)((long)(val16 >> 57 | val17 << 7) & 8388607L);
                dest[48] = (int)(val17 >> 16 & 8388607UL);
                dest[49] = (int)(val17 >> 39 & 8388607UL);
                dest[50] = (int)((long)(val17 >> 62 | val18 << 2) & 8388607L);
                dest[51] = (int)(val18 >> 21 & 8388607UL);
                dest[52] = (int)((long)(val18 >> 44 | val19 << 20) & 8388607L);
                dest[53] = (int)(val19 >> 3 & 8388607UL);
                dest[54] = (int)(val19 >> 26 & 8388607UL);
                dest[55] = (int)((long)(val19 >> 49 | val20 << 15) & 8388607L);
                dest[56] = (int)(val20 >> 8 & 8388607UL);
                dest[57] = (int)(val20 >> 31 & 8388607UL);
                dest[58] = (int)((long)(val20 >> 54 | val21 << 10) & 8388607L);
                dest[59] = (int)(val21 >> 13 & 8388607UL);
                dest[60] = (int)(val21 >> 36 & 8388607UL);
                dest[61] = (int)((long)(val21 >> 59 | val22 << 5) & 8388607L);
                dest[62] = (int)(val22 >> 18 & 8388607UL);
                // Value 63 occupies bits 41..63 of val22, closing the block with no unused bits.
                dest[63] = (int)(val22 >> 41 & 8388607UL);
                // Advances by 23 words and 64 outputs, so only whole blocks are ever read.
                src += 23;
                dest += 64;
            }
        }
    }
}
