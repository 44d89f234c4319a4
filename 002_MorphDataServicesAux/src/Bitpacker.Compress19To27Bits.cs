/*
 * Packs unsigned integers of a fixed bit width, 19 through 27, into a dense stream of 64-bit
 * words, with one routine per width. Each routine reads blocks of 64 uint inputs and writes
 * exactly as many ulong outputs as the width, because 64 values of w bits fill 64*w bits, which is
 * w words. Value i of a block sits at bit offset i*w within the block, counted from the least
 * significant bit of the first word. A value that crosses a word boundary puts its low bits at the
 * top of one word and its remaining high bits at the bottom of the next. The routines share no
 * state and advance only their own pointer copies, so callers must size both buffers and pass
 * inputs that already fit in the width.
 */
namespace Morph.DataServices.Aux;

public static partial class Bitpacker
{
    #region Compress/Uncompress

    /// <summary>
    /// Packs numBatches blocks of 64 values, 19 bits each, into 19 words per block. src must hold
    /// 64*numBatches readable uints and dest 19*numBatches writable ulongs, and nothing here checks
    /// either. Each input must be below 2^19, because any higher bit is ORed straight into the next
    /// value's field. Since 19 is odd, a value boundary meets a word boundary only at the end of
    /// the block, so every word after dest[0] starts with the carried-over high bits of a split
    /// value.
    /// </summary>
    private static unsafe void Compress_19b(int numBatches, uint* src, ulong* dest)
    {
        // loopEnd points one past the last input of the last block. If numBatches is zero or
        // negative, it is at or before src, the loop body never runs and dest is left untouched.
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // Every value is widened to ulong before shifting, because a shift on a 32-bit uint
            // uses only the low five bits of the count, so src[2] << 38 on a uint would land at
            // bit 6. The first term can stay uint because its shift is zero and it widens on the
            // OR. src[3] starts at bit 57, so only its low 7 bits fit here, and the shift drops
            // the rest off the top.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 19) | ((ulong)src[2] << 38) | ((ulong)src[3] << 57);
            // The right shift by 64 - 57 = 7 recovers the 12 high bits of src[3] that did not fit
            // in dest[0] and places them at bits 0..11, which is why src[4] begins at bit 12.
            // Every later word follows the same rule: the next start equals the previous start
            // plus 19, minus 64.
            dest[1] = ((ulong)src[3] >> (64 - 57)) | ((ulong)src[4] << 12) | ((ulong)src[5] << 31) | ((ulong)src[6] << 50);
            // Five values touch this word: the top 5 bits of src[6], whole values at bits 5, 24
            // and 43, and the low 2 bits of src[10] at bit 62, since 43 + 19 = 62.
            dest[2] = ((ulong)src[6] >> (64 - 50)) | ((ulong)src[7] << 5) | ((ulong)src[8] << 24) | ((ulong)src[9] << 43) | ((ulong)src[10] << 62);
            dest[3] = ((ulong)src[10] >> (64 - 62)) | ((ulong)src[11] << 17) | ((ulong)src[12] << 36) | ((ulong)src[13] << 55);
            dest[4] = ((ulong)src[13] >> (64 - 55)) | ((ulong)src[14] << 10) | ((ulong)src[15] << 29) | ((ulong)src[16] << 48);
            dest[5] = ((ulong)src[16] >> (64 - 48)) | ((ulong)src[17] << 3) | ((ulong)src[18] << 22) | ((ulong)src[19] << 41) | ((ulong)src[20] << 60);
            dest[6] = ((ulong)src[20] >> (64 - 60)) | ((ulong)src[21] << 15) | ((ulong)src[22] << 34) | ((ulong)src[23] << 53);
            dest[7] = ((ulong)src[23] >> (64 - 53)) | ((ulong)src[24] << 8) | ((ulong)src[25] << 27) | ((ulong)src[26] << 46);
            dest[8] = ((ulong)src[26] >> (64 - 46)) | ((ulong)src[27] << 1) | ((ulong)src[28] << 20) | ((ulong)src[29] << 39) | ((ulong)src[30] << 58);
            dest[9] = ((ulong)src[30] >> (64 - 58)) | ((ulong)src[31] << 13) | ((ulong)src[32] << 32) | ((ulong)src[33] << 51);
            dest[10] = ((ulong)src[33] >> (64 - 51)) | ((ulong)src[34] << 6) | ((ulong)src[35] << 25) | ((ulong)src[36] << 44) | ((ulong)src[37] << 63);
            dest[11] = ((ulong)src[37] >> (64 - 63)) | ((ulong)src[38] << 18) | ((ulong)src[39] << 37) | ((ulong)src[40] << 56);
            dest[12] = ((ulong)src[40] >> (64 - 56)) | ((ulong)src[41] << 11) | ((ulong)src[42] << 30) | ((ulong)src[43] << 49);
            dest[13] = ((ulong)src[43] >> (64 - 49)) | ((ulong)src[44] << 4) | ((ulong)src[45] << 23) | ((ulong)src[46] << 42) | ((ulong)src[47] << 61);
            dest[14] = ((ulong)src[47] >> (64 - 61)) | ((ulong)src[48] << 16) | ((ulong)src[49] << 35) | ((ulong)src[50] << 54);
            dest[15] = ((ulong)src[50] >> (64 - 54)) | ((ulong)src[51] << 9) | ((ulong)src[52] << 28) | ((ulong)src[53] << 47);
            dest[16] = ((ulong)src[53] >> (64 - 47)) | ((ulong)src[54] << 2) | ((ulong)src[55] << 21) | ((ulong)src[56] << 40) | ((ulong)src[57] << 59);
            dest[17] = ((ulong)src[57] >> (64 - 59)) | ((ulong)src[58] << 14) | ((ulong)src[59] << 33) | ((ulong)src[60] << 52);
            // The last word of the block ends exactly at bit 64: src[63] starts at 45 and 45 + 19
            // = 64, so nothing carries into the next block.
            dest[18] = ((ulong)src[60] >> (64 - 52)) | ((ulong)src[61] << 7) | ((ulong)src[62] << 26) | ((ulong)src[63] << 45);
            // Both pointers move one block: 64 inputs consumed and 19 words produced. They are
            // parameter copies, so the caller's own pointers do not move.
            src += 64;
            dest += 19;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 20-bit inputs into 20 words each. The buffer sizing rules match the
    /// 19-bit routine, and inputs must be below 2^20. Sixteen values of 20 bits make exactly 320
    /// bits, which is five words, so the block is four identical groups of 16 values, each starting
    /// word-aligned.
    /// </summary>
    private static unsafe void Compress_20b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[3] at bit 60 keeps only its low 4 bits here. dest[1] picks up the other 16 bits
            // through >> 4, so src[4] starts at bit 16.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 20) | ((ulong)src[2] << 40) | ((ulong)src[3] << 60);
            dest[1] = ((ulong)src[3] >> (64 - 60)) | ((ulong)src[4] << 16) | ((ulong)src[5] << 36) | ((ulong)src[6] << 56);
            dest[2] = ((ulong)src[6] >> (64 - 56)) | ((ulong)src[7] << 12) | ((ulong)src[8] << 32) | ((ulong)src[9] << 52);
            dest[3] = ((ulong)src[9] >> (64 - 52)) | ((ulong)src[10] << 8) | ((ulong)src[11] << 28) | ((ulong)src[12] << 48);
            // src[15] starts at bit 44 and ends at bit 64, closing the first group of 16 values
            // without a carry.
            dest[4] = ((ulong)src[12] >> (64 - 48)) | ((ulong)src[13] << 4) | ((ulong)src[14] << 24) | ((ulong)src[15] << 44);
            // With no carry, dest[5] begins fresh with src[16] at bit 0, repeating dest[0]'s
            // layout. dest[10] and dest[15] do the same for src[32] and src[48].
            dest[5] = ((uint)src[16] << 0) | ((ulong)src[17] << 20) | ((ulong)src[18] << 40) | ((ulong)src[19] << 60);
            dest[6] = ((ulong)src[19] >> (64 - 60)) | ((ulong)src[20] << 16) | ((ulong)src[21] << 36) | ((ulong)src[22] << 56);
            dest[7] = ((ulong)src[22] >> (64 - 56)) | ((ulong)src[23] << 12) | ((ulong)src[24] << 32) | ((ulong)src[25] << 52);
            dest[8] = ((ulong)src[25] >> (64 - 52)) | ((ulong)src[26] << 8) | ((ulong)src[27] << 28) | ((ulong)src[28] << 48);
            dest[9] = ((ulong)src[28] >> (64 - 48)) | ((ulong)src[29] << 4) | ((ulong)src[30] << 24) | ((ulong)src[31] << 44);
            dest[10] = ((uint)src[32] << 0) | ((ulong)src[33] << 20) | ((ulong)src[34] << 40) | ((ulong)src[35] << 60);
            dest[11] = ((ulong)src[35] >> (64 - 60)) | ((ulong)src[36] << 16) | ((ulong)src[37] << 36) | ((ulong)src[38] << 56);
            dest[12] = ((ulong)src[38] >> (64 - 56)) | ((ulong)src[39] << 12) | ((ulong)src[40] << 32) | ((ulong)src[41] << 52);
            dest[13] = ((ulong)src[41] >> (64 - 52)) | ((ulong)src[42] << 8) | ((ulong)src[43] << 28) | ((ulong)src[44] << 48);
            dest[14] = ((ulong)src[44] >> (64 - 48)) | ((ulong)src[45] << 4) | ((ulong)src[46] << 24) | ((ulong)src[47] << 44);
            dest[15] = ((uint)src[48] << 0) | ((ulong)src[49] << 20) | ((ulong)src[50] << 40) | ((ulong)src[51] << 60);
            dest[16] = ((ulong)src[51] >> (64 - 60)) | ((ulong)src[52] << 16) | ((ulong)src[53] << 36) | ((ulong)src[54] << 56);
            dest[17] = ((ulong)src[54] >> (64 - 56)) | ((ulong)src[55] << 12) | ((ulong)src[56] << 32) | ((ulong)src[57] << 52);
            dest[18] = ((ulong)src[57] >> (64 - 52)) | ((ulong)src[58] << 8) | ((ulong)src[59] << 28) | ((ulong)src[60] << 48);
            dest[19] = ((ulong)src[60] >> (64 - 48)) | ((ulong)src[61] << 4) | ((ulong)src[62] << 24) | ((ulong)src[63] << 44);
            // Advances one block, 64 inputs in and 20 words out. The fourth group closes at bit 64
            // of dest[19], so the next block also starts aligned.
            src += 64;
            dest += 20;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 21-bit inputs into 21 words each. Inputs must be below 2^21, src
    /// must hold 64*numBatches uints and dest 21*numBatches ulongs. Three values fill 63 bits, so
    /// each word ends with the low bits of a fourth value, and the start of that fourth value steps
    /// down one bit per word: 63, 62, ... 43. Every word after the first begins with carried bits.
    /// </summary>
    private static unsafe void Compress_21b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // Only bit 0 of src[3] fits, at bit 63, and the other 20 bits go to dest[1].
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 21) | ((ulong)src[2] << 42) | ((ulong)src[3] << 63);
            // src[3] >> 1 places those 20 bits at bits 0..19, so src[4] begins at bit 20. src[6]
            // at bit 62 leaves 2 bits here and 19 for dest[2], which is why src[7] there starts at
            // 19.
            dest[1] = ((ulong)src[3] >> (64 - 63)) | ((ulong)src[4] << 20) | ((ulong)src[5] << 41) | ((ulong)src[6] << 62);
            dest[2] = ((ulong)src[6] >> (64 - 62)) | ((ulong)src[7] << 19) | ((ulong)src[8] << 40) | ((ulong)src[9] << 61);
            dest[3] = ((ulong)src[9] >> (64 - 61)) | ((ulong)src[10] << 18) | ((ulong)src[11] << 39) | ((ulong)src[12] << 60);
            dest[4] = ((ulong)src[12] >> (64 - 60)) | ((ulong)src[13] << 17) | ((ulong)src[14] << 38) | ((ulong)src[15] << 59);
            dest[5] = ((ulong)src[15] >> (64 - 59)) | ((ulong)src[16] << 16) | ((ulong)src[17] << 37) | ((ulong)src[18] << 58);
            dest[6] = ((ulong)src[18] >> (64 - 58)) | ((ulong)src[19] << 15) | ((ulong)src[20] << 36) | ((ulong)src[21] << 57);
            dest[7] = ((ulong)src[21] >> (64 - 57)) | ((ulong)src[22] << 14) | ((ulong)src[23] << 35) | ((ulong)src[24] << 56);
            dest[8] = ((ulong)src[24] >> (64 - 56)) | ((ulong)src[25] << 13) | ((ulong)src[26] << 34) | ((ulong)src[27] << 55);
            dest[9] = ((ulong)src[27] >> (64 - 55)) | ((ulong)src[28] << 12) | ((ulong)src[29] << 33) | ((ulong)src[30] << 54);
            dest[10] = ((ulong)src[30] >> (64 - 54)) | ((ulong)src[31] << 11) | ((ulong)src[32] << 32) | ((ulong)src[33] << 53);
            dest[11] = ((ulong)src[33] >> (64 - 53)) | ((ulong)src[34] << 10) | ((ulong)src[35] << 31) | ((ulong)src[36] << 52);
            dest[12] = ((ulong)src[36] >> (64 - 52)) | ((ulong)src[37] << 9) | ((ulong)src[38] << 30) | ((ulong)src[39] << 51);
            dest[13] = ((ulong)src[39] >> (64 - 51)) | ((ulong)src[40] << 8) | ((ulong)src[41] << 29) | ((ulong)src[42] << 50);
            dest[14] = ((ulong)src[42] >> (64 - 50)) | ((ulong)src[43] << 7) | ((ulong)src[44] << 28) | ((ulong)src[45] << 49);
            dest[15] = ((ulong)src[45] >> (64 - 49)) | ((ulong)src[46] << 6) | ((ulong)src[47] << 27) | ((ulong)src[48] << 48);
            dest[16] = ((ulong)src[48] >> (64 - 48)) | ((ulong)src[49] << 5) | ((ulong)src[50] << 26) | ((ulong)src[51] << 47);
            dest[17] = ((ulong)src[51] >> (64 - 47)) | ((ulong)src[52] << 4) | ((ulong)src[53] << 25) | ((ulong)src[54] << 46);
            dest[18] = ((ulong)src[54] >> (64 - 46)) | ((ulong)src[55] << 3) | ((ulong)src[56] << 24) | ((ulong)src[57] << 45);
            dest[19] = ((ulong)src[57] >> (64 - 45)) | ((ulong)src[58] << 2) | ((ulong)src[59] << 23) | ((ulong)src[60] << 44);
            // The carry from src[60] is a single bit here, and src[63] at bit 43 ends exactly at
            // bit 64, closing the block.
            dest[20] = ((ulong)src[60] >> (64 - 44)) | ((ulong)src[61] << 1) | ((ulong)src[62] << 22) | ((ulong)src[63] << 43);
            // Advances past one block: 64 values read and 21 words written.
            src += 64;
            dest += 21;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 22-bit inputs into 22 words each, and inputs must be below 2^22.
    /// Thirty-two values of 22 bits are 704 bits, exactly 11 words, so the block is two identical
    /// halves: dest[0..10] from src[0..31] and dest[11..21] from src[32..63].
    /// </summary>
    private static unsafe void Compress_22b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // Only three values start in this word. src[2] at bit 44 keeps 20 of its bits and
            // sends the top 2 to dest[1], which is why src[3] starts at bit 2 there.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 22) | ((ulong)src[2] << 44);
            // The carried bits grow by 2 per word. src[5] at bit 46 has 18 bits here and 4 go to
            // dest[2], src[8] at bit 48 leaves 6 for dest[3], and so on up to the 20 bits carried
            // into dest[10].
            dest[1] = ((ulong)src[2] >> (64 - 44)) | ((ulong)src[3] << 2) | ((ulong)src[4] << 24) | ((ulong)src[5] << 46);
            dest[2] = ((ulong)src[5] >> (64 - 46)) | ((ulong)src[6] << 4) | ((ulong)src[7] << 26) | ((ulong)src[8] << 48);
            dest[3] = ((ulong)src[8] >> (64 - 48)) | ((ulong)src[9] << 6) | ((ulong)src[10] << 28) | ((ulong)src[11] << 50);
            dest[4] = ((ulong)src[11] >> (64 - 50)) | ((ulong)src[12] << 8) | ((ulong)src[13] << 30) | ((ulong)src[14] << 52);
            dest[5] = ((ulong)src[14] >> (64 - 52)) | ((ulong)src[15] << 10) | ((ulong)src[16] << 32) | ((ulong)src[17] << 54);
            dest[6] = ((ulong)src[17] >> (64 - 54)) | ((ulong)src[18] << 12) | ((ulong)src[19] << 34) | ((ulong)src[20] << 56);
            dest[7] = ((ulong)src[20] >> (64 - 56)) | ((ulong)src[21] << 14) | ((ulong)src[22] << 36) | ((ulong)src[23] << 58);
            dest[8] = ((ulong)src[23] >> (64 - 58)) | ((ulong)src[24] << 16) | ((ulong)src[25] << 38) | ((ulong)src[26] << 60);
            dest[9] = ((ulong)src[26] >> (64 - 60)) | ((ulong)src[27] << 18) | ((ulong)src[28] << 40) | ((ulong)src[29] << 62);
            // src[31] at bit 42 ends exactly at bit 64, so the first half closes with no carry.
            dest[10] = ((ulong)src[29] >> (64 - 62)) | ((ulong)src[30] << 20) | ((ulong)src[31] << 42);
            // dest[11] restarts at bit 0 with src[32], repeating dest[0]'s layout for the second
            // half.
            dest[11] = ((uint)src[32] << 0) | ((ulong)src[33] << 22) | ((ulong)src[34] << 44);
            dest[12] = ((ulong)src[34] >> (64 - 44)) | ((ulong)src[35] << 2) | ((ulong)src[36] << 24) | ((ulong)src[37] << 46);
            dest[13] = ((ulong)src[37] >> (64 - 46)) | ((ulong)src[38] << 4) | ((ulong)src[39] << 26) | ((ulong)src[40] << 48);
            dest[14] = ((ulong)src[40] >> (64 - 48)) | ((ulong)src[41] << 6) | ((ulong)src[42] << 28) | ((ulong)src[43] << 50);
            dest[15] = ((ulong)src[43] >> (64 - 50)) | ((ulong)src[44] << 8) | ((ulong)src[45] << 30) | ((ulong)src[46] << 52);
            dest[16] = ((ulong)src[46] >> (64 - 52)) | ((ulong)src[47] << 10) | ((ulong)src[48] << 32) | ((ulong)src[49] << 54);
            dest[17] = ((ulong)src[49] >> (64 - 54)) | ((ulong)src[50] << 12) | ((ulong)src[51] << 34) | ((ulong)src[52] << 56);
            dest[18] = ((ulong)src[52] >> (64 - 56)) | ((ulong)src[53] << 14) | ((ulong)src[54] << 36) | ((ulong)src[55] << 58);
            dest[19] = ((ulong)src[55] >> (64 - 58)) | ((ulong)src[56] << 16) | ((ulong)src[57] << 38) | ((ulong)src[58] << 60);
            dest[20] = ((ulong)src[58] >> (64 - 60)) | ((ulong)src[59] << 18) | ((ulong)src[60] << 40) | ((ulong)src[61] << 62);
            dest[21] = ((ulong)src[61] >> (64 - 62)) | ((ulong)src[62] << 20) | ((ulong)src[63] << 42);
            // Advances one block: 64 values read and 22 words written.
            src += 64;
            dest += 22;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 23-bit inputs into 23 words each, and inputs must be below 2^23.
    /// Because 23 is odd, value and word boundaries meet only at the end of the block. Words hold
    /// three or four pieces depending on how much the previous value carried. In dest[4], for
    /// example, src[11] carries 20 bits, leaving room only for src[12] at bit 20 and part of
    /// src[13] at bit 43.
    /// </summary>
    private static unsafe void Compress_23b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[2] at bit 46 fits 18 bits here, and the remaining 5 go to dest[1], so src[3]
            // starts at bit 5.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 23) | ((ulong)src[2] << 46);
            dest[1] = ((ulong)src[2] >> (64 - 46)) | ((ulong)src[3] << 5) | ((ulong)src[4] << 28) | ((ulong)src[5] << 51);
            dest[2] = ((ulong)src[5] >> (64 - 51)) | ((ulong)src[6] << 10) | ((ulong)src[7] << 33) | ((ulong)src[8] << 56);
            dest[3] = ((ulong)src[8] >> (64 - 56)) | ((ulong)src[9] << 15) | ((ulong)src[10] << 38) | ((ulong)src[11] << 61);
            // src[13] at bit 43 is split 21 + 2, so dest[5] opens with its top 2 bits and src[14]
            // starts at bit 2.
            dest[4] = ((ulong)src[11] >> (64 - 61)) | ((ulong)src[12] << 20) | ((ulong)src[13] << 43);
            dest[5] = ((ulong)src[13] >> (64 - 43)) | ((ulong)src[14] << 2) | ((ulong)src[15] << 25) | ((ulong)src[16] << 48);
            dest[6] = ((ulong)src[16] >> (64 - 48)) | ((ulong)src[17] << 7) | ((ulong)src[18] << 30) | ((ulong)src[19] << 53);
            dest[7] = ((ulong)src[19] >> (64 - 53)) | ((ulong)src[20] << 12) | ((ulong)src[21] << 35) | ((ulong)src[22] << 58);
            // src[25] at bit 63 leaves a single bit here, and its other 22 bits open dest[9],
            // where src[26] starts at bit 22.
            dest[8] = ((ulong)src[22] >> (64 - 58)) | ((ulong)src[23] << 17) | ((ulong)src[24] << 40) | ((ulong)src[25] << 63);
            dest[9] = ((ulong)src[25] >> (64 - 63)) | ((ulong)src[26] << 22) | ((ulong)src[27] << 45);
            dest[10] = ((ulong)src[27] >> (64 - 45)) | ((ulong)src[28] << 4) | ((ulong)src[29] << 27) | ((ulong)src[30] << 50);
            dest[11] = ((ulong)src[30] >> (64 - 50)) | ((ulong)src[31] << 9) | ((ulong)src[32] << 32) | ((ulong)src[33] << 55);
            dest[12] = ((ulong)src[33] >> (64 - 55)) | ((ulong)src[34] << 14) | ((ulong)src[35] << 37) | ((ulong)src[36] << 60);
            dest[13] = ((ulong)src[36] >> (64 - 60)) | ((ulong)src[37] << 19) | ((ulong)src[38] << 42);
            dest[14] = ((ulong)src[38] >> (64 - 42)) | ((ulong)src[39] << 1) | ((ulong)src[40] << 24) | ((ulong)src[41] << 47);
            dest[15] = ((ulong)src[41] >> (64 - 47)) | ((ulong)src[42] << 6) | ((ulong)src[43] << 29) | ((ulong)src[44] << 52);
            dest[16] = ((ulong)src[44] >> (64 - 52)) | ((ulong)src[45] << 11) | ((ulong)src[46] << 34) | ((ulong)src[47] << 57);
            dest[17] = ((ulong)src[47] >> (64 - 57)) | ((ulong)src[48] << 16) | ((ulong)src[49] << 39) | ((ulong)src[50] << 62);
            dest[18] = ((ulong)src[50] >> (64 - 62)) | ((ulong)src[51] << 21) | ((ulong)src[52] << 44);
            dest[19] = ((ulong)src[52] >> (64 - 44)) | ((ulong)src[53] << 3) | ((ulong)src[54] << 26) | ((ulong)src[55] << 49);
            dest[20] = ((ulong)src[55] >> (64 - 49)) | ((ulong)src[56] << 8) | ((ulong)src[57] << 31) | ((ulong)src[58] << 54);
            dest[21] = ((ulong)src[58] >> (64 - 54)) | ((ulong)src[59] << 13) | ((ulong)src[60] << 36) | ((ulong)src[61] << 59);
            // src[63] starts at bit 41 and ends at 64, since 41 + 23 = 64, closing the block
            // without a carry.
            dest[22] = ((ulong)src[61] >> (64 - 59)) | ((ulong)src[62] << 18) | ((ulong)src[63] << 41);
            // Advances one block: 64 inputs and 23 output words.
            src += 64;
            dest += 23;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 24-bit inputs into 24 words each, and inputs must be below 2^24.
    /// Eight values are 192 bits, exactly three words, so the block is eight copies of one
    /// three-word pattern that restarts at bit 0 in dest[0], dest[3], and so on up to dest[21].
    /// </summary>
    private static unsafe void Compress_24b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[2] at bit 48 keeps 16 bits here and carries its top 8 to dest[1].
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 24) | ((ulong)src[2] << 48);
            // The 8 carried bits push src[3] to bit 8. src[5] at bit 56 then carries 16 bits into
            // dest[2].
            dest[1] = ((ulong)src[2] >> (64 - 48)) | ((ulong)src[3] << 8) | ((ulong)src[4] << 32) | ((ulong)src[5] << 56);
            // After 16 carried bits, src[6] at bit 16 and src[7] at bit 40 end at bit 64, closing
            // the three-word group with no carry.
            dest[2] = ((ulong)src[5] >> (64 - 56)) | ((ulong)src[6] << 16) | ((ulong)src[7] << 40);
            dest[3] = ((uint)src[8] << 0) | ((ulong)src[9] << 24) | ((ulong)src[10] << 48);
            dest[4] = ((ulong)src[10] >> (64 - 48)) | ((ulong)src[11] << 8) | ((ulong)src[12] << 32) | ((ulong)src[13] << 56);
            dest[5] = ((ulong)src[13] >> (64 - 56)) | ((ulong)src[14] << 16) | ((ulong)src[15] << 40);
            dest[6] = ((uint)src[16] << 0) | ((ulong)src[17] << 24) | ((ulong)src[18] << 48);
            dest[7] = ((ulong)src[18] >> (64 - 48)) | ((ulong)src[19] << 8) | ((ulong)src[20] << 32) | ((ulong)src[21] << 56);
            dest[8] = ((ulong)src[21] >> (64 - 56)) | ((ulong)src[22] << 16) | ((ulong)src[23] << 40);
            dest[9] = ((uint)src[24] << 0) | ((ulong)src[25] << 24) | ((ulong)src[26] << 48);
            dest[10] = ((ulong)src[26] >> (64 - 48)) | ((ulong)src[27] << 8) | ((ulong)src[28] << 32) | ((ulong)src[29] << 56);
            dest[11] = ((ulong)src[29] >> (64 - 56)) | ((ulong)src[30] << 16) | ((ulong)src[31] << 40);
            dest[12] = ((uint)src[32] << 0) | ((ulong)src[33] << 24) | ((ulong)src[34] << 48);
            dest[13] = ((ulong)src[34] >> (64 - 48)) | ((ulong)src[35] << 8) | ((ulong)src[36] << 32) | ((ulong)src[37] << 56);
            dest[14] = ((ulong)src[37] >> (64 - 56)) | ((ulong)src[38] << 16) | ((ulong)src[39] << 40);
            dest[15] = ((uint)src[40] << 0) | ((ulong)src[41] << 24) | ((ulong)src[42] << 48);
            dest[16] = ((ulong)src[42] >> (64 - 48)) | ((ulong)src[43] << 8) | ((ulong)src[44] << 32) | ((ulong)src[45] << 56);
            dest[17] = ((ulong)src[45] >> (64 - 56)) | ((ulong)src[46] << 16) | ((ulong)src[47] << 40);
            dest[18] = ((uint)src[48] << 0) | ((ulong)src[49] << 24) | ((ulong)src[50] << 48);
            dest[19] = ((ulong)src[50] >> (64 - 48)) | ((ulong)src[51] << 8) | ((ulong)src[52] << 32) | ((ulong)src[53] << 56);
            dest[20] = ((ulong)src[53] >> (64 - 56)) | ((ulong)src[54] << 16) | ((ulong)src[55] << 40);
            dest[21] = ((uint)src[56] << 0) | ((ulong)src[57] << 24) | ((ulong)src[58] << 48);
            dest[22] = ((ulong)src[58] >> (64 - 48)) | ((ulong)src[59] << 8) | ((ulong)src[60] << 32) | ((ulong)src[61] << 56);
            dest[23] = ((ulong)src[61] >> (64 - 56)) | ((ulong)src[62] << 16) | ((ulong)src[63] << 40);
            // Advances one block: 64 values read and 24 words written.
            src += 64;
            dest += 24;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 25-bit inputs into 25 words each, and inputs must be below 2^25.
    /// Boundaries align only at the end of the block, since 25 is odd. Large carries leave room for
    /// few whole values: dest[2] holds 22 carried bits of src[5], src[6] at bit 22 and the low 17
    /// bits of src[7] at bit 47.
    /// </summary>
    private static unsafe void Compress_25b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[2] at bit 50 keeps 14 bits, and the other 11 open dest[1], so src[3] starts at
            // bit 11.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 25) | ((ulong)src[2] << 50);
            dest[1] = ((ulong)src[2] >> (64 - 50)) | ((ulong)src[3] << 11) | ((ulong)src[4] << 36) | ((ulong)src[5] << 61);
            dest[2] = ((ulong)src[5] >> (64 - 61)) | ((ulong)src[6] << 22) | ((ulong)src[7] << 47);
            dest[3] = ((ulong)src[7] >> (64 - 47)) | ((ulong)src[8] << 8) | ((ulong)src[9] << 33) | ((ulong)src[10] << 58);
            dest[4] = ((ulong)src[10] >> (64 - 58)) | ((ulong)src[11] << 19) | ((ulong)src[12] << 44);
            dest[5] = ((ulong)src[12] >> (64 - 44)) | ((ulong)src[13] << 5) | ((ulong)src[14] << 30) | ((ulong)src[15] << 55);
            dest[6] = ((ulong)src[15] >> (64 - 55)) | ((ulong)src[16] << 16) | ((ulong)src[17] << 41);
            dest[7] = ((ulong)src[17] >> (64 - 41)) | ((ulong)src[18] << 2) | ((ulong)src[19] << 27) | ((ulong)src[20] << 52);
            // src[23] at bit 63 contributes one bit here. dest[9] takes its other 24 bits, so
            // src[24] there starts at bit 24.
            dest[8] = ((ulong)src[20] >> (64 - 52)) | ((ulong)src[21] << 13) | ((ulong)src[22] << 38) | ((ulong)src[23] << 63);
            dest[9] = ((ulong)src[23] >> (64 - 63)) | ((ulong)src[24] << 24) | ((ulong)src[25] << 49);
            dest[10] = ((ulong)src[25] >> (64 - 49)) | ((ulong)src[26] << 10) | ((ulong)src[27] << 35) | ((ulong)src[28] << 60);
            dest[11] = ((ulong)src[28] >> (64 - 60)) | ((ulong)src[29] << 21) | ((ulong)src[30] << 46);
            dest[12] = ((ulong)src[30] >> (64 - 46)) | ((ulong)src[31] << 7) | ((ulong)src[32] << 32) | ((ulong)src[33] << 57);
            dest[13] = ((ulong)src[33] >> (64 - 57)) | ((ulong)src[34] << 18) | ((ulong)src[35] << 43);
            dest[14] = ((ulong)src[35] >> (64 - 43)) | ((ulong)src[36] << 4) | ((ulong)src[37] << 29) | ((ulong)src[38] << 54);
            dest[15] = ((ulong)src[38] >> (64 - 54)) | ((ulong)src[39] << 15) | ((ulong)src[40] << 40);
            // src[40] began at bit 40 in dest[15], and 40 + 25 = 65, so exactly 1 bit carries into
            // this word and src[41] starts at bit 1.
            dest[16] = ((ulong)src[40] >> (64 - 40)) | ((ulong)src[41] << 1) | ((ulong)src[42] << 26) | ((ulong)src[43] << 51);
            dest[17] = ((ulong)src[43] >> (64 - 51)) | ((ulong)src[44] << 12) | ((ulong)src[45] << 37) | ((ulong)src[46] << 62);
            dest[18] = ((ulong)src[46] >> (64 - 62)) | ((ulong)src[47] << 23) | ((ulong)src[48] << 48);
            dest[19] = ((ulong)src[48] >> (64 - 48)) | ((ulong)src[49] << 9) | ((ulong)src[50] << 34) | ((ulong)src[51] << 59);
            dest[20] = ((ulong)src[51] >> (64 - 59)) | ((ulong)src[52] << 20) | ((ulong)src[53] << 45);
            dest[21] = ((ulong)src[53] >> (64 - 45)) | ((ulong)src[54] << 6) | ((ulong)src[55] << 31) | ((ulong)src[56] << 56);
            dest[22] = ((ulong)src[56] >> (64 - 56)) | ((ulong)src[57] << 17) | ((ulong)src[58] << 42);
            dest[23] = ((ulong)src[58] >> (64 - 42)) | ((ulong)src[59] << 3) | ((ulong)src[60] << 28) | ((ulong)src[61] << 53);
            // src[63] at bit 39 ends at bit 64, closing the block.
            dest[24] = ((ulong)src[61] >> (64 - 53)) | ((ulong)src[62] << 14) | ((ulong)src[63] << 39);
            // Advances one block: 64 inputs and 25 output words.
            src += 64;
            dest += 25;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 26-bit inputs into 26 words each, and inputs must be below 2^26.
    /// Thirty-two values are 832 bits, exactly 13 words, so dest[13..25] repeat the layout of
    /// dest[0..12] for src[32..63].
    /// </summary>
    private static unsafe void Compress_26b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[2] at bit 52 keeps 12 bits and carries 14, so src[3] in dest[1] starts at bit
            // 14.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 26) | ((ulong)src[2] << 52);
            // After the 14-bit carry, only src[3] fits whole. src[4] at bit 40 is split 24 + 2,
            // which is why dest[2] begins with 2 carried bits and src[5] sits at bit 2.
            dest[1] = ((ulong)src[2] >> (64 - 52)) | ((ulong)src[3] << 14) | ((ulong)src[4] << 40);
            dest[2] = ((ulong)src[4] >> (64 - 40)) | ((ulong)src[5] << 2) | ((ulong)src[6] << 28) | ((ulong)src[7] << 54);
            dest[3] = ((ulong)src[7] >> (64 - 54)) | ((ulong)src[8] << 16) | ((ulong)src[9] << 42);
            dest[4] = ((ulong)src[9] >> (64 - 42)) | ((ulong)src[10] << 4) | ((ulong)src[11] << 30) | ((ulong)src[12] << 56);
            dest[5] = ((ulong)src[12] >> (64 - 56)) | ((ulong)src[13] << 18) | ((ulong)src[14] << 44);
            dest[6] = ((ulong)src[14] >> (64 - 44)) | ((ulong)src[15] << 6) | ((ulong)src[16] << 32) | ((ulong)src[17] << 58);
            dest[7] = ((ulong)src[17] >> (64 - 58)) | ((ulong)src[18] << 20) | ((ulong)src[19] << 46);
            dest[8] = ((ulong)src[19] >> (64 - 46)) | ((ulong)src[20] << 8) | ((ulong)src[21] << 34) | ((ulong)src[22] << 60);
            dest[9] = ((ulong)src[22] >> (64 - 60)) | ((ulong)src[23] << 22) | ((ulong)src[24] << 48);
            dest[10] = ((ulong)src[24] >> (64 - 48)) | ((ulong)src[25] << 10) | ((ulong)src[26] << 36) | ((ulong)src[27] << 62);
            dest[11] = ((ulong)src[27] >> (64 - 62)) | ((ulong)src[28] << 24) | ((ulong)src[29] << 50);
            // src[31] at bit 38 ends at bit 64, closing the first half with no carry.
            dest[12] = ((ulong)src[29] >> (64 - 50)) | ((ulong)src[30] << 12) | ((ulong)src[31] << 38);
            // Restarts at bit 0 with src[32], mirroring dest[0] for the second half.
            dest[13] = ((uint)src[32] << 0) | ((ulong)src[33] << 26) | ((ulong)src[34] << 52);
            dest[14] = ((ulong)src[34] >> (64 - 52)) | ((ulong)src[35] << 14) | ((ulong)src[36] << 40);
            dest[15] = ((ulong)src[36] >> (64 - 40)) | ((ulong)src[37] << 2) | ((ulong)src[38] << 28) | ((ulong)src[39] << 54);
            dest[16] = ((ulong)src[39] >> (64 - 54)) | ((ulong)src[40] << 16) | ((ulong)src[41] << 42);
            dest[17] = ((ulong)src[41] >> (64 - 42)) | ((ulong)src[42] << 4) | ((ulong)src[43] << 30) | ((ulong)src[44] << 56);
            dest[18] = ((ulong)src[44] >> (64 - 56)) | ((ulong)src[45] << 18) | ((ulong)src[46] << 44);
            dest[19] = ((ulong)src[46] >> (64 - 44)) | ((ulong)src[47] << 6) | ((ulong)src[48] << 32) | ((ulong)src[49] << 58);
            dest[20] = ((ulong)src[49] >> (64 - 58)) | ((ulong)src[50] << 20) | ((ulong)src[51] << 46);
            dest[21] = ((ulong)src[51] >> (64 - 46)) | ((ulong)src[52] << 8) | ((ulong)src[53] << 34) | ((ulong)src[54] << 60);
            dest[22] = ((ulong)src[54] >> (64 - 60)) | ((ulong)src[55] << 22) | ((ulong)src[56] << 48);
            dest[23] = ((ulong)src[56] >> (64 - 48)) | ((ulong)src[57] << 10) | ((ulong)src[58] << 36) | ((ulong)src[59] << 62);
            dest[24] = ((ulong)src[59] >> (64 - 62)) | ((ulong)src[60] << 24) | ((ulong)src[61] << 50);
            dest[25] = ((ulong)src[61] >> (64 - 50)) | ((ulong)src[62] << 12) | ((ulong)src[63] << 38);
            // Advances one block: 64 values read and 26 words written.
            src += 64;
            dest += 26;
        }
    }

    /// <summary>
    /// Packs 64-value blocks of 27-bit inputs into 27 words each, and inputs must be below 2^27.
    /// Since 27 is odd, only the end of the block aligns with the end of a word. With values this
    /// wide, many words hold just three pieces. A word that receives a small carry fits four, as
    /// dest[8] does with 1 bit from src[18].
    /// </summary>
    private static unsafe void Compress_27b(int numBatches, uint* src, ulong* dest)
    {
        var loopEnd = src + 64 * numBatches;
        while (src < loopEnd)
        {
            // src[2] at bit 54 keeps 10 bits and carries 17, so src[3] in dest[1] starts at bit
            // 17.
            dest[0] = ((uint)src[0] << 0) | ((ulong)src[1] << 27) | ((ulong)src[2] << 54);
            dest[1] = ((ulong)src[2] >> (64 - 54)) | ((ulong)src[3] << 17) | ((ulong)src[4] << 44);
            dest[2] = ((ulong)src[4] >> (64 - 44)) | ((ulong)src[5] << 7) | ((ulong)src[6] << 34) | ((ulong)src[7] << 61);
            dest[3] = ((ulong)src[7] >> (64 - 61)) | ((ulong)src[8] << 24) | ((ulong)src[9] << 51);
            dest[4] = ((ulong)src[9] >> (64 - 51)) | ((ulong)src[10] << 14) | ((ulong)src[11] << 41);
            dest[5] = ((ulong)src[11] >> (64 - 41)) | ((ulong)src[12] << 4) | ((ulong)src[13] << 31) | ((ulong)src[14] << 58);
            dest[6] = ((ulong)src[14] >> (64 - 58)) | ((ulong)src[15] << 21) | ((ulong)src[16] << 48);
            dest[7] = ((ulong)src[16] >> (64 - 48)) | ((ulong)src[17] << 11) | ((ulong)src[18] << 38);
            // src[18] started at bit 38 in dest[7], and 38 + 27 = 65 leaves one bit for this word,
            // so src[19] starts at bit 1.
            dest[8] = ((ulong)src[18] >> (64 - 38)) | ((ulong)src[19] << 1) | ((ulong)src[20] << 28) | ((ulong)src[21] << 55);
            dest[9] = ((ulong)src[21] >> (64 - 55)) | ((ulong)src[22] << 18) | ((ulong)src[23] << 45);
            dest[10] = ((ulong)src[23] >> (64 - 45)) | ((ulong)src[24] << 8) | ((ulong)src[25] << 35) | ((ulong)src[26] << 62);
            dest[11] = ((ulong)src[26] >> (64 - 62)) | ((ulong)src[27] << 25) | ((ulong)src[28] << 52);
            dest[12] = ((ulong)src[28] >> (64 - 52)) | ((ulong)src[29] << 15) | ((ulong)src[30] << 42);
            dest[13] = ((ulong)src[30] >> (64 - 42)) | ((ulong)src[31] << 5) | ((ulong)src[32] << 32) | ((ulong)src[33] << 59);
            dest[14] = ((ulong)src[33] >> (64 - 59)) | ((ulong)src[34] << 22) | ((ulong)src[35] << 49);
            dest[15] = ((ulong)src[35] >> (64 - 49)) | ((ulong)src[36] << 12) | ((ulong)src[37] << 39);
            dest[16] = ((ulong)src[37] >> (64 - 39)) | ((ulong)src[38] << 2) | ((ulong)src[39] << 29) | ((ulong)src[40] << 56);
            dest[17] = ((ulong)src[40] >> (64 - 56)) | ((ulong)src[41] << 19) | ((ulong)src[42] << 46);
            // src[45] at bit 63 contributes one bit. Its other 26 bits open dest[19], so src[46]
            // starts at bit 26 there.
            dest[18] = ((ulong)src[42] >> (64 - 46)) | ((ulong)src[43] << 9) | ((ulong)src[44] << 36) | ((ulong)src[45] << 63);
            dest[19] = ((ulong)src[45] >> (64 - 63)) | ((ulong)src[46] << 26) | ((ulong)src[47] << 53);
            dest[20] = ((ulong)src[47] >> (64 - 53)) | ((ulong)src[48] << 16) | ((ulong)src[49] << 43);
            dest[21] = ((ulong)src[49] >> (64 - 43)) | ((ulong)src[50] << 6) | ((ulong)src[51] << 33) | ((ulong)src[52] << 60);
            dest[22] = ((ulong)src[52] >> (64 - 60)) | ((ulong)src[53] << 23) | ((ulong)src[54] << 50);
            dest[23] = ((ulong)src[54] >> (64 - 50)) | ((ulong)src[55] << 13) | ((ulong)src[56] << 40);
            dest[24] = ((ulong)src[56] >> (64 - 40)) | ((ulong)src[57] << 3) | ((ulong)src[58] << 30) | ((ulong)src[59] << 57);
            dest[25] = ((ulong)src[59] >> (64 - 57)) | ((ulong)src[60] << 20) | ((ulong)src[61] << 47);
            // src[63] at bit 37 ends at bit 64, since 37 + 27 = 64, so no bits spill past the
            // block's 27th word.
            dest[26] = ((ulong)src[61] >> (64 - 47)) | ((ulong)src[62] << 10) | ((ulong)src[63] << 37);
            // Advances one block: 64 inputs consumed and 27 words produced.
            src += 64;
            dest += 27;
        }
    }

    #endregion
}
