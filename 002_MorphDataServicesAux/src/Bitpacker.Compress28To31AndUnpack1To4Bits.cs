/*
 * Packs blocks of 64 unsigned integers with 28 to 31 significant bits into consecutive 64-bit
 * words, and expands blocks of 1- to 4-bit fields back into 64 ints. Both directions use the same
 * layout. Value i of a block sits at bit i × width of the block's bit stream, counting from the
 * least significant bit of the first word, and a value that crosses a word boundary is split
 * between the top of one word and the bottom of the next. A block of 64 values of width w takes
 * exactly w words, so each method moves its source and destination pointers by fixed amounts per
 * batch and keeps no state between batches. All methods work on raw pointers with no bounds
 * checks, so the caller supplies buffers sized for numBatches full blocks; a count of zero or less
 * writes nothing.
 */
namespace Morph.DataServices.Aux;

public static partial class Bitpacker
{
   /// <summary>
   /// Writes 28 words per batch of 64 inputs, since 64 × 28 bits = 28 × 64 bits. Inputs are ORed in
   /// without a mask, so each must already fit in 28 bits; any higher bit would land in a
   /// neighbouring value's field. src must be readable for numBatches × 64 uints and dest writable
   /// for numBatches × 28 ulongs.
   /// </summary>
   private static unsafe void Compress_28b(int numBatches, uint* src, ulong* dest)
    {
        // End pointer for the loop; for numBatches of zero or less it is not past src, so the loop
        // body never runs.
        var srcEnd = src + numBatches * 64;
        // Each pass packs one batch. Values are widened to ulong before shifting so that bits
        // moved past position 31 are kept. A left shift pushes the excess bits of a split value
        // off the top of the word, and the next word recovers them with a right shift. The first
        // word holds src[0] at bits 0-27, src[1] at 28-55 and the low 8 bits of src[2] at 56-63.
        while (src < srcEnd)
        {
            *dest = (src[0] | (ulong)src[1] << 28 | (ulong)src[2] << 56);
            // The 20 bits of src[2] that did not fit are shifted down by 8 to open this word, so
            // the value continues where the previous word stopped. Example: bit 0 of src[2] went
            // to bit 56 of the previous word, and bit 24 of src[2] lands at bit 16 here.
            dest[1] = ((ulong)src[2] >> 8 | (ulong)src[3] << 20 | (ulong)src[4] << 48);
            dest[2] = ((ulong)src[4] >> 16 | (ulong)src[5] << 12 | (ulong)src[6] << 40);
            // Four values meet here: the last 4 bits of src[6], src[7] whole at bit 4, src[8]
            // whole at bit 32, and the low 4 bits of src[9] at bit 60.
            dest[3] = ((ulong)src[6] >> 24 | (ulong)src[7] << 4 | (ulong)src[8] << 32 | (ulong)src[9] << 60);
            dest[4] = ((ulong)src[9] >> 4 | (ulong)src[10] << 24 | (ulong)src[11] << 52);
            dest[5] = ((ulong)src[11] >> 12 | (ulong)src[12] << 16 | (ulong)src[13] << 44);
            // src[15] ends exactly at bit 63 (36 + 28 = 64), so seven words hold exactly 16 values
            // and the next word starts on a fresh value with nothing carried over.
            dest[6] = ((ulong)src[13] >> 20 | (ulong)src[14] << 8 | (ulong)src[15] << 36);
            // Same seven-word pattern as the first group with source indices offset by 16; it
            // repeats four times per batch.
            dest[7] = (src[16] | (ulong)src[17] << 28 | (ulong)src[18] << 56);
            dest[8] = ((ulong)src[18] >> 8 | (ulong)src[19] << 20 | (ulong)src[20] << 48);
            dest[9] = ((ulong)src[20] >> 16 | (ulong)src[21] << 12 | (ulong)src[22] << 40);
            dest[10] = ((ulong)src[22] >> 24 | (ulong)src[23] << 4 | (ulong)src[24] << 32 | (ulong)src[25] << 60);
            dest[11] = ((ulong)src[25] >> 4 | (ulong)src[26] << 24 | (ulong)src[27] << 52);
            dest[12] = ((ulong)src[27] >> 12 | (ulong)src[28] << 16 | (ulong)src[29] << 44);
            dest[13] = ((ulong)src[29] >> 20 | (ulong)src[30] << 8 | (ulong)src[31] << 36);
            // Third group: src[32] to src[47] into dest[14] to dest[20].
            dest[14] = (src[32] | (ulong)src[33] << 28 | (ulong)src[34] << 56);
            dest[15] = ((ulong)src[34] >> 8 | (ulong)src[35] << 20 | (ulong)src[36] << 48);
            dest[16] = ((ulong)src[36] >> 16 | (ulong)src[37] << 12 | (ulong)src[38] << 40);
            dest[17] = ((ulong)src[38] >> 24 | (ulong)src[39] << 4 | (ulong)src[40] << 32 | (ulong)src[41] << 60);
            dest[18] = ((ulong)src[41] >> 4 | (ulong)src[42] << 24 | (ulong)src[43] << 52);
            dest[19] = ((ulong)src[43] >> 12 | (ulong)src[44] << 16 | (ulong)src[45] << 44);
            dest[20] = ((ulong)src[45] >> 20 | (ulong)src[46] << 8 | (ulong)src[47] << 36);
            // Fourth and last group: src[48] to src[63] into dest[21] to dest[27].
            dest[21] = (src[48] | (ulong)src[49] << 28 | (ulong)src[50] << 56);
            dest[22] = ((ulong)src[50] >> 8 | (ulong)src[51] << 20 | (ulong)src[52] << 48);
            dest[23] = ((ulong)src[52] >> 16 | (ulong)src[53] << 12 | (ulong)src[54] << 40);
            dest[24] = ((ulong)src[54] >> 24 | (ulong)src[55] << 4 | (ulong)src[56] << 32 | (ulong)src[57] << 60);
            dest[25] = ((ulong)src[57] >> 4 | (ulong)src[58] << 24 | (ulong)src[59] << 52);
            dest[26] = ((ulong)src[59] >> 12 | (ulong)src[60] << 16 | (ulong)src[61] << 44);
            // src[63] fills bits 36-63, so the batch ends on a word boundary.
            dest[27] = ((ulong)src[61] >> 20 | (ulong)src[62] << 8 | (ulong)src[63] << 36);

            // Move to the next batch: 64 inputs consumed and 28 words produced.
            src += 64;
            dest += 28;
        }
    }
    /// <summary>
    /// Same layout with 29-bit fields, 29 words per 64 inputs. 29 and 64 share no factor, so no
    /// word before the last ends on a value boundary. Unlike the 28- and 30-bit versions there is
    /// no repeating group within the batch, and each word has its own set of shifts. Inputs are not
    /// masked and must fit in 29 bits.
    /// </summary>
    private static unsafe void Compress_29b(int numBatches, uint* src, ulong* dest)
    {
        var srcEnd = src + numBatches * 64;
        // First word: src[0] at bits 0-28, src[1] at 29-57 and the low 6 bits of src[2] at 58-63.
        while (src < srcEnd)
        {
            *dest = (src[0] | (ulong)src[1] << 29 | (ulong)src[2] << 58);
            // The shifts follow the running bit offset. src[2] started at 58, so 6 of its bits
            // went into the previous word and the other 23 open this one, which puts src[3] at 23
            // and src[4] at 52.
            dest[1] = ((ulong)src[2] >> 6 | (ulong)src[3] << 23 | (ulong)src[4] << 52);
            dest[2] = ((ulong)src[4] >> 12 | (ulong)src[5] << 17 | (ulong)src[6] << 46);
            dest[3] = ((ulong)src[6] >> 18 | (ulong)src[7] << 11 | (ulong)src[8] << 40);
            // Four values share this word: 5 remaining bits of src[8], src[9] at 5, src[10] at 34,
            // and only the lowest bit of src[11] at 63. The next word shifts src[11] right by 1 to
            // pick up its other 28 bits.
            dest[4] = ((ulong)src[8] >> 24 | (ulong)src[9] << 5 | (ulong)src[10] << 34 | (ulong)src[11] << 63);
            dest[5] = ((ulong)src[11] >> 1 | (ulong)src[12] << 28 | (ulong)src[13] << 57);
            dest[6] = ((ulong)src[13] >> 7 | (ulong)src[14] << 22 | (ulong)src[15] << 51);
            dest[7] = ((ulong)src[15] >> 13 | (ulong)src[16] << 16 | (ulong)src[17] << 45);
            dest[8] = ((ulong)src[17] >> 19 | (ulong)src[18] << 10 | (ulong)src[19] << 39);
            // Another four-value word: 4 leftover bits of src[19], then the low 2 bits of src[22]
            // at 62, whose other 27 bits open the next word.
            dest[9] = ((ulong)src[19] >> 25 | (ulong)src[20] << 4 | (ulong)src[21] << 33 | (ulong)src[22] << 62);
            dest[10] = ((ulong)src[22] >> 2 | (ulong)src[23] << 27 | (ulong)src[24] << 56);
            dest[11] = ((ulong)src[24] >> 8 | (ulong)src[25] << 21 | (ulong)src[26] << 50);
            dest[12] = ((ulong)src[26] >> 14 | (ulong)src[27] << 15 | (ulong)src[28] << 44);
            dest[13] = ((ulong)src[28] >> 20 | (ulong)src[29] << 9 | (ulong)src[30] << 38);
            dest[14] = ((ulong)src[30] >> 26 | (ulong)src[31] << 3 | (ulong)src[32] << 32 | (ulong)src[33] << 61);
            dest[15] = ((ulong)src[33] >> 3 | (ulong)src[34] << 26 | (ulong)src[35] << 55);
            dest[16] = ((ulong)src[35] >> 9 | (ulong)src[36] << 20 | (ulong)src[37] << 49);
            dest[17] = ((ulong)src[37] >> 15 | (ulong)src[38] << 14 | (ulong)src[39] << 43);
            dest[18] = ((ulong)src[39] >> 21 | (ulong)src[40] << 8 | (ulong)src[41] << 37);
            dest[19] = ((ulong)src[41] >> 27 | (ulong)src[42] << 2 | (ulong)src[43] << 31 | (ulong)src[44] << 60);
            dest[20] = ((ulong)src[44] >> 4 | (ulong)src[45] << 25 | (ulong)src[46] << 54);
            dest[21] = ((ulong)src[46] >> 10 | (ulong)src[47] << 19 | (ulong)src[48] << 48);
            dest[22] = ((ulong)src[48] >> 16 | (ulong)src[49] << 13 | (ulong)src[50] << 42);
            dest[23] = ((ulong)src[50] >> 22 | (ulong)src[51] << 7 | (ulong)src[52] << 36);
            // Only the top bit of src[52] is left (a 29-bit value shifted right by 28). src[53]
            // and src[54] fit whole, and 5 bits of src[55] fill the top.
            dest[24] = ((ulong)src[52] >> 28 | (ulong)src[53] << 1 | (ulong)src[54] << 30 | (ulong)src[55] << 59);
            dest[25] = ((ulong)src[55] >> 5 | (ulong)src[56] << 24 | (ulong)src[57] << 53);
            dest[26] = ((ulong)src[57] >> 11 | (ulong)src[58] << 18 | (ulong)src[59] << 47);
            dest[27] = ((ulong)src[59] >> 17 | (ulong)src[60] << 12 | (ulong)src[61] << 41);
            // src[63] takes bits 35-63, so the batch closes exactly at the end of its 29th word.
            dest[28] = ((ulong)src[61] >> 23 | (ulong)src[62] << 6 | (ulong)src[63] << 35);

            // Advance one batch: 64 inputs in, 29 words out.
            src += 64;
            dest += 29;
        }
    }
    /// <summary>
    /// 30-bit fields, 30 words per 64 inputs. Since 32 × 30 = 15 × 64, the batch splits into two
    /// identical halves of 15 words. Inputs must fit in 30 bits because they are ORed in unmasked.
    /// </summary>
    private static unsafe void Compress_30b(int numBatches, uint* src, ulong* dest)
    {
        var srcEnd = src + numBatches * 64;
        // First word: src[0] at bits 0-29, src[1] at 30-59 and the low 4 bits of src[2] at 60-63.
        // Each later word in the half shifts its leftover value right by 4 more.
        while (src < srcEnd)
        {
            *dest = (src[0] | (ulong)src[1] << 30 | (ulong)src[2] << 60);
            dest[1] = ((ulong)src[2] >> 4 | (ulong)src[3] << 26 | (ulong)src[4] << 56);
            dest[2] = ((ulong)src[4] >> 8 | (ulong)src[5] << 22 | (ulong)src[6] << 52);
            dest[3] = ((ulong)src[6] >> 12 | (ulong)src[7] << 18 | (ulong)src[8] << 48);
            dest[4] = ((ulong)src[8] >> 16 | (ulong)src[9] << 14 | (ulong)src[10] << 44);
            dest[5] = ((ulong)src[10] >> 20 | (ulong)src[11] << 10 | (ulong)src[12] << 40);
            dest[6] = ((ulong)src[12] >> 24 | (ulong)src[13] << 6 | (ulong)src[14] << 36);
            // The leftover shift has reached 28, so only 2 bits of src[14] remain. src[15] goes at
            // 2, src[16] at 32, and the low 2 bits of src[17] at 62.
            dest[7] = ((ulong)src[14] >> 28 | (ulong)src[15] << 2 | (ulong)src[16] << 32 | (ulong)src[17] << 62);
            dest[8] = ((ulong)src[17] >> 2 | (ulong)src[18] << 28 | (ulong)src[19] << 58);
            dest[9] = ((ulong)src[19] >> 6 | (ulong)src[20] << 24 | (ulong)src[21] << 54);
            dest[10] = ((ulong)src[21] >> 10 | (ulong)src[22] << 20 | (ulong)src[23] << 50);
            dest[11] = ((ulong)src[23] >> 14 | (ulong)src[24] << 16 | (ulong)src[25] << 46);
            dest[12] = ((ulong)src[25] >> 18 | (ulong)src[26] << 12 | (ulong)src[27] << 42);
            dest[13] = ((ulong)src[27] >> 22 | (ulong)src[28] << 8 | (ulong)src[29] << 38);
            // src[31] ends at bit 63 (34 + 30), closing the first half with no carry.
            dest[14] = ((ulong)src[29] >> 26 | (ulong)src[30] << 4 | (ulong)src[31] << 34);
            // The second half repeats the first with source indices offset by 32.
            dest[15] = (src[32] | (ulong)src[33] << 30 | (ulong)src[34] << 60);
            dest[16] = ((ulong)src[34] >> 4 | (ulong)src[35] << 26 | (ulong)src[36] << 56);
            dest[17] = ((ulong)src[36] >> 8 | (ulong)src[37] << 22 | (ulong)src[38] << 52);
            dest[18] = ((ulong)src[38] >> 12 | (ulong)src[39] << 18 | (ulong)src[40] << 48);
            dest[19] = ((ulong)src[40] >> 16 | (ulong)src[41] << 14 | (ulong)src[42] << 44);
            dest[20] = ((ulong)src[42] >> 20 | (ulong)src[43] << 10 | (ulong)src[44] << 40);
            dest[21] = ((ulong)src[44] >> 24 | (ulong)src[45] << 6 | (ulong)src[46] << 36);
            dest[22] = ((ulong)src[46] >> 28 | (ulong)src[47] << 2 | (ulong)src[48] << 32 | (ulong)src[49] << 62);
            dest[23] = ((ulong)src[49] >> 2 | (ulong)src[50] << 28 | (ulong)src[51] << 58);
            dest[24] = ((ulong)src[51] >> 6 | (ulong)src[52] << 24 | (ulong)src[53] << 54);
            dest[25] = ((ulong)src[53] >> 10 | (ulong)src[54] << 20 | (ulong)src[55] << 50);
            dest[26] = ((ulong)src[55] >> 14 | (ulong)src[56] << 16 | (ulong)src[57] << 46);
            dest[27] = ((ulong)src[57] >> 18 | (ulong)src[58] << 12 | (ulong)src[59] << 42);
            dest[28] = ((ulong)src[59] >> 22 | (ulong)src[60] << 8 | (ulong)src[61] << 38);
            // Last word: 4 leftover bits of src[61], src[62] at 4, src[63] at 34-63.
            dest[29] = ((ulong)src[61] >> 26 | (ulong)src[62] << 4 | (ulong)src[63] << 34);

            // Advance one batch: 64 inputs in, 30 words out.
            src += 64;
            dest += 30;
        }
    }
    /// <summary>
    /// 31-bit fields, 31 words per 64 inputs. As with 29 bits, the width shares no factor with 64,
    /// so there is no inner repeat. The right shift of the split value grows by 2 per word until it
    /// wraps at dest[15]. Inputs must fit in 31 bits.
    /// </summary>
    private static unsafe void Compress_31b(int numBatches, uint* src, ulong* dest)
    {
        var srcEnd = src + numBatches * 64;
        while (src < srcEnd)
        {
            *dest = (src[0] | (ulong)src[1] << 31 | (ulong)src[2] << 62);
            dest[1] = ((ulong)src[2] >> 2 | (ulong)src[3] << 29 | (ulong)src[4] << 60);
            dest[2] = ((ulong)src[4] >> 4 | (ulong)src[5] << 27 | (ulong)src[6] << 58);
            dest[3] = ((ulong)src[6] >> 6 | (ulong)src[7] << 25 | (ulong)src[8] << 56);
            dest[4] = ((ulong)src[8] >> 8 | (ulong)src[9] << 23 | (ulong)src[10] << 54);
            dest[5] = ((ulong)src[10] >> 10 | (ulong)src[11] << 21 | (ulong)src[12] << 52);
            dest[6] = ((ulong)src[12] >> 12 | (ulong)src[13] << 19 | (ulong)src[14] << 50);
            dest[7] = ((ulong)src[14] >> 14 | (ulong)src[15] << 17 | (ulong)src[16] << 48);
            dest[8] = ((ulong)src[16] >> 16 | (ulong)src[17] << 15 | (ulong)src[18] << 46);
            dest[9] = ((ulong)src[18] >> 18 | (ulong)src[19] << 13 | (ulong)src[20] << 44);
            dest[10] = ((ulong)src[20] >> 20 | (ulong)src[21] << 11 | (ulong)src[22] << 42);
            dest[11] = ((ulong)src[22] >> 22 | (ulong)src[23] << 9 | (ulong)src[24] << 40);
            dest[12] = ((ulong)src[24] >> 24 | (ulong)src[25] << 7 | (ulong)src[26] << 38);
            dest[13] = ((ulong)src[26] >> 26 | (ulong)src[27] << 5 | (ulong)src[28] << 36);
            dest[14] = ((ulong)src[28] >> 28 | (ulong)src[29] << 3 | (ulong)src[30] << 34);
            // Wrap point: only the top bit of src[30] is left, src[31] and src[32] fit whole at 1
            // and 32, and the lowest bit of src[33] goes to 63. From the next word the leftover
            // shift restarts at 1 and again grows by 2.
            dest[15] = ((ulong)src[30] >> 30 | (ulong)src[31] << 1 | (ulong)src[32] << 32 | (ulong)src[33] << 63);
            dest[16] = ((ulong)src[33] >> 1 | (ulong)src[34] << 30 | (ulong)src[35] << 61);
            dest[17] = ((ulong)src[35] >> 3 | (ulong)src[36] << 28 | (ulong)src[37] << 59);
            dest[18] = ((ulong)src[37] >> 5 | (ulong)src[38] << 26 | (ulong)src[39] << 57);
            dest[19] = ((ulong)src[39] >> 7 | (ulong)src[40] << 24 | (ulong)src[41] << 55);
            dest[20] = ((ulong)src[41] >> 9 | (ulong)src[42] << 22 | (ulong)src[43] << 53);
            dest[21] = ((ulong)src[43] >> 11 | (ulong)src[44] << 20 | (ulong)src[45] << 51);
            dest[22] = ((ulong)src[45] >> 13 | (ulong)src[46] << 18 | (ulong)src[47] << 49);
            dest[23] = ((ulong)src[47] >> 15 | (ulong)src[48] << 16 | (ulong)src[49] << 47);
            dest[24] = ((ulong)src[49] >> 17 | (ulong)src[50] << 14 | (ulong)src[51] << 45);
            dest[25] = ((ulong)src[51] >> 19 | (ulong)src[52] << 12 | (ulong)src[53] << 43);
            dest[26] = ((ulong)src[53] >> 21 | (ulong)src[54] << 10 | (ulong)src[55] << 41);
            dest[27] = ((ulong)src[55] >> 23 | (ulong)src[56] << 8 | (ulong)src[57] << 39);
            dest[28] = ((ulong)src[57] >> 25 | (ulong)src[58] << 6 | (ulong)src[59] << 37);
            dest[29] = ((ulong)src[59] >> 27 | (ulong)src[60] << 4 | (ulong)src[61] << 35);
            // Last word: 2 leftover bits of src[61], src[62] at 2, and src[63] at 33-63.
            dest[30] = ((ulong)src[61] >> 29 | (ulong)src[62] << 2 | (ulong)src[63] << 33);

            // Advance one batch: 64 inputs in, 31 words out.
            src += 64;
            dest += 31;
        }
    }
    /// <summary>
    /// Expands numBatches words into numBatches × 64 ints, one bit each. Bit i of a word becomes
    /// dest[i], so every result is 0 or 1. dest must be writable for numBatches × 64 ints.
    /// </summary>
    private static unsafe void Unpack64Integers_1b(int numBatches, ulong* src, int* dest)
    {
        // numRLoops only counts batches. The pointers themselves move at the end of each pass, so
        // all indexing in the body is relative to the current batch.
        for (var numRLoops = 0; numRLoops < numBatches; numRLoops++)
        {
            // The word is read once, and each output is a shift followed by a mask of 1.
            var v0 = *src;
            *dest = (int)(v0 & 1UL);
            dest[1] = (int)(v0 >> 1 & 1UL);
            dest[2] = (int)(v0 >> 2 & 1UL);
            dest[3] = (int)(v0 >> 3 & 1UL);
            dest[4] = (int)(v0 >> 4 & 1UL);
            dest[5] = (int)(v0 >> 5 & 1UL);
            dest[6] = (int)(v0 >> 6 & 1UL);
            dest[7] = (int)(v0 >> 7 & 1UL);
            dest[8] = (int)(v0 >> 8 & 1UL);
            dest[9] = (int)(v0 >> 9 & 1UL);
            dest[10] = (int)(v0 >> 10 & 1UL);
            dest[11] = (int)(v0 >> 11 & 1UL);
            dest[12] = (int)(v0 >> 12 & 1UL);
            dest[13] = (int)(v0 >> 13 & 1UL);
            dest[14] = (int)(v0 >> 14 & 1UL);
            dest[15] = (int)(v0 >> 15 & 1UL);
            dest[16] = (int)(v0 >> 16 & 1UL);
            dest[17] = (int)(v0 >> 17 & 1UL);
            dest[18] = (int)(v0 >> 18 & 1UL);
            dest[19] = (int)(v0 >> 19 & 1UL);
            dest[20] = (int)(v0 >> 20 & 1UL);
            dest[21] = (int)(v0 >> 21 & 1UL);
            dest[22] = (int)(v0 >> 22 & 1UL);
            dest[23] = (int)(v0 >> 23 & 1UL);
            dest[24] = (int)(v0 >> 24 & 1UL);
            dest[25] = (int)(v0 >> 25 & 1UL);
            dest[26] = (int)(v0 >> 26 & 1UL);
            dest[27] = (int)(v0 >> 27 & 1UL);
            dest[28] = (int)(v0 >> 28 & 1UL);
            dest[29] = (int)(v0 >> 29 & 1UL);
            dest[30] = (int)(v0 >> 30 & 1UL);
            dest[31] = (int)(v0 >> 31 & 1UL);
            dest[32] = (int)(v0 >> 32 & 1UL);
            dest[33] = (int)(v0 >> 33 & 1UL);
            dest[34] = (int)(v0 >> 34 & 1UL);
            dest[35] = (int)(v0 >> 35 & 1UL);
            dest[36] = (int)(v0 >> 36 & 1UL);
            dest[37] = (int)(v0 >> 37 & 1UL);
            dest[38] = (int)(v0 >> 38 & 1UL);
            dest[39] = (int)(v0 >> 39 & 1UL);
            dest[40] = (int)(v0 >> 40 & 1UL);
            dest[41] = (int)(v0 >> 41 & 1UL);
            dest[42] = (int)(v0 >> 42 & 1UL);
            dest[43] = (int)(v0 >> 43 & 1UL);
            dest[44] = (int)(v0 >> 44 & 1UL);
            dest[45] = (int)(v0 >> 45 & 1UL);
            dest[46] = (int)(v0 >> 46 & 1UL);
            dest[47] = (int)(v0 >> 47 & 1UL);
            dest[48] = (int)(v0 >> 48 & 1UL);
            dest[49] = (int)(v0 >> 49 & 1UL);
            dest[50] = (int)(v0 >> 50 & 1UL);
            dest[51] = (int)(v0 >> 51 & 1UL);
            dest[52] = (int)(v0 >> 52 & 1UL);
            dest[53] = (int)(v0 >> 53 & 1UL);
            dest[54] = (int)(v0 >> 54 & 1UL);
            dest[55] = (int)(v0 >> 55 & 1UL);
            dest[56] = (int)(v0 >> 56 & 1UL);
            dest[57] = (int)(v0 >> 57 & 1UL);
            dest[58] = (int)(v0 >> 58 & 1UL);
            dest[59] = (int)(v0 >> 59 & 1UL);
            dest[60] = (int)(v0 >> 60 & 1UL);
            dest[61] = (int)(v0 >> 61 & 1UL);
            dest[62] = (int)(v0 >> 62 & 1UL);
            dest[63] = (int)(v0 >> 63 & 1UL);
            // One word consumed and 64 ints written per batch.
            src++;
            dest += 64;
        }
    }

    /// <summary>
    /// Two bits per value: 32 values per word, two words per batch, and mask 3 keeps results in
    /// 0..3. 64 is a multiple of 2, so no field crosses a word boundary. src must hold numBatches ×
    /// 2 words.
    /// </summary>
    private static unsafe void Unpack64Integers_2b(int numBatches, ulong* src, int* dest)
    {
        for (var numRLoops = 0; numRLoops < numBatches; numRLoops++)
        {
            // Both words of the batch are loaded before any output is written.
            var v0 = *src;
            var v1 = src[1];
            *dest = (int)(v0 & 3UL);
            // Field i of the first word starts at bit 2i. For example, dest[5] reads bits 10-11.
            dest[1] = (int)(v0 >> 2 & 3UL);
            dest[2] = (int)(v0 >> 4 & 3UL);
            dest[3] = (int)(v0 >> 6 & 3UL);
            dest[4] = (int)(v0 >> 8 & 3UL);
            dest[5] = (int)(v0 >> 10 & 3UL);
            dest[6] = (int)(v0 >> 12 & 3UL);
            dest[7] = (int)(v0 >> 14 & 3UL);
            dest[8] = (int)(v0 >> 16 & 3UL);
            dest[9] = (int)(v0 >> 18 & 3UL);
            dest[10] = (int)(v0 >> 20 & 3UL);
            dest[11] = (int)(v0 >> 22 & 3UL);
            dest[12] = (int)(v0 >> 24 & 3UL);
            dest[13] = (int)(v0 >> 26 & 3UL);
            dest[14] = (int)(v0 >> 28 & 3UL);
            dest[15] = (int)(v0 >> 30 & 3UL);
            dest[16] = (int)(v0 >> 32 & 3UL);
            dest[17] = (int)(v0 >> 34 & 3UL);
            dest[18] = (int)(v0 >> 36 & 3UL);
            dest[19] = (int)(v0 >> 38 & 3UL);
            dest[20] = (int)(v0 >> 40 & 3UL);
            dest[21] = (int)(v0 >> 42 & 3UL);
            dest[22] = (int)(v0 >> 44 & 3UL);
            dest[23] = (int)(v0 >> 46 & 3UL);
            dest[24] = (int)(v0 >> 48 & 3UL);
            dest[25] = (int)(v0 >> 50 & 3UL);
            dest[26] = (int)(v0 >> 52 & 3UL);
            dest[27] = (int)(v0 >> 54 & 3UL);
            dest[28] = (int)(v0 >> 56 & 3UL);
            dest[29] = (int)(v0 >> 58 & 3UL);
            dest[30] = (int)(v0 >> 60 & 3UL);
            dest[31] = (int)(v0 >> 62 & 3UL);
            // The second word begins at value 32 with no leftover bits from the first, so its
            // shifts restart at 0.
            dest[32] = (int)(v1 & 3UL);
            dest[33] = (int)(v1 >> 2 & 3UL);
            dest[34] = (int)(v1 >> 4 & 3UL);
            dest[35] = (int)(v1 >> 6 & 3UL);
            dest[36] = (int)(v1 >> 8 & 3UL);
            dest[37] = (int)(v1 >> 10 & 3UL);
            dest[38] = (int)(v1 >> 12 & 3UL);
            dest[39] = (int)(v1 >> 14 & 3UL);
            dest[40] = (int)(v1 >> 16 & 3UL);
            dest[41] = (int)(v1 >> 18 & 3UL);
            dest[42] = (int)(v1 >> 20 & 3UL);
            dest[43] = (int)(v1 >> 22 & 3UL);
            dest[44] = (int)(v1 >> 24 & 3UL);
            dest[45] = (int)(v1 >> 26 & 3UL);
            dest[46] = (int)(v1 >> 28 & 3UL);
            dest[47] = (int)(v1 >> 30 & 3UL);
            dest[48] = (int)(v1 >> 32 & 3UL);
            dest[49] = (int)(v1 >> 34 & 3UL);
            dest[50] = (int)(v1 >> 36 & 3UL);
            dest[51] = (int)(v1 >> 38 & 3UL);
            dest[52] = (int)(v1 >> 40 & 3UL);
            dest[53] = (int)(v1 >> 42 & 3UL);
            dest[54] = (int)(v1 >> 44 & 3UL);
            dest[55] = (int)(v1 >> 46 & 3UL);
            dest[56] = (int)(v1 >> 48 & 3UL);
            dest[57] = (int)(v1 >> 50 & 3UL);
            dest[58] = (int)(v1 >> 52 & 3UL);
            dest[59] = (int)(v1 >> 54 & 3UL);
            dest[60] = (int)(v1 >> 56 & 3UL);
            dest[61] = (int)(v1 >> 58 & 3UL);
            dest[62] = (int)(v1 >> 60 & 3UL);
            dest[63] = (int)(v1 >> 62 & 3UL);
            // Advance past the batch's two words and its 64 outputs.
            src += 2;
            dest += 64;
        }
    }

    /// <summary>
    /// Three bits per value: 64 values take 192 bits, which is three words, and results are 0..7.
    /// 64 is not a multiple of 3, so values 21 and 42 are split across words and rebuilt from two
    /// of them. src must hold numBatches × 3 words.
    /// </summary>
    private static unsafe void Unpack64Integers_3b(int numBatches, ulong* src, int* dest)
    {
        for (var numRLoops = 0; numRLoops < numBatches; numRLoops++)
        {
            // All three words are loaded first because two outputs need bits from a pair of them.
            var v0 = *src;
            var v1 = src[1];
            var v2 = src[2];
            *dest = (int)(v0 & 7UL);
            dest[1] = (int)(v0 >> 3 & 7UL);
            dest[2] = (int)(v0 >> 6 & 7UL);
            dest[3] = (int)(v0 >> 9 & 7UL);
            dest[4] = (int)(v0 >> 12 & 7UL);
            dest[5] = (int)(v0 >> 15 & 7UL);
            dest[6] = (int)(v0 >> 18 & 7UL);
            dest[7] = (int)(v0 >> 21 & 7UL);
            dest[8] = (int)(v0 >> 24 & 7UL);
            dest[9] = (int)(v0 >> 27 & 7UL);
            dest[10] = (int)(v0 >> 30 & 7UL);
            dest[11] = (int)(v0 >> 33 & 7UL);
            dest[12] = (int)(v0 >> 36 & 7UL);
            dest[13] = (int)(v0 >> 39 & 7UL);
            dest[14] = (int)(v0 >> 42 & 7UL);
            dest[15] = (int)(v0 >> 45 & 7UL);
            dest[16] = (int)(v0 >> 48 & 7UL);
            dest[17] = (int)(v0 >> 51 & 7UL);
            dest[18] = (int)(v0 >> 54 & 7UL);
            dest[19] = (int)(v0 >> 57 & 7UL);
            // dest[20] takes bits 60-62 of v0, leaving only bit 63 for the next value.
            dest[20] = (int)(v0 >> 60 & 7UL);
            // Value 21 covers bits 63-65 of the batch. Bit 63 of v0 becomes its low bit, and the
            // low two bits of v1 move up by 1. Example: v0's top bit set and v1 ending in binary
            // 10 gives 1 | 4 = 5.
            dest[21] = (int)((v0 >> 63 | v1 << 1) & 7UL);
            // v1's first two bits belong to value 21, so the fields taken whole from v1 start at
            // bit 2.
            dest[22] = (int)(v1 >> 2 & 7UL);
            dest[23] = (int)(v1 >> 5 & 7UL);
            dest[24] = (int)(v1 >> 8 & 7UL);
            dest[25] = (int)(v1 >> 11 & 7UL);
            dest[26] = (int)(v1 >> 14 & 7UL);
            dest[27] = (int)(v1 >> 17 & 7UL);
            dest[28] = (int)(v1 >> 20 & 7UL);
            dest[29] = (int)(v1 >> 23 & 7UL);
            dest[30] = (int)(v1 >> 26 & 7UL);
            dest[31] = (int)(v1 >> 29 & 7UL);
            dest[32] = (int)(v1 >> 32 & 7UL);
            dest[33] = (int)(v1 >> 35 & 7UL);
            dest[34] = (int)(v1 >> 38 & 7UL);
            dest[35] = (int)(v1 >> 41 & 7UL);
            dest[36] = (int)(v1 >> 44 & 7UL);
            dest[37] = (int)(v1 >> 47 & 7UL);
            dest[38] = (int)(v1 >> 50 & 7UL);
            dest[39] = (int)(v1 >> 53 & 7UL);
            dest[40] = (int)(v1 >> 56 & 7UL);
            dest[41] = (int)(v1 >> 59 & 7UL);
            // Value 42 covers bits 126-128. The top two bits of v1 form its low part and bit 0 of
            // v2 its high bit, hence the left shift by 2.
            dest[42] = (int)((v1 >> 62 | v2 << 2) & 7UL);
            // v2's bit 0 went to value 42, so fields here start at bit 1, and the last one ends at
            // bit 63 (61 + 3).
            dest[43] = (int)(v2 >> 1 & 7UL);
            dest[44] = (int)(v2 >> 4 & 7UL);
            dest[45] = (int)(v2 >> 7 & 7UL);
            dest[46] = (int)(v2 >> 10 & 7UL);
            dest[47] = (int)(v2 >> 13 & 7UL);
            dest[48] = (int)(v2 >> 16 & 7UL);
            dest[49] = (int)(v2 >> 19 & 7UL);
            dest[50] = (int)(v2 >> 22 & 7UL);
            dest[51] = (int)(v2 >> 25 & 7UL);
            dest[52] = (int)(v2 >> 28 & 7UL);
            dest[53] = (int)(v2 >> 31 & 7UL);
            dest[54] = (int)(v2 >> 34 & 7UL);
            dest[55] = (int)(v2 >> 37 & 7UL);
            dest[56] = (int)(v2 >> 40 & 7UL);
            dest[57] = (int)(v2 >> 43 & 7UL);
            dest[58] = (int)(v2 >> 46 & 7UL);
            dest[59] = (int)(v2 >> 49 & 7UL);
            dest[60] = (int)(v2 >> 52 & 7UL);
            dest[61] = (int)(v2 >> 55 & 7UL);
            dest[62] = (int)(v2 >> 58 & 7UL);
            dest[63] = (int)(v2 >> 61 & 7UL);
            // Advance past the batch's three words and its 64 outputs.
            src += 3;
            dest += 64;
        }
    }

    /// <summary>
    /// Four bits per value: 16 values per word, four words per batch, results 0..15, and no field
    /// crosses a word boundary. src must hold numBatches × 4 words.
    /// </summary>
    private static unsafe void Unpack64Integers_4b(int numBatches, ulong* src, int* dest)
    {
        for (var numRLoops = 0; numRLoops < numBatches; numRLoops++)
        {
            // All four words of the batch are loaded before the outputs are written.
            var v0 = *src;
            var v1 = src[1];
            var v2 = src[2];
            var v3 = src[3];
            *dest = (int)(v0 & 15UL);
            dest[1] = (int)(v0 >> 4 & 15UL);
            dest[2] = (int)(v0 >> 8 & 15UL);
            dest[3] = (int)(v0 >> 12 & 15UL);
            dest[4] = (int)(v0 >> 16 & 15UL);
            dest[5] = (int)(v0 >> 20 & 15UL);
            dest[6] = (int)(v0 >> 24 & 15UL);
            dest[7] = (int)(v0 >> 28 & 15UL);
            dest[8] = (int)(v0 >> 32 & 15UL);
            dest[9] = (int)(v0 >> 36 & 15UL);
            dest[10] = (int)(v0 >> 40 & 15UL);
            dest[11] = (int)(v0 >> 44 & 15UL);
            dest[12] = (int)(v0 >> 48 & 15UL);
            dest[13] = (int)(v0 >> 52 & 15UL);
            dest[14] = (int)(v0 >> 56 & 15UL);
            dest[15] = (int)(v0 >> 60 & 15UL);
            // Each new word starts a fresh group of 16 values, so the shift restarts at 0. Here
            // dest[16..31] come from v1.
            dest[16] = (int)(v1 & 15UL);
            dest[17] = (int)(v1 >> 4 & 15UL);
            dest[18] = (int)(v1 >> 8 & 15UL);
            dest[19] = (int)(v1 >> 12 & 15UL);
            dest[20] = (int)(v1 >> 16 & 15UL);
            dest[21] = (int)(v1 >> 20 & 15UL);
            dest[22] = (int)(v1 >> 24 & 15UL);
            dest[23] = (int)(v1 >> 28 & 15UL);
            dest[24] = (int)(v1 >> 32 & 15UL);
            dest[25] = (int)(v1 >> 36 & 15UL);
            dest[26] = (int)(v1 >> 40 & 15UL);
            dest[27] = (int)(v1 >> 44 & 15UL);
            dest[28] = (int)(v1 >> 48 & 15UL);
            dest[29] = (int)(v1 >> 52 & 15UL);
            dest[30] = (int)(v1 >> 56 & 15UL);
            dest[31] = (int)(v1 >> 60 & 15UL);
            // Values 32-47 come from v2, at bit 4 × (i − 32).
            dest[32] = (int)(v2 & 15UL);
            dest[33] = (int)(v2 >> 4 & 15UL);
            dest[34] = (int)(v2 >> 8 & 15UL);
            dest[35] = (int)(v2 >> 12 & 15UL);
            dest[36] = (int)(v2 >> 16 & 15UL);
            dest[37] = (int)(v2 >> 20 & 15UL);
            dest[38] = (int)(v2 >> 24 & 15UL);
            dest[39] = (int)(v2 >> 28 & 15UL);
            dest[40] = (int)(v2 >> 32 & 15UL);
            dest[41] = (int)(v2 >> 36 & 15UL);
            dest[42] = (int)(v2 >> 40 & 15UL);
            dest[43] = (int)(v2 >> 44 & 15UL);
            dest[44] = (int)(v2 >> 48 & 15UL);
            dest[45] = (int)(v2 >> 52 & 15UL);
            dest[46] = (int)(v2 >> 56 & 15UL);
            dest[47] = (int)(v2 >> 60 & 15UL);
            // Values 48-63 come from v3, the last word of the batch. dest[63] reads its top bits
            // 60-63.
            dest[48] = (int)(v3 & 15UL);
            dest[49] = (int)(v3 >> 4 & 15UL);
            dest[50] = (int)(v3 >> 8 & 15UL);
            dest[51] = (int)(v3 >> 12 & 15UL);
            dest[52] = (int)(v3 >> 16 & 15UL);
            dest[53] = (int)(v3 >> 20 & 15UL);
            dest[54] = (int)(v3 >> 24 & 15UL);
            dest[55] = (int)(v3 >> 28 & 15UL);
            dest[56] = (int)(v3 >> 32 & 15UL);
            dest[57] = (int)(v3 >> 36 & 15UL);
            dest[58] = (int)(v3 >> 40 & 15UL);
            dest[59] = (int)(v3 >> 44 & 15UL);
            dest[60] = (int)(v3 >> 48 & 15UL);
            dest[61] = (int)(v3 >> 52 & 15UL);
            dest[62] = (int)(v3 >> 56 & 15UL);
            dest[63] = (int)(v3 >> 60 & 15UL);
            // Advance past the batch's four words and its 64 outputs.
            src += 4;
            dest += 64;
        }
    }
}
