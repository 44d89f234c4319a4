/*
 * Packs unsigned values of a fixed width, from 9 to 18 bits, into a dense stream of 64-bit words,
 * with one private method per width. Each method takes the source in batches of 64 values and
 * writes exactly N words per batch for width N, since 64 values of N bits fill 64*N bits. Value i
 * of a batch starts at bit offset N*i across the batch's words, least significant bit first. A
 * value that crosses a word boundary puts its low bits at the top of one word, and its high bits,
 * taken with a right shift, at the bottom of the next. The methods keep no state and never mask
 * their inputs, so each value must already fit its width or its extra bits would OR into the next
 * field.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux
{
    public static partial class Bitpacker
    {
        #region private unsafe static void Compress_XXb(int numBatches, uint* src, ulong* dest)

        /// <summary>
        /// Packs numBatches groups of 64 nine-bit values into 9 words each; the caller must give
        /// room for 64*numBatches source values and 9*numBatches words. Because 9 is odd, offset
        /// 9*i meets a word start again only after all 64 values, so almost every word opens with a
        /// carried remainder. For example, src[7] sits at offset 63: bit 63 of the first word holds
        /// its lowest bit, and the next word starts with src[7] &gt;&gt; 1, its other 8 bits, which
        /// is why src[8] goes at bit 8.
        /// </summary>
        private unsafe static void Compress_9b(int numBatches, uint* src, ulong* dest)
        {
            // End of the source range; when numBatches is zero or negative, srcEnd is not past
            // src, the loop never runs and nothing is written.
            uint* srcEnd = src + 64*numBatches;

            // Each pass consumes one full batch, so the source length must be a whole multiple of
            // 64 values.
            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 9) | ((ulong)src[2] << 18) | ((ulong)src[3] << 27) | ((ulong)src[4] << 36) | ((ulong)src[5] << 45) | ((ulong)src[6] << 54) | ((ulong)src[7] << 63);
                // The cast to ulong before each left shift matters: a shift on a uint takes its
                // count modulo 32 and drops bits past 31, while the widened value can sit anywhere
                // in the word and loses only the bits past 63, which the next word picks up.
                dest[1] = (src[7] >> 1) | ((ulong)src[8] << 8) | ((ulong)src[9] << 17) | ((ulong)src[10] << 26) | ((ulong)src[11] << 35) | ((ulong)src[12] << 44) | ((ulong)src[13] << 53) | ((ulong)src[14] << 62);
                dest[2] = (src[14] >> 2) | ((ulong)src[15] << 7) | ((ulong)src[16] << 16) | ((ulong)src[17] << 25) | ((ulong)src[18] << 34) | ((ulong)src[19] << 43) | ((ulong)src[20] << 52) | ((ulong)src[21] << 61);
                dest[3] = (src[21] >> 3) | ((ulong)src[22] << 6) | ((ulong)src[23] << 15) | ((ulong)src[24] << 24) | ((ulong)src[25] << 33) | ((ulong)src[26] << 42) | ((ulong)src[27] << 51) | ((ulong)src[28] << 60);
                // src[32] lands at offset 288, bit 32 of this word, whole; the carry from src[28]
                // is 5 bits, since 4 of its 9 bits fit at bits 60 to 63 of the word before.
                dest[4] = (src[28] >> 4) | ((ulong)src[29] << 5) | ((ulong)src[30] << 14) | ((ulong)src[31] << 23) | ((ulong)src[32] << 32) | ((ulong)src[33] << 41) | ((ulong)src[34] << 50) | ((ulong)src[35] << 59);
                dest[5] = (src[35] >> 5) | ((ulong)src[36] << 4) | ((ulong)src[37] << 13) | ((ulong)src[38] << 22) | ((ulong)src[39] << 31) | ((ulong)src[40] << 40) | ((ulong)src[41] << 49) | ((ulong)src[42] << 58);
                dest[6] = (src[42] >> 6) | ((ulong)src[43] << 3) | ((ulong)src[44] << 12) | ((ulong)src[45] << 21) | ((ulong)src[46] << 30) | ((ulong)src[47] << 39) | ((ulong)src[48] << 48) | ((ulong)src[49] << 57);
                dest[7] = (src[49] >> 7) | ((ulong)src[50] << 2) | ((ulong)src[51] << 11) | ((ulong)src[52] << 20) | ((ulong)src[53] << 29) | ((ulong)src[54] << 38) | ((ulong)src[55] << 47) | ((ulong)src[56] << 56);
                // src[63] at bit 55 fills bits 55 to 63 exactly, so the batch ends on a word
                // boundary and nothing carries into the next batch.
                dest[8] = (src[56] >> 8) | ((ulong)src[57] << 1) | ((ulong)src[58] << 10) | ((ulong)src[59] << 19) | ((ulong)src[60] << 28) | ((ulong)src[61] << 37) | ((ulong)src[62] << 46) | ((ulong)src[63] << 55);

                // The two steps must match the width, 64 values in and 9 words out, or every later
                // batch would be written at the wrong place.
                src += 64;
                dest += 9;
            }
        }

        /// <summary>
        /// Packs 64 ten-bit values per batch into 10 words. Thirty-two values of 10 bits fill
        /// exactly 5 words, so the layout repeats halfway through the batch. Within each half,
        /// src[6] at offset 60 keeps 4 bits in the first word and carries 6 via src[6] &gt;&gt; 4.
        /// src[12] at offset 120 keeps 8 bits and carries 2, src[19] keeps 2 and carries 8, and
        /// src[25] keeps 6 and carries 4.
        /// </summary>
        private unsafe static void Compress_10b(int numBatches, uint* src, ulong* dest)
        {
            // Zero or negative numBatches leaves the loop unrun and dest untouched.
            uint* srcEnd = src + 64*numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 10) | ((ulong)src[2] << 20) | ((ulong)src[3] << 30) | ((ulong)src[4] << 40) | ((ulong)src[5] << 50) | ((ulong)src[6] << 60);
                dest[1] = (src[6] >> 4) | ((ulong)src[7] << 6) | ((ulong)src[8] << 16) | ((ulong)src[9] << 26) | ((ulong)src[10] << 36) | ((ulong)src[11] << 46) | ((ulong)src[12] << 56);
                // Word 2 holds three carries' worth of fields ending with src[19] at bit 62, so
                // only its two low bits fit here.
                dest[2] = (src[12] >> 8) | ((ulong)src[13] << 2) | ((ulong)src[14] << 12) | ((ulong)src[15] << 22) | ((ulong)src[16] << 32) | ((ulong)src[17] << 42) | ((ulong)src[18] << 52) | ((ulong)src[19] << 62);
                dest[3] = (src[19] >> 2) | ((ulong)src[20] << 8) | ((ulong)src[21] << 18) | ((ulong)src[22] << 28) | ((ulong)src[23] << 38) | ((ulong)src[24] << 48) | ((ulong)src[25] << 58);
                dest[4] = (src[25] >> 6) | ((ulong)src[26] << 4) | ((ulong)src[27] << 14) | ((ulong)src[28] << 24) | ((ulong)src[29] << 34) | ((ulong)src[30] << 44) | ((ulong)src[31] << 54);
                // No carry here: offset 320 is exactly five words, so src[32] opens the word
                // unshifted, as src[0] opened word 0.
                dest[5] = src[32] | ((ulong)src[33] << 10) | ((ulong)src[34] << 20) | ((ulong)src[35] << 30) | ((ulong)src[36] << 40) | ((ulong)src[37] << 50) | ((ulong)src[38] << 60);
                dest[6] = (src[38] >> 4) | ((ulong)src[39] << 6) | ((ulong)src[40] << 16) | ((ulong)src[41] << 26) | ((ulong)src[42] << 36) | ((ulong)src[43] << 46) | ((ulong)src[44] << 56);
                dest[7] = (src[44] >> 8) | ((ulong)src[45] << 2) | ((ulong)src[46] << 12) | ((ulong)src[47] << 22) | ((ulong)src[48] << 32) | ((ulong)src[49] << 42) | ((ulong)src[50] << 52) | ((ulong)src[51] << 62);
                dest[8] = (src[51] >> 2) | ((ulong)src[52] << 8) | ((ulong)src[53] << 18) | ((ulong)src[54] << 28) | ((ulong)src[55] << 38) | ((ulong)src[56] << 48) | ((ulong)src[57] << 58);
                dest[9] = (src[57] >> 6) | ((ulong)src[58] << 4) | ((ulong)src[59] << 14) | ((ulong)src[60] << 24) | ((ulong)src[61] << 34) | ((ulong)src[62] << 44) | ((ulong)src[63] << 54);

                // Advance by one batch: 64 source values consumed, 10 output words written.
                src += 64;
                dest += 10;
            }
        }

        /// <summary>
        /// Packs 64 eleven-bit values per batch into 11 words. As with the 9-bit case, 11 is odd,
        /// so fields line up with a word start again only at the end of the batch. In each carry
        /// the right-shift amount equals the number of bits the value already stored in the word
        /// before.
        /// </summary>
        private unsafe static void Compress_11b(int numBatches, uint* src, ulong* dest)
        {
            // Source bound for whole batches; a non-positive numBatches writes nothing.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 11) | ((ulong)src[2] << 22) | ((ulong)src[3] << 33) | ((ulong)src[4] << 44) | ((ulong)src[5] << 55);
                // src[5] sits at offset 55, so 9 of its bits went into the top of the first word;
                // src[5] >> 9 brings the remaining 2, which is why src[6] starts at bit 2.
                dest[1] = (src[5] >> 9) | ((ulong)src[6] << 2) | ((ulong)src[7] << 13) | ((ulong)src[8] << 24) | ((ulong)src[9] << 35) | ((ulong)src[10] << 46) | ((ulong)src[11] << 57);
                dest[2] = (src[11] >> 7) | ((ulong)src[12] << 4) | ((ulong)src[13] << 15) | ((ulong)src[14] << 26) | ((ulong)src[15] << 37) | ((ulong)src[16] << 48) | ((ulong)src[17] << 59);
                dest[3] = (src[17] >> 5) | ((ulong)src[18] << 6) | ((ulong)src[19] << 17) | ((ulong)src[20] << 28) | ((ulong)src[21] << 39) | ((ulong)src[22] << 50) | ((ulong)src[23] << 61);
                dest[4] = (src[23] >> 3) | ((ulong)src[24] << 8) | ((ulong)src[25] << 19) | ((ulong)src[26] << 30) | ((ulong)src[27] << 41) | ((ulong)src[28] << 52) | ((ulong)src[29] << 63);
                dest[5] = (src[29] >> 1) | ((ulong)src[30] << 10) | ((ulong)src[31] << 21) | ((ulong)src[32] << 32) | ((ulong)src[33] << 43) | ((ulong)src[34] << 54);
                // src[34] starts at offset 374, bit 54 of word 5, so 10 bits fit there and only
                // its top bit carries into bit 0 here.
                dest[6] = (src[34] >> 10) | ((ulong)src[35] << 1) | ((ulong)src[36] << 12) | ((ulong)src[37] << 23) | ((ulong)src[38] << 34) | ((ulong)src[39] << 45) | ((ulong)src[40] << 56);
                dest[7] = (src[40] >> 8) | ((ulong)src[41] << 3) | ((ulong)src[42] << 14) | ((ulong)src[43] << 25) | ((ulong)src[44] << 36) | ((ulong)src[45] << 47) | ((ulong)src[46] << 58);
                dest[8] = (src[46] >> 6) | ((ulong)src[47] << 5) | ((ulong)src[48] << 16) | ((ulong)src[49] << 27) | ((ulong)src[50] << 38) | ((ulong)src[51] << 49) | ((ulong)src[52] << 60);
                dest[9] = (src[52] >> 4) | ((ulong)src[53] << 7) | ((ulong)src[54] << 18) | ((ulong)src[55] << 29) | ((ulong)src[56] << 40) | ((ulong)src[57] << 51) | ((ulong)src[58] << 62);
                // src[63] at offset 693, bit 53 of word 10, fills bits 53 to 63, closing the batch
                // on a word boundary.
                dest[10] = (src[58] >> 2) | ((ulong)src[59] << 9) | ((ulong)src[60] << 20) | ((ulong)src[61] << 31) | ((ulong)src[62] << 42) | ((ulong)src[63] << 53);

                // 64 values in, 11 words out per pass.
                src += 64;
                dest += 11;
            }
        }

        /// <summary>
        /// Packs 64 twelve-bit values per batch into 12 words. Sixteen values of 12 bits fill
        /// exactly 3 words, so a three-word pattern repeats four times. One word starts with a
        /// fresh value, the next with src[k] &gt;&gt; 4 and the third with src[k] &gt;&gt; 8; the
        /// fresh starts are dest[3], dest[6] and dest[9] with src[16], src[32] and src[48].
        /// </summary>
        private unsafe static void Compress_12b(int numBatches, uint* src, ulong* dest)
        {
            // Whole batches only; zero or negative numBatches writes nothing.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 12) | ((ulong)src[2] << 24) | ((ulong)src[3] << 36) | ((ulong)src[4] << 48) | ((ulong)src[5] << 60);
                // src[5] at offset 60 kept 4 bits in the first word, so its top 8 bits open this
                // one and src[6] starts at bit 8.
                dest[1] = (src[5] >> 4) | ((ulong)src[6] << 8) | ((ulong)src[7] << 20) | ((ulong)src[8] << 32) | ((ulong)src[9] << 44) | ((ulong)src[10] << 56);
                // src[10] at offset 120 stored 8 bits at bits 56 to 63 of word 1; its last 4 bits
                // open this word, and src[15] at bit 52 ends exactly at bit 63.
                dest[2] = (src[10] >> 8) | ((ulong)src[11] << 4) | ((ulong)src[12] << 16) | ((ulong)src[13] << 28) | ((ulong)src[14] << 40) | ((ulong)src[15] << 52);
                // Offset 192 is a word boundary, so src[16] begins the second cycle unshifted.
                dest[3] = src[16] | ((ulong)src[17] << 12) | ((ulong)src[18] << 24) | ((ulong)src[19] << 36) | ((ulong)src[20] << 48) | ((ulong)src[21] << 60);
                dest[4] = (src[21] >> 4) | ((ulong)src[22] << 8) | ((ulong)src[23] << 20) | ((ulong)src[24] << 32) | ((ulong)src[25] << 44) | ((ulong)src[26] << 56);
                dest[5] = (src[26] >> 8) | ((ulong)src[27] << 4) | ((ulong)src[28] << 16) | ((ulong)src[29] << 28) | ((ulong)src[30] << 40) | ((ulong)src[31] << 52);
                dest[6] = src[32] | ((ulong)src[33] << 12) | ((ulong)src[34] << 24) | ((ulong)src[35] << 36) | ((ulong)src[36] << 48) | ((ulong)src[37] << 60);
                dest[7] = (src[37] >> 4) | ((ulong)src[38] << 8) | ((ulong)src[39] << 20) | ((ulong)src[40] << 32) | ((ulong)src[41] << 44) | ((ulong)src[42] << 56);
                dest[8] = (src[42] >> 8) | ((ulong)src[43] << 4) | ((ulong)src[44] << 16) | ((ulong)src[45] << 28) | ((ulong)src[46] << 40) | ((ulong)src[47] << 52);
                dest[9] = src[48] | ((ulong)src[49] << 12) | ((ulong)src[50] << 24) | ((ulong)src[51] << 36) | ((ulong)src[52] << 48) | ((ulong)src[53] << 60);
                dest[10] = (src[53] >> 4) | ((ulong)src[54] << 8) | ((ulong)src[55] << 20) | ((ulong)src[56] << 32) | ((ulong)src[57] << 44) | ((ulong)src[58] << 56);
                dest[11] = (src[58] >> 8) | ((ulong)src[59] << 4) | ((ulong)src[60] << 16) | ((ulong)src[61] << 28) | ((ulong)src[62] << 40) | ((ulong)src[63] << 52);

                // One batch consumed and 12 words written.
                src += 64;
                dest += 12;
            }
        }

        /// <summary>
        /// Packs 64 thirteen-bit values per batch into 13 words. The right shift on the straddling
        /// value falls by one per word, 12 down to 1, so the carried bits grow from 1 to 12. The
        /// first whole value in each word moves from bit 1 to bit 12 in step.
        /// </summary>
        private unsafe static void Compress_13b(int numBatches, uint* src, ulong* dest)
        {
            // Loop bound over whole batches; nothing is written when numBatches is not positive.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 13) | ((ulong)src[2] << 26) | ((ulong)src[3] << 39) | ((ulong)src[4] << 52);
                // src[4] at offset 52 stored 12 bits in the first word; its single remaining bit
                // becomes bit 0 here.
                dest[1] = (src[4] >> 12) | ((ulong)src[5] << 1) | ((ulong)src[6] << 14) | ((ulong)src[7] << 27) | ((ulong)src[8] << 40) | ((ulong)src[9] << 53);
                dest[2] = (src[9] >> 11) | ((ulong)src[10] << 2) | ((ulong)src[11] << 15) | ((ulong)src[12] << 28) | ((ulong)src[13] << 41) | ((ulong)src[14] << 54);
                dest[3] = (src[14] >> 10) | ((ulong)src[15] << 3) | ((ulong)src[16] << 16) | ((ulong)src[17] << 29) | ((ulong)src[18] << 42) | ((ulong)src[19] << 55);
                dest[4] = (src[19] >> 9) | ((ulong)src[20] << 4) | ((ulong)src[21] << 17) | ((ulong)src[22] << 30) | ((ulong)src[23] << 43) | ((ulong)src[24] << 56);
                dest[5] = (src[24] >> 8) | ((ulong)src[25] << 5) | ((ulong)src[26] << 18) | ((ulong)src[27] << 31) | ((ulong)src[28] << 44) | ((ulong)src[29] << 57);
                dest[6] = (src[29] >> 7) | ((ulong)src[30] << 6) | ((ulong)src[31] << 19) | ((ulong)src[32] << 32) | ((ulong)src[33] << 45) | ((ulong)src[34] << 58);
                dest[7] = (src[34] >> 6) | ((ulong)src[35] << 7) | ((ulong)src[36] << 20) | ((ulong)src[37] << 33) | ((ulong)src[38] << 46) | ((ulong)src[39] << 59);
                dest[8] = (src[39] >> 5) | ((ulong)src[40] << 8) | ((ulong)src[41] << 21) | ((ulong)src[42] << 34) | ((ulong)src[43] << 47) | ((ulong)src[44] << 60);
                dest[9] = (src[44] >> 4) | ((ulong)src[45] << 9) | ((ulong)src[46] << 22) | ((ulong)src[47] << 35) | ((ulong)src[48] << 48) | ((ulong)src[49] << 61);
                dest[10] = (src[49] >> 3) | ((ulong)src[50] << 10) | ((ulong)src[51] << 23) | ((ulong)src[52] << 36) | ((ulong)src[53] << 49) | ((ulong)src[54] << 62);
                // src[59] lands at bit 63, so only its lowest bit fits; the ulong cast keeps this
                // 63-bit shift from being cut to a uint shift of 31.
                dest[11] = (src[54] >> 2) | ((ulong)src[55] << 11) | ((ulong)src[56] << 24) | ((ulong)src[57] << 37) | ((ulong)src[58] << 50) | ((ulong)src[59] << 63);
                // src[63] at bit 51 fills bits 51 to 63, so the batch ends on a word boundary.
                dest[12] = (src[59] >> 1) | ((ulong)src[60] << 12) | ((ulong)src[61] << 25) | ((ulong)src[62] << 38) | ((ulong)src[63] << 51);

                // Advance one batch: 64 values in, 13 words out.
                src += 64;
                dest += 13;
            }
        }

        /// <summary>
        /// Packs 64 fourteen-bit values per batch into 14 words. Thirty-two values of 14 bits fill
        /// exactly 7 words, so dest[7] starts with src[32] unshifted. The second half repeats the
        /// first half's shift pattern seven words later.
        /// </summary>
        private unsafe static void Compress_14b(int numBatches, uint* src, ulong* dest)
        {
            // Bound for whole batches; non-positive numBatches leaves dest untouched.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 14) | ((ulong)src[2] << 28) | ((ulong)src[3] << 42) | ((ulong)src[4] << 56);
                // src[4] at offset 56 stored 8 bits in the first word, so src[4] >> 8 supplies its
                // top 6 and src[5] begins at bit 6.
                dest[1] = (src[4] >> 8) | ((ulong)src[5] << 6) | ((ulong)src[6] << 20) | ((ulong)src[7] << 34) | ((ulong)src[8] << 48) | ((ulong)src[9] << 62);
                dest[2] = (src[9] >> 2) | ((ulong)src[10] << 12) | ((ulong)src[11] << 26) | ((ulong)src[12] << 40) | ((ulong)src[13] << 54);
                // src[13] at offset 182, bit 54 of word 2, kept 10 bits there, leaving 4 for this
                // word.
                dest[3] = (src[13] >> 10) | ((ulong)src[14] << 4) | ((ulong)src[15] << 18) | ((ulong)src[16] << 32) | ((ulong)src[17] << 46) | ((ulong)src[18] << 60);
                dest[4] = (src[18] >> 4) | ((ulong)src[19] << 10) | ((ulong)src[20] << 24) | ((ulong)src[21] << 38) | ((ulong)src[22] << 52);
                dest[5] = (src[22] >> 12) | ((ulong)src[23] << 2) | ((ulong)src[24] << 16) | ((ulong)src[25] << 30) | ((ulong)src[26] << 44) | ((ulong)src[27] << 58);
                // src[31] at bit 50 ends exactly at bit 63, which lets the next word start fresh.
                dest[6] = (src[27] >> 6) | ((ulong)src[28] << 8) | ((ulong)src[29] << 22) | ((ulong)src[30] << 36) | ((ulong)src[31] << 50);
                dest[7] = src[32] | ((ulong)src[33] << 14) | ((ulong)src[34] << 28) | ((ulong)src[35] << 42) | ((ulong)src[36] << 56);
                dest[8] = (src[36] >> 8) | ((ulong)src[37] << 6) | ((ulong)src[38] << 20) | ((ulong)src[39] << 34) | ((ulong)src[40] << 48) | ((ulong)src[41] << 62);
                dest[9] = (src[41] >> 2) | ((ulong)src[42] << 12) | ((ulong)src[43] << 26) | ((ulong)src[44] << 40) | ((ulong)src[45] << 54);
                dest[10] = (src[45] >> 10) | ((ulong)src[46] << 4) | ((ulong)src[47] << 18) | ((ulong)src[48] << 32) | ((ulong)src[49] << 46) | ((ulong)src[50] << 60);
                dest[11] = (src[50] >> 4) | ((ulong)src[51] << 10) | ((ulong)src[52] << 24) | ((ulong)src[53] << 38) | ((ulong)src[54] << 52);
                dest[12] = (src[54] >> 12) | ((ulong)src[55] << 2) | ((ulong)src[56] << 16) | ((ulong)src[57] << 30) | ((ulong)src[58] << 44) | ((ulong)src[59] << 58);
                dest[13] = (src[59] >> 6) | ((ulong)src[60] << 8) | ((ulong)src[61] << 22) | ((ulong)src[62] << 36) | ((ulong)src[63] << 50);

                // 64 values in, 14 words out per pass.
                src += 64;
                dest += 14;
            }
        }

        /// <summary>
        /// Packs 64 fifteen-bit values per batch into 15 words. Fifteen is odd, so fields line up
        /// with a word start again only at the end of the batch. The carry shift grows by 4 from
        /// word to word, wrapping modulo 15: 4, 8, 12, then 1 at dest[4].
        /// </summary>
        private unsafe static void Compress_15b(int numBatches, uint* src, ulong* dest)
        {
            // Whole batches only; zero or negative numBatches writes nothing.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 15) | ((ulong)src[2] << 30) | ((ulong)src[3] << 45) | ((ulong)src[4] << 60);
                dest[1] = (src[4] >> 4) | ((ulong)src[5] << 11) | ((ulong)src[6] << 26) | ((ulong)src[7] << 41) | ((ulong)src[8] << 56);
                dest[2] = (src[8] >> 8) | ((ulong)src[9] << 7) | ((ulong)src[10] << 22) | ((ulong)src[11] << 37) | ((ulong)src[12] << 52);
                // src[17] begins at offset 255, bit 63 of this word, so only its lowest bit is
                // stored here and the other 14 open the next word.
                dest[3] = (src[12] >> 12) | ((ulong)src[13] << 3) | ((ulong)src[14] << 18) | ((ulong)src[15] << 33) | ((ulong)src[16] << 48) | ((ulong)src[17] << 63);
                dest[4] = (src[17] >> 1) | ((ulong)src[18] << 14) | ((ulong)src[19] << 29) | ((ulong)src[20] << 44) | ((ulong)src[21] << 59);
                dest[5] = (src[21] >> 5) | ((ulong)src[22] << 10) | ((ulong)src[23] << 25) | ((ulong)src[24] << 40) | ((ulong)src[25] << 55);
                dest[6] = (src[25] >> 9) | ((ulong)src[26] << 6) | ((ulong)src[27] << 21) | ((ulong)src[28] << 36) | ((ulong)src[29] << 51);
                dest[7] = (src[29] >> 13) | ((ulong)src[30] << 2) | ((ulong)src[31] << 17) | ((ulong)src[32] << 32) | ((ulong)src[33] << 47) | ((ulong)src[34] << 62);
                dest[8] = (src[34] >> 2) | ((ulong)src[35] << 13) | ((ulong)src[36] << 28) | ((ulong)src[37] << 43) | ((ulong)src[38] << 58);
                dest[9] = (src[38] >> 6) | ((ulong)src[39] << 9) | ((ulong)src[40] << 24) | ((ulong)src[41] << 39) | ((ulong)src[42] << 54);
                dest[10] = (src[42] >> 10) | ((ulong)src[43] << 5) | ((ulong)src[44] << 20) | ((ulong)src[45] << 35) | ((ulong)src[46] << 50);
                // src[46] at offset 690, bit 50 of word 10, stored 14 bits there; one bit remains,
                // so src[47] starts at bit 1.
                dest[11] = (src[46] >> 14) | ((ulong)src[47] << 1) | ((ulong)src[48] << 16) | ((ulong)src[49] << 31) | ((ulong)src[50] << 46) | ((ulong)src[51] << 61);
                dest[12] = (src[51] >> 3) | ((ulong)src[52] << 12) | ((ulong)src[53] << 27) | ((ulong)src[54] << 42) | ((ulong)src[55] << 57);
                dest[13] = (src[55] >> 7) | ((ulong)src[56] << 8) | ((ulong)src[57] << 23) | ((ulong)src[58] << 38) | ((ulong)src[59] << 53);
                // src[63] at bit 49 fills through bit 63, ending the batch on a word boundary.
                dest[14] = (src[59] >> 11) | ((ulong)src[60] << 4) | ((ulong)src[61] << 19) | ((ulong)src[62] << 34) | ((ulong)src[63] << 49);

                // One batch consumed and 15 words written.
                src += 64;
                dest += 15;
            }
        }

        /// <summary>
        /// Packs 64 sixteen-bit values per batch into 16 words. Four values fill a word exactly, so
        /// no value straddles a boundary. Word k holds src[4k] to src[4k+3] at bits 0, 16, 32 and
        /// 48.
        /// </summary>
        private unsafe static void Compress_16b(int numBatches, uint* src, ulong* dest)
        {
            // Loop bound over whole batches; a non-positive numBatches writes nothing.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 16) | ((ulong)src[2] << 32) | ((ulong)src[3] << 48);
                // No carries are needed at this width; for example, src[5] = 0xABCD lands in bits
                // 16 to 31 of dest[1].
                dest[1] = src[4] | ((ulong)src[5] << 16) | ((ulong)src[6] << 32) | ((ulong)src[7] << 48);
                dest[2] = src[8] | ((ulong)src[9] << 16) | ((ulong)src[10] << 32) | ((ulong)src[11] << 48);
                dest[3] = src[12] | ((ulong)src[13] << 16) | ((ulong)src[14] << 32) | ((ulong)src[15] << 48);
                dest[4] = src[16] | ((ulong)src[17] << 16) | ((ulong)src[18] << 32) | ((ulong)src[19] << 48);
                dest[5] = src[20] | ((ulong)src[21] << 16) | ((ulong)src[22] << 32) | ((ulong)src[23] << 48);
                dest[6] = src[24] | ((ulong)src[25] << 16) | ((ulong)src[26] << 32) | ((ulong)src[27] << 48);
                dest[7] = src[28] | ((ulong)src[29] << 16) | ((ulong)src[30] << 32) | ((ulong)src[31] << 48);
                dest[8] = src[32] | ((ulong)src[33] << 16) | ((ulong)src[34] << 32) | ((ulong)src[35] << 48);
                dest[9] = src[36] | ((ulong)src[37] << 16) | ((ulong)src[38] << 32) | ((ulong)src[39] << 48);
                dest[10] = src[40] | ((ulong)src[41] << 16) | ((ulong)src[42] << 32) | ((ulong)src[43] << 48);
                dest[11] = src[44] | ((ulong)src[45] << 16) | ((ulong)src[46] << 32) | ((ulong)src[47] << 48);
                dest[12] = src[48] | ((ulong)src[49] << 16) | ((ulong)src[50] << 32) | ((ulong)src[51] << 48);
                dest[13] = src[52] | ((ulong)src[53] << 16) | ((ulong)src[54] << 32) | ((ulong)src[55] << 48);
                dest[14] = src[56] | ((ulong)src[57] << 16) | ((ulong)src[58] << 32) | ((ulong)src[59] << 48);
                dest[15] = src[60] | ((ulong)src[61] << 16) | ((ulong)src[62] << 32) | ((ulong)src[63] << 48);

                // 64 values in, 16 words out per pass.
                src += 64;
                dest += 16;
            }
        }

        /// <summary>
        /// Packs 64 seventeen-bit values per batch into 17 words. The carry shift falls by 4 per
        /// word, wrapping modulo 17: 13, 9, 5, 1, then 14 at dest[5]. Seventeen is odd, so the
        /// fields meet a word start again only at the end of the batch.
        /// </summary>
        private unsafe static void Compress_17b(int numBatches, uint* src, ulong* dest)
        {
            // Whole batches only; nothing is written for zero or negative numBatches.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 17) | ((ulong)src[2] << 34) | ((ulong)src[3] << 51);
                dest[1] = (src[3] >> 13) | ((ulong)src[4] << 4) | ((ulong)src[5] << 21) | ((ulong)src[6] << 38) | ((ulong)src[7] << 55);
                dest[2] = (src[7] >> 9) | ((ulong)src[8] << 8) | ((ulong)src[9] << 25) | ((ulong)src[10] << 42) | ((ulong)src[11] << 59);
                // src[15] at offset 255 has only its low bit in this word, at bit 63.
                dest[3] = (src[11] >> 5) | ((ulong)src[12] << 12) | ((ulong)src[13] << 29) | ((ulong)src[14] << 46) | ((ulong)src[15] << 63);
                // This word opens with the other 16 bits of src[15], so src[16] starts at bit 16,
                // and src[18] at bit 50 can store only 14 bits.
                dest[4] = (src[15] >> 1) | ((ulong)src[16] << 16) | ((ulong)src[17] << 33) | ((ulong)src[18] << 50);
                dest[5] = (src[18] >> 14) | ((ulong)src[19] << 3) | ((ulong)src[20] << 20) | ((ulong)src[21] << 37) | ((ulong)src[22] << 54);
                dest[6] = (src[22] >> 10) | ((ulong)src[23] << 7) | ((ulong)src[24] << 24) | ((ulong)src[25] << 41) | ((ulong)src[26] << 58);
                dest[7] = (src[26] >> 6) | ((ulong)src[27] << 11) | ((ulong)src[28] << 28) | ((ulong)src[29] << 45) | ((ulong)src[30] << 62);
                dest[8] = (src[30] >> 2) | ((ulong)src[31] << 15) | ((ulong)src[32] << 32) | ((ulong)src[33] << 49);
                dest[9] = (src[33] >> 15) | ((ulong)src[34] << 2) | ((ulong)src[35] << 19) | ((ulong)src[36] << 36) | ((ulong)src[37] << 53);
                dest[10] = (src[37] >> 11) | ((ulong)src[38] << 6) | ((ulong)src[39] << 23) | ((ulong)src[40] << 40) | ((ulong)src[41] << 57);
                dest[11] = (src[41] >> 7) | ((ulong)src[42] << 10) | ((ulong)src[43] << 27) | ((ulong)src[44] << 44) | ((ulong)src[45] << 61);
                dest[12] = (src[45] >> 3) | ((ulong)src[46] << 14) | ((ulong)src[47] << 31) | ((ulong)src[48] << 48);
                // src[48] at offset 816, bit 48 of word 12, stored 16 bits in the previous word;
                // only its top bit is left for bit 0 here.
                dest[13] = (src[48] >> 16) | ((ulong)src[49] << 1) | ((ulong)src[50] << 18) | ((ulong)src[51] << 35) | ((ulong)src[52] << 52);
                dest[14] = (src[52] >> 12) | ((ulong)src[53] << 5) | ((ulong)src[54] << 22) | ((ulong)src[55] << 39) | ((ulong)src[56] << 56);
                dest[15] = (src[56] >> 8) | ((ulong)src[57] << 9) | ((ulong)src[58] << 26) | ((ulong)src[59] << 43) | ((ulong)src[60] << 60);
                // src[63] at bit 47 fills through bit 63, so the next batch starts word-aligned.
                dest[16] = (src[60] >> 4) | ((ulong)src[61] << 13) | ((ulong)src[62] << 30) | ((ulong)src[63] << 47);

                // Advance one batch: 64 values in, 17 words out.
                src += 64;
                dest += 17;
            }
        }

        /// <summary>
        /// Packs 64 eighteen-bit values per batch into 18 words. Thirty-two values of 18 bits fill
        /// exactly 9 words, so dest[9] starts with src[32] unshifted. The second half reuses the
        /// first half's shifts nine words later.
        /// </summary>
        private unsafe static void Compress_18b(int numBatches, uint* src, ulong* dest)
        {
            // Source bound for whole batches; non-positive numBatches leaves dest untouched.
            uint* srcEnd = src + 64 * numBatches;

            while (src < srcEnd)
            {
                *dest = src[0] | ((ulong)src[1] << 18) | ((ulong)src[2] << 36) | ((ulong)src[3] << 54);
                // src[3] at offset 54 stored 10 bits in the first word, leaving 8, so src[4]
                // begins at bit 8.
                dest[1] = (src[3] >> 10) | ((ulong)src[4] << 8) | ((ulong)src[5] << 26) | ((ulong)src[6] << 44) | ((ulong)src[7] << 62);
                dest[2] = (src[7] >> 2) | ((ulong)src[8] << 16) | ((ulong)src[9] << 34) | ((ulong)src[10] << 52);
                dest[3] = (src[10] >> 12) | ((ulong)src[11] << 6) | ((ulong)src[12] << 24) | ((ulong)src[13] << 42) | ((ulong)src[14] << 60);
                dest[4] = (src[14] >> 4) | ((ulong)src[15] << 14) | ((ulong)src[16] << 32) | ((ulong)src[17] << 50);
                dest[5] = (src[17] >> 14) | ((ulong)src[18] << 4) | ((ulong)src[19] << 22) | ((ulong)src[20] << 40) | ((ulong)src[21] << 58);
                dest[6] = (src[21] >> 6) | ((ulong)src[22] << 12) | ((ulong)src[23] << 30) | ((ulong)src[24] << 48);
                // src[24] at offset 432, bit 48 of word 6, kept 16 bits there; src[24] >> 16
                // brings its last 2 bits, putting src[25] at bit 2.
                dest[7] = (src[24] >> 16) | ((ulong)src[25] << 2) | ((ulong)src[26] << 20) | ((ulong)src[27] << 38) | ((ulong)src[28] << 56);
                // src[31] at bit 46 ends at bit 63, closing the first half on a word boundary.
                dest[8] = (src[28] >> 8) | ((ulong)src[29] << 10) | ((ulong)src[30] << 28) | ((ulong)src[31] << 46);
                dest[9] = src[32] | ((ulong)src[33] << 18) | ((ulong)src[34] << 36) | ((ulong)src[35] << 54);
                dest[10] = (src[35] >> 10) | ((ulong)src[36] << 8) | ((ulong)src[37] << 26) | ((ulong)src[38] << 44) | ((ulong)src[39] << 62);
                dest[11] = (src[39] >> 2) | ((ulong)src[40] << 16) | ((ulong)src[41] << 34) | ((ulong)src[42] << 52);
                dest[12] = (src[42] >> 12) | ((ulong)src[43] << 6) | ((ulong)src[44] << 24) | ((ulong)src[45] << 42) | ((ulong)src[46] << 60);
                dest[13] = (src[46] >> 4) | ((ulong)src[47] << 14) | ((ulong)src[48] << 32) | ((ulong)src[49] << 50);
                dest[14] = (src[49] >> 14) | ((ulong)src[50] << 4) | ((ulong)src[51] << 22) | ((ulong)src[52] << 40) | ((ulong)src[53] << 58);
                dest[15] = (src[53] >> 6) | ((ulong)src[54] << 12) | ((ulong)src[55] << 30) | ((ulong)src[56] << 48);
                dest[16] = (src[56] >> 16) | ((ulong)src[57] << 2) | ((ulong)src[58] << 20) | ((ulong)src[59] << 38) | ((ulong)src[60] << 56);
                // src[63] at bit 46 fills through bit 63, ending the batch word-aligned.
                dest[17] = (src[60] >> 8) | ((ulong)src[61] << 10) | ((ulong)src[62] << 28) | ((ulong)src[63] << 46);

                // 64 values in, 18 words out per pass.
                src += 64;
                dest += 18;
            }
        }
        #endregion
    }
}
