/*
 * Decodes bit-packed unsigned integers 24 to 28 bits wide into 32-bit ints, with one unrolled
 * routine per width. Each routine reads the input as consecutive 64-bit words. Value k of width w
 * occupies stream bits k*w through k*w+w-1, counted from the least significant bit of the first
 * word, so a value that crosses a word boundary is rebuilt from the top of one word and the bottom
 * of the next. Work is done in batches of 64 values, which for width w fill exactly w words, so no
 * state carries between batches or calls. Callers must supply numBatches*w readable words and
 * numBatches*64 writable ints, because nothing here checks lengths.
 */
using System.Buffers;
using System.Buffers.Binary;

namespace Morph.DataServices.Aux;

public static partial class Bitpacker
{
    /// <summary>
    /// Unpacks 24-bit values, reading 24 words and writing 64 ints per batch. Value k starts at
    /// stream bit 24k, which is word 24k/64 at shift 24k%64. For value 2 that is bit 48 of t0, so
    /// its low 16 bits come from t0 &gt;&gt; 48 and its high 8 bits from t1 &lt;&lt; 16, and the
    /// mask 0xffffff drops anything above. Eight values fill 192 bits, exactly three words, so the
    /// shifts 0, 24, 48, 8, 32, 56, 16, 40 repeat from t3, t6 and so on.
    /// </summary>
    private static unsafe void Unpack64Integers_24b(int numBatches, ulong* src, int* dest)
    {
        // A numBatches of zero or less skips the loop, so nothing is read or written. Each pass
        // depends only on the words at the current src position.
        for (int i = 0; i < numBatches; i++)
        {
            // All 24 words of the batch are loaded into locals before any output is written. A
            // word shared by several values is therefore read once, for example t0, which feeds
            // values 0, 1 and the low part of 2.
            ulong t0 = *src;
            ulong t1 = *(src + 1);
            ulong t2 = *(src + 2);
            ulong t3 = *(src + 3);
            ulong t4 = *(src + 4);
            ulong t5 = *(src + 5);
            ulong t6 = *(src + 6);
            ulong t7 = *(src + 7);
            ulong t8 = *(src + 8);
            ulong t9 = *(src + 9);
            ulong t10 = *(src + 10);
            ulong t11 = *(src + 11);
            ulong t12 = *(src + 12);
            ulong t13 = *(src + 13);
            ulong t14 = *(src + 14);
            ulong t15 = *(src + 15);
            ulong t16 = *(src + 16);
            ulong t17 = *(src + 17);
            ulong t18 = *(src + 18);
            ulong t19 = *(src + 19);
            ulong t20 = *(src + 20);
            ulong t21 = *(src + 21);
            ulong t22 = *(src + 22);
            ulong t23 = *(src + 23);

            *(dest + 0) = (int)((t0 >> 0) & 0xffffff);
            *(dest + 1) = (int)((t0 >> 24) & 0xffffff);
            *(dest + 2) = (int)(((t0 >> 48) | (t1 << (64 - 48))) & 0xffffff);
            *(dest + 3) = (int)((t1 >> 8) & 0xffffff);
            *(dest + 4) = (int)((t1 >> 32) & 0xffffff);
            *(dest + 5) = (int)(((t1 >> 56) | (t2 << (64 - 56))) & 0xffffff);
            *(dest + 6) = (int)((t2 >> 16) & 0xffffff);
            *(dest + 7) = (int)((t2 >> 40) & 0xffffff);
            *(dest + 8) = (int)((t3 >> 0) & 0xffffff);
            *(dest + 9) = (int)((t3 >> 24) & 0xffffff);
            *(dest + 10) = (int)(((t3 >> 48) | (t4 << (64 - 48))) & 0xffffff);
            *(dest + 11) = (int)((t4 >> 8) & 0xffffff);
            *(dest + 12) = (int)((t4 >> 32) & 0xffffff);
            *(dest + 13) = (int)(((t4 >> 56) | (t5 << (64 - 56))) & 0xffffff);
            *(dest + 14) = (int)((t5 >> 16) & 0xffffff);
            *(dest + 15) = (int)((t5 >> 40) & 0xffffff);
            *(dest + 16) = (int)((t6 >> 0) & 0xffffff);
            *(dest + 17) = (int)((t6 >> 24) & 0xffffff);
            *(dest + 18) = (int)(((t6 >> 48) | (t7 << (64 - 48))) & 0xffffff);
            *(dest + 19) = (int)((t7 >> 8) & 0xffffff);
            *(dest + 20) = (int)((t7 >> 32) & 0xffffff);
            *(dest + 21) = (int)(((t7 >> 56) | (t8 << (64 - 56))) & 0xffffff);
            *(dest + 22) = (int)((t8 >> 16) & 0xffffff);
            *(dest + 23) = (int)((t8 >> 40) & 0xffffff);
            *(dest + 24) = (int)((t9 >> 0) & 0xffffff);
            *(dest + 25) = (int)((t9 >> 24) & 0xffffff);
            *(dest + 26) = (int)(((t9 >> 48) | (t10 << (64 - 48))) & 0xffffff);
            *(dest + 27) = (int)((t10 >> 8) & 0xffffff);
            *(dest + 28) = (int)((t10 >> 32) & 0xffffff);
            *(dest + 29) = (int)(((t10 >> 56) | (t11 << (64 - 56))) & 0xffffff);
            *(dest + 30) = (int)((t11 >> 16) & 0xffffff);
            *(dest + 31) = (int)((t11 >> 40) & 0xffffff);
            *(dest + 32) = (int)((t12 >> 0) & 0xffffff);
            *(dest + 33) = (int)((t12 >> 24) & 0xffffff);
            *(dest + 34) = (int)(((t12 >> 48) | (t13 << (64 - 48))) & 0xffffff);
            *(dest + 35) = (int)((t13 >> 8) & 0xffffff);
            *(dest + 36) = (int)((t13 >> 32) & 0xffffff);
            *(dest + 37) = (int)(((t13 >> 56) | (t14 << (64 - 56))) & 0xffffff);
            *(dest + 38) = (int)((t14 >> 16) & 0xffffff);
            *(dest + 39) = (int)((t14 >> 40) & 0xffffff);
            *(dest + 40) = (int)((t15 >> 0) & 0xffffff);
            *(dest + 41) = (int)((t15 >> 24) & 0xffffff);
            *(dest + 42) = (int)(((t15 >> 48) | (t16 << (64 - 48))) & 0xffffff);
            *(dest + 43) = (int)((t16 >> 8) & 0xffffff);
            *(dest + 44) = (int)((t16 >> 32) & 0xffffff);
            *(dest + 45) = (int)(((t16 >> 56) | (t17 << (64 - 56))) & 0xffffff);
            *(dest + 46) = (int)((t17 >> 16) & 0xffffff);
            *(dest + 47) = (int)((t17 >> 40) & 0xffffff);
            *(dest + 48) = (int)((t18 >> 0) & 0xffffff);
            *(dest + 49) = (int)((t18 >> 24) & 0xffffff);
            *(dest + 50) = (int)(((t18 >> 48) | (t19 << (64 - 48))) & 0xffffff);
            *(dest + 51) = (int)((t19 >> 8) & 0xffffff);
            *(dest + 52) = (int)((t19 >> 32) & 0xffffff);
            *(dest + 53) = (int)(((t19 >> 56) | (t20 << (64 - 56))) & 0xffffff);
            *(dest + 54) = (int)((t20 >> 16) & 0xffffff);
            *(dest + 55) = (int)((t20 >> 40) & 0xffffff);
            *(dest + 56) = (int)((t21 >> 0) & 0xffffff);
            *(dest + 57) = (int)((t21 >> 24) & 0xffffff);
            *(dest + 58) = (int)(((t21 >> 48) | (t22 << (64 - 48))) & 0xffffff);
            *(dest + 59) = (int)((t22 >> 8) & 0xffffff);
            *(dest + 60) = (int)((t22 >> 32) & 0xffffff);
            *(dest + 61) = (int)(((t22 >> 56) | (t23 << (64 - 56))) & 0xffffff);
            *(dest + 62) = (int)((t23 >> 16) & 0xffffff);
            *(dest + 63) = (int)((t23 >> 40) & 0xffffff);

            // The batch consumed 64 × 24 = 1536 bits, which is exactly 24 words. The next batch
            // therefore starts at bit 0 of a fresh word, and its first value needs nothing from
            // this batch.
            src += 24;
            // Each batch writes exactly 64 ints. Because the 24-bit mask clears everything above
            // bit 23 before the cast, every output lies in 0..16777215 and is never negative.
            dest += 64;
        }
    }

    /// <summary>
    /// Unpacks 25-bit values, 25 words in and 64 ints out per batch. Because 25 is odd, the shift
    /// never returns to 0 inside a batch. Value 23 is the tightest case: it starts at bit 575 =
    /// 8*64 + 63, so t8 &gt;&gt; 63 supplies one bit and t9 &lt;&lt; 1 the other 24. Value 24 then
    /// starts at bit 600, which is t9 &gt;&gt; 24.
    /// </summary>
    private static unsafe void Unpack64Integers_25b(int numBatches, ulong* src, int* dest)
    {
        // Zero or negative numBatches leaves src and dest untouched. Every pass handles one
        // self-contained block of 25 words.
        for (int i = 0; i < numBatches; i++)
        {
            // Loads the batch's 25 words once, since most words contribute to two or three values,
            // and many values straddle a pair of words.
            ulong t0 = *src;
            ulong t1 = *(src + 1);
            ulong t2 = *(src + 2);
            ulong t3 = *(src + 3);
            ulong t4 = *(src + 4);
            ulong t5 = *(src + 5);
            ulong t6 = *(src + 6);
            ulong t7 = *(src + 7);
            ulong t8 = *(src + 8);
            ulong t9 = *(src + 9);
            ulong t10 = *(src + 10);
            ulong t11 = *(src + 11);
            ulong t12 = *(src + 12);
            ulong t13 = *(src + 13);
            ulong t14 = *(src + 14);
            ulong t15 = *(src + 15);
            ulong t16 = *(src + 16);
            ulong t17 = *(src + 17);
            ulong t18 = *(src + 18);
            ulong t19 = *(src + 19);
            ulong t20 = *(src + 20);
            ulong t21 = *(src + 21);
            ulong t22 = *(src + 22);
            ulong t23 = *(src + 23);
            ulong t24 = *(src + 24);

            *(dest + 0) = (int)((t0 >> 0) & 0x1ffffff);
            *(dest + 1) = (int)((t0 >> 25) & 0x1ffffff);
            *(dest + 2) = (int)(((t0 >> 50) | (t1 << (64 - 50))) & 0x1ffffff);
            *(dest + 3) = (int)((t1 >> 11) & 0x1ffffff);
            *(dest + 4) = (int)((t1 >> 36) & 0x1ffffff);
            *(dest + 5) = (int)(((t1 >> 61) | (t2 << (64 - 61))) & 0x1ffffff);
            *(dest + 6) = (int)((t2 >> 22) & 0x1ffffff);
            *(dest + 7) = (int)(((t2 >> 47) | (t3 << (64 - 47))) & 0x1ffffff);
            *(dest + 8) = (int)((t3 >> 8) & 0x1ffffff);
            *(dest + 9) = (int)((t3 >> 33) & 0x1ffffff);
            *(dest + 10) = (int)(((t3 >> 58) | (t4 << (64 - 58))) & 0x1ffffff);
            *(dest + 11) = (int)((t4 >> 19) & 0x1ffffff);
            *(dest + 12) = (int)(((t4 >> 44) | (t5 << (64 - 44))) & 0x1ffffff);
            *(dest + 13) = (int)((t5 >> 5) & 0x1ffffff);
            *(dest + 14) = (int)((t5 >> 30) & 0x1ffffff);
            *(dest + 15) = (int)(((t5 >> 55) | (t6 << (64 - 55))) & 0x1ffffff);
            *(dest + 16) = (int)((t6 >> 16) & 0x1ffffff);
            *(dest + 17) = (int)(((t6 >> 41) | (t7 << (64 - 41))) & 0x1ffffff);
            *(dest + 18) = (int)((t7 >> 2) & 0x1ffffff);
            *(dest + 19) = (int)((t7 >> 27) & 0x1ffffff);
            *(dest + 20) = (int)(((t7 >> 52) | (t8 << (64 - 52))) & 0x1ffffff);
            *(dest + 21) = (int)((t8 >> 13) & 0x1ffffff);
            *(dest + 22) = (int)((t8 >> 38) & 0x1ffffff);
            *(dest + 23) = (int)(((t8 >> 63) | (t9 << (64 - 63))) & 0x1ffffff);
            *(dest + 24) = (int)((t9 >> 24) & 0x1ffffff);
            *(dest + 25) = (int)(((t9 >> 49) | (t10 << (64 - 49))) & 0x1ffffff);
            *(dest + 26) = (int)((t10 >> 10) & 0x1ffffff);
            *(dest + 27) = (int)((t10 >> 35) & 0x1ffffff);
            *(dest + 28) = (int)(((t10 >> 60) | (t11 << (64 - 60))) & 0x1ffffff);
            *(dest + 29) = (int)((t11 >> 21) & 0x1ffffff);
            *(dest + 30) = (int)(((t11 >> 46) | (t12 << (64 - 46))) & 0x1ffffff);
            *(dest + 31) = (int)((t12 >> 7) & 0x1ffffff);
            *(dest + 32) = (int)((t12 >> 32) & 0x1ffffff);
            *(dest + 33) = (int)(((t12 >> 57) | (t13 << (64 - 57))) & 0x1ffffff);
            *(dest + 34) = (int)((t13 >> 18) & 0x1ffffff);
            *(dest + 35) = (int)(((t13 >> 43) | (t14 << (64 - 43))) & 0x1ffffff);
            *(dest + 36) = (int)((t14 >> 4) & 0x1ffffff);
            *(dest + 37) = (int)((t14 >> 29) & 0x1ffffff);
            *(dest + 38) = (int)(((t14 >> 54) | (t15 << (64 - 54))) & 0x1ffffff);
            *(dest + 39) = (int)((t15 >> 15) & 0x1ffffff);
            *(dest + 40) = (int)(((t15 >> 40) | (t16 << (64 - 40))) & 0x1ffffff);
            *(dest + 41) = (int)((t16 >> 1) & 0x1ffffff);
            *(dest + 42) = (int)((t16 >> 26) & 0x1ffffff);
            *(dest + 43) = (int)(((t16 >> 51) | (t17 << (64 - 51))) & 0x1ffffff);
            *(dest + 44) = (int)((t17 >> 12) & 0x1ffffff);
            *(dest + 45) = (int)((t17 >> 37) & 0x1ffffff);
            *(dest + 46) = (int)(((t17 >> 62) | (t18 << (64 - 62))) & 0x1ffffff);
            *(dest + 47) = (int)((t18 >> 23) & 0x1ffffff);
            *(dest + 48) = (int)(((t18 >> 48) | (t19 << (64 - 48))) & 0x1ffffff);
            *(dest + 49) = (int)((t19 >> 9) & 0x1ffffff);
            *(dest + 50) = (int)((t19 >> 34) & 0x1ffffff);
            *(dest + 51) = (int)(((t19 >> 59) | (t20 << (64 - 59))) & 0x1ffffff);
            *(dest + 52) = (int)((t20 >> 20) & 0x1ffffff);
            *(dest + 53) = (int)(((t20 >> 45) | (t21 << (64 - 45))) & 0x1ffffff);
            *(dest + 54) = (int)((t21 >> 6) & 0x1ffffff);
            *(dest + 55) = (int)((t21 >> 31) & 0x1ffffff);
            *(dest + 56) = (int)(((t21 >> 56) | (t22 << (64 - 56))) & 0x1ffffff);
            *(dest + 57) = (int)((t22 >> 17) & 0x1ffffff);
            *(dest + 58) = (int)(((t22 >> 42) | (t23 << (64 - 42))) & 0x1ffffff);
            *(dest + 59) = (int)((t23 >> 3) & 0x1ffffff);
            *(dest + 60) = (int)((t23 >> 28) & 0x1ffffff);
            *(dest + 61) = (int)(((t23 >> 53) | (t24 << (64 - 53))) & 0x1ffffff);
            *(dest + 62) = (int)((t24 >> 14) & 0x1ffffff);
            *(dest + 63) = (int)((t24 >> 39) & 0x1ffffff);

            // The batch used 64 × 25 = 1600 bits, exactly 25 words. The last value (t24 >> 39,
            // bits 39..63) ends on the word boundary, so the next batch restarts at shift 0.
            src += 25;
            // Writes 64 ints per batch. The 0x1ffffff mask keeps each result within 0..33554431,
            // so the int cast never produces a negative number.
            dest += 64;
        }
    }

    /// <summary>
    /// Unpacks 26-bit values, 26 words in and 64 ints out per batch. Value 4 starts at bit 104 = 64
    /// + 40, so t1 &gt;&gt; 40 gives 24 bits and t2 &lt;&lt; 24 the remaining 2; value 5 then lies
    /// wholly in t2 at shift 2. After 32 values the stream has used 832 bits, which is exactly 13
    /// words. That is why value 32 reads t13 &gt;&gt; 0, and values 32..63 repeat the shifts of
    /// values 0..31 on words t13..t25.
    /// </summary>
    private static unsafe void Unpack64Integers_26b(int numBatches, ulong* src, int* dest)
    {
        // A non-positive numBatches performs no work. Passes share nothing beyond the advancing
        // src and dest pointers.
        for (int i = 0; i < numBatches; i++)
        {
            // Loads the batch's 26 words up front, so a word split between neighbouring values is
            // fetched from memory only once.
            ulong t0 = *src;
            ulong t1 = *(src + 1);
            ulong t2 = *(src + 2);
            ulong t3 = *(src + 3);
            ulong t4 = *(src + 4);
            ulong t5 = *(src + 5);
            ulong t6 = *(src + 6);
            ulong t7 = *(src + 7);
            ulong t8 = *(src + 8);
            ulong t9 = *(src + 9);
            ulong t10 = *(src + 10);
            ulong t11 = *(src + 11);
            ulong t12 = *(src + 12);
            ulong t13 = *(src + 13);
            ulong t14 = *(src + 14);
            ulong t15 = *(src + 15);
            ulong t16 = *(src + 16);
            ulong t17 = *(src + 17);
            ulong t18 = *(src + 18);
            ulong t19 = *(src + 19);
            ulong t20 = *(src + 20);
            ulong t21 = *(src + 21);
            ulong t22 = *(src + 22);
            ulong t23 = *(src + 23);
            ulong t24 = *(src + 24);
            ulong t25 = *(src + 25);

            *(dest + 0) = (int)((t0 >> 0) & 0x3ffffff);
            *(dest + 1) = (int)((t0 >> 26) & 0x3ffffff);
            *(dest + 2) = (int)(((t0 >> 52) | (t1 << (64 - 52))) & 0x3ffffff);
            *(dest + 3) = (int)((t1 >> 14) & 0x3ffffff);
            *(dest + 4) = (int)(((t1 >> 40) | (t2 << (64 - 40))) & 0x3ffffff);
            *(dest + 5) = (int)((t2 >> 2) & 0x3ffffff);
            *(dest + 6) = (int)((t2 >> 28) & 0x3ffffff);
            *(dest + 7) = (int)(((t2 >> 54) | (t3 << (64 - 54))) & 0x3ffffff);
            *(dest + 8) = (int)((t3 >> 16) & 0x3ffffff);
            *(dest + 9) = (int)(((t3 >> 42) | (t4 << (64 - 42))) & 0x3ffffff);
            *(dest + 10) = (int)((t4 >> 4) & 0x3ffffff);
            *(dest + 11) = (int)((t4 >> 30) & 0x3ffffff);
            *(dest + 12) = (int)(((t4 >> 56) | (t5 << (64 - 56))) & 0x3ffffff);
            *(dest + 13) = (int)((t5 >> 18) & 0x3ffffff);
            *(dest + 14) = (int)(((t5 >> 44) | (t6 << (64 - 44))) & 0x3ffffff);
            *(dest + 15) = (int)((t6 >> 6) & 0x3ffffff);
            *(dest + 16) = (int)((t6 >> 32) & 0x3ffffff);
            *(dest + 17) = (int)(((t6 >> 58) | (t7 << (64 - 58))) & 0x3ffffff);
            *(dest + 18) = (int)((t7 >> 20) & 0x3ffffff);
            *(dest + 19) = (int)(((t7 >> 46) | (t8 << (64 - 46))) & 0x3ffffff);
            *(dest + 20) = (int)((t8 >> 8) & 0x3ffffff);
            *(dest + 21) = (int)((t8 >> 34) & 0x3ffffff);
            *(dest + 22) = (int)(((t8 >> 60) | (t9 << (64 - 60))) & 0x3ffffff);
            *(dest + 23) = (int)((t9 >> 22) & 0x3ffffff);
            *(dest + 24) = (int)(((t9 >> 48) | (t10 << (64 - 48))) & 0x3ffffff);
            *(dest + 25) = (int)((t10 >> 10) & 0x3ffffff);
            *(dest + 26) = (int)((t10 >> 36) & 0x3ffffff);
            *(dest + 27) = (int)(((t10 >> 62) | (t11 << (64 - 62))) & 0x3ffffff);
            *(dest + 28) = (int)((t11 >> 24) & 0x3ffffff);
            *(dest + 29) = (int)(((t11 >> 50) | (t12 << (64 - 50))) & 0x3ffffff);
            *(dest + 30) = (int)((t12 >> 12) & 0x3ffffff);
            *(dest + 31) = (int)((t12 >> 38) & 0x3ffffff);
            *(dest + 32) = (int)((t13 >> 0) & 0x3ffffff);
            *(dest + 33) = (int)((t13 >> 26) & 0x3ffffff);
            *(dest + 34) = (int)(((t13 >> 52) | (t14 << (64 - 52))) & 0x3ffffff);
            *(dest + 35) = (int)((t14 >> 14) & 0x3ffffff);
            *(dest + 36) = (int)(((t14 >> 40) | (t15 << (64 - 40))) & 0x3ffffff);
            *(dest + 37) = (int)((t15 >> 2) & 0x3ffffff);
            *(dest + 38) = (int)((t15 >> 28) & 0x3ffffff);
            *(dest + 39) = (int)(((t15 >> 54) | (t16 << (64 - 54))) & 0x3ffffff);
            *(dest + 40) = (int)((t16 >> 16) & 0x3ffffff);
            *(dest + 41) = (int)(((t16 >> 42) | (t17 << (64 - 42))) & 0x3ffffff);
            *(dest + 42) = (int)((t17 >> 4) & 0x3ffffff);
            *(dest + 43) = (int)((t17 >> 30) & 0x3ffffff);
            *(dest + 44) = (int)(((t17 >> 56) | (t18 << (64 - 56))) & 0x3ffffff);
            *(dest + 45) = (int)((t18 >> 18) & 0x3ffffff);
            *(dest + 46) = (int)(((t18 >> 44) | (t19 << (64 - 44))) & 0x3ffffff);
            *(dest + 47) = (int)((t19 >> 6) & 0x3ffffff);
            *(dest + 48) = (int)((t19 >> 32) & 0x3ffffff);
            *(dest + 49) = (int)(((t19 >> 58) | (t20 << (64 - 58))) & 0x3ffffff);
            *(dest + 50) = (int)((t20 >> 20) & 0x3ffffff);
            *(dest + 51) = (int)(((t20 >> 46) | (t21 << (64 - 46))) & 0x3ffffff);
            *(dest + 52) = (int)((t21 >> 8) & 0x3ffffff);
            *(dest + 53) = (int)((t21 >> 34) & 0x3ffffff);
            *(dest + 54) = (int)(((t21 >> 60) | (t22 << (64 - 60))) & 0x3ffffff);
            *(dest + 55) = (int)((t22 >> 22) & 0x3ffffff);
            *(dest + 56) = (int)(((t22 >> 48) | (t23 << (64 - 48))) & 0x3ffffff);
            *(dest + 57) = (int)((t23 >> 10) & 0x3ffffff);
            *(dest + 58) = (int)((t23 >> 36) & 0x3ffffff);
            *(dest + 59) = (int)(((t23 >> 62) | (t24 << (64 - 62))) & 0x3ffffff);
            *(dest + 60) = (int)((t24 >> 24) & 0x3ffffff);
            *(dest + 61) = (int)(((t24 >> 50) | (t25 << (64 - 50))) & 0x3ffffff);
            *(dest + 62) = (int)((t25 >> 12) & 0x3ffffff);
            *(dest + 63) = (int)((t25 >> 38) & 0x3ffffff);
            // The batch used 64 × 26 = 1664 bits, which is exactly 26 words. The next batch's
            // first value therefore begins at bit 0 of the next word.
            src += 26;
            // Writes 64 ints per batch. With the 0x3ffffff mask, outputs stay within 0..67108863
            // and are non-negative after the cast.
            dest += 64;
        }
    }

    /// <summary>
    /// Unpacks 27-bit values, 27 words in and 64 ints out per batch. Value 45 starts at 45*27 =
    /// 1215 = 18*64 + 63, so one bit comes from t18 &gt;&gt; 63 and 26 bits come from t19 &lt;&lt;
    /// 1. Value 46 then begins at bit 1242, which is t19 &gt;&gt; 26. Because the width is odd, the
    /// layout does not realign to shift 0 until the batch ends.
    /// </summary>
    private static unsafe void Unpack64Integers_27b(int numBatches, ulong* src, int* dest)
    {
        // Nothing runs when numBatches is zero or negative. Each pass decodes one block of 27
        // words independently of earlier passes.
        for (int i = 0; i < numBatches; i++)
        {
            // Loads the batch's 27 words once. Thirteen of the values straddle two words, so each
            // word of a straddling pair is used twice.
            ulong t0 = *src;
            ulong t1 = *(src + 1);
            ulong t2 = *(src + 2);
            ulong t3 = *(src + 3);
            ulong t4 = *(src + 4);
            ulong t5 = *(src + 5);
            ulong t6 = *(src + 6);
            ulong t7 = *(src + 7);
            ulong t8 = *(src + 8);
            ulong t9 = *(src + 9);
            ulong t10 = *(src + 10);
            ulong t11 = *(src + 11);
            ulong t12 = *(src + 12);
            ulong t13 = *(src + 13);
            ulong t14 = *(src + 14);
            ulong t15 = *(src + 15);
            ulong t16 = *(src + 16);
            ulong t17 = *(src + 17);
            ulong t18 = *(src + 18);
            ulong t19 = *(src + 19);
            ulong t20 = *(src + 20);
            ulong t21 = *(src + 21);
            ulong t22 = *(src + 22);
            ulong t23 = *(src + 23);
            ulong t24 = *(src + 24);
            ulong t25 = *(src + 25);
            ulong t26 = *(src + 26);

            *(dest + 0) = (int)((t0 >> 0) & 0x7ffffff);
            *(dest + 1) = (int)((t0 >> 27) & 0x7ffffff);
            *(dest + 2) = (int)(((t0 >> 54) | (t1 << (64 - 54))) & 0x7ffffff);
            *(dest + 3) = (int)((t1 >> 17) & 0x7ffffff);
            *(dest + 4) = (int)(((t1 >> 44) | (t2 << (64 - 44))) & 0x7ffffff);
            *(dest + 5) = (int)((t2 >> 7) & 0x7ffffff);
            *(dest + 6) = (int)((t2 >> 34) & 0x7ffffff);
            *(dest + 7) = (int)(((t2 >> 61) | (t3 << (64 - 61))) & 0x7ffffff);
            *(dest + 8) = (int)((t3 >> 24) & 0x7ffffff);
            *(dest + 9) = (int)(((t3 >> 51) | (t4 << (64 - 51))) & 0x7ffffff);
            *(dest + 10) = (int)((t4 >> 14) & 0x7ffffff);
            *(dest + 11) = (int)(((t4 >> 41) | (t5 << (64 - 41))) & 0x7ffffff);
            *(dest + 12) = (int)((t5 >> 4) & 0x7ffffff);
            *(dest + 13) = (int)((t5 >> 31) & 0x7ffffff);
            *(dest + 14) = (int)(((t5 >> 58) | (t6 << (64 - 58))) & 0x7ffffff);
            *(dest + 15) = (int)((t6 >> 21) & 0x7ffffff);
            *(dest + 16) = (int)(((t6 >> 48) | (t7 << (64 - 48))) & 0x7ffffff);
            *(dest + 17) = (int)((t7 >> 11) & 0x7ffffff);
            *(dest + 18) = (int)(((t7 >> 38) | (t8 << (64 - 38))) & 0x7ffffff);
            *(dest + 19) = (int)((t8 >> 1) & 0x7ffffff);
            *(dest + 20) = (int)((t8 >> 28) & 0x7ffffff);
            *(dest + 21) = (int)(((t8 >> 55) | (t9 << (64 - 55))) & 0x7ffffff);
            *(dest + 22) = (int)((t9 >> 18) & 0x7ffffff);
            *(dest + 23) = (int)(((t9 >> 45) | (t10 << (64 - 45))) & 0x7ffffff);
            *(dest + 24) = (int)((t10 >> 8) & 0x7ffffff);
            *(dest + 25) = (int)((t10 >> 35) & 0x7ffffff);
            *(dest + 26) = (int)(((t10 >> 62) | (t11 << (64 - 62))) & 0x7ffffff);
            *(dest + 27) = (int)((t11 >> 25) & 0x7ffffff);
            *(dest + 28) = (int)(((t11 >> 52) | (t12 << (64 - 52))) & 0x7ffffff);
            *(dest + 29) = (int)((t12 >> 15) & 0x7ffffff);
            *(dest + 30) = (int)(((t12 >> 42) | (t13 << (64 - 42))) & 0x7ffffff);
            *(dest + 31) = (int)((t13 >> 5) & 0x7ffffff);
            *(dest + 32) = (int)((t13 >> 32) & 0x7ffffff);
            *(dest + 33) = (int)(((t13 >> 59) | (t14 << (64 - 59))) & 0x7ffffff);
            *(dest + 34) = (int)((t14 >> 22) & 0x7ffffff);
            *(dest + 35) = (int)(((t14 >> 49) | (t15 << (64 - 49))) & 0x7ffffff);
            *(dest + 36) = (int)((t15 >> 12) & 0x7ffffff);
            *(dest + 37) = (int)(((t15 >> 39) | (t16 << (64 - 39))) & 0x7ffffff);
            *(dest + 38) = (int)((t16 >> 2) & 0x7ffffff);
            *(dest + 39) = (int)((t16 >> 29) & 0x7ffffff);
            *(dest + 40) = (int)(((t16 >> 56) | (t17 << (64 - 56))) & 0x7ffffff);
            *(dest + 41) = (int)((t17 >> 19) & 0x7ffffff);
            *(dest + 42) = (int)(((t17 >> 46) | (t18 << (64 - 46))) & 0x7ffffff);
            *(dest + 43) = (int)((t18 >> 9) & 0x7ffffff);
            *(dest + 44) = (int)((t18 >> 36) & 0x7ffffff);
            *(dest + 45) = (int)(((t18 >> 63) | (t19 << (64 - 63))) & 0x7ffffff);
            *(dest + 46) = (int)((t19 >> 26) & 0x7ffffff);
            *(dest + 47) = (int)(((t19 >> 53) | (t20 << (64 - 53))) & 0x7ffffff);
            *(dest + 48) = (int)((t20 >> 16) & 0x7ffffff);
            *(dest + 49) = (int)(((t20 >> 43) | (t21 << (64 - 43))) & 0x7ffffff);
            *(dest + 50) = (int)((t21 >> 6) & 0x7ffffff);
            *(dest + 51) = (int)((t21 >> 33) & 0x7ffffff);
            *(dest + 52) = (int)(((t21 >> 60) | (t22 << (64 - 60))) & 0x7ffffff);
            *(dest + 53) = (int)((t22 >> 23) & 0x7ffffff);
            *(dest + 54) = (int)(((t22 >> 50) | (t23 << (64 - 50))) & 0x7ffffff);
            *(dest + 55) = (int)((t23 >> 13) & 0x7ffffff);
            *(dest + 56) = (int)(((t23 >> 40) | (t24 << (64 - 40))) & 0x7ffffff);
            *(dest + 57) = (int)((t24 >> 3) & 0x7ffffff);
            *(dest + 58) = (int)((t24 >> 30) & 0x7ffffff);
            *(dest + 59) = (int)(((t24 >> 57) | (t25 << (64 - 57))) & 0x7ffffff);
            *(dest + 60) = (int)((t25 >> 20) & 0x7ffffff);
            *(dest + 61) = (int)(((t25 >> 47) | (t26 << (64 - 47))) & 0x7ffffff);
            *(dest + 62) = (int)((t26 >> 10) & 0x7ffffff);
            *(dest + 63) = (int)((t26 >> 37) & 0x7ffffff);

            // The batch used 64 × 27 = 1728 bits, exactly 27 words. The final value (t26 >> 37)
            // ends at bit 63, leaving the next batch aligned at bit 0.
            src += 27;
            // Writes 64 ints per batch. The 0x7ffffff mask bounds every result to 0..134217727, so
            // the int cast keeps it non-negative.
            dest += 64;
        }
    }

    /// <summary>
    /// Unpacks 28-bit values, 28 words in and 64 ints out per batch. Value 9 starts at bit 252 =
    /// 3*64 + 60, so t3 &gt;&gt; 60 supplies 4 bits and t4 &lt;&lt; 4 supplies the other 24.
    /// Sixteen values fill 448 bits, exactly seven words, so the shift pattern restarts every seven
    /// words. Values 16, 32 and 48 accordingly read t7, t14 and t21 at shift 0.
    /// </summary>
    private static unsafe void Unpack64Integers_28b(int numBatches, ulong* src, int* dest)
    {
        // A numBatches of zero or less leaves both buffers untouched. Every pass reads and writes
        // only its own block.
        for (int i = 0; i < numBatches; i++)
        {
            // Loads all 28 words of the batch before extracting. Many words feed three values: t3,
            // for example, completes value 6, holds value 7 and value 8, and starts value 9.
            ulong t0 = *src;
            ulong t1 = *(src + 1);
            ulong t2 = *(src + 2);
            ulong t3 = *(src + 3);
            ulong t4 = *(src + 4);
            ulong t5 = *(src + 5);
            ulong t6 = *(src + 6);
            ulong t7 = *(src + 7);
            ulong t8 = *(src + 8);
            ulong t9 = *(src + 9);
            ulong t10 = *(src + 10);
            ulong t11 = *(src + 11);
            ulong t12 = *(src + 12);
            ulong t13 = *(src + 13);
            ulong t14 = *(src + 14);
            ulong t15 = *(src + 15);
            ulong t16 = *(src + 16);
            ulong t17 = *(src + 17);
            ulong t18 = *(src + 18);
            ulong t19 = *(src + 19);
            ulong t20 = *(src + 20);
            ulong t21 = *(src + 21);
            ulong t22 = *(src + 22);
            ulong t23 = *(src + 23);
            ulong t24 = *(src + 24);
            ulong t25 = *(src + 25);
            ulong t26 = *(src + 26);
            ulong t27 = *(src + 27);

            *(dest + 0) = (int)((t0 >> 0) & 0xfffffff);
            *(dest + 1) = (int)((t0 >> 28) & 0xfffffff);
            *(dest + 2) = (int)(((t0 >> 56) | (t1 << (64 - 56))) & 0xfffffff);
            *(dest + 3) = (int)((t1 >> 20) & 0xfffffff);
            *(dest + 4) = (int)(((t1 >> 48) | (t2 << (64 - 48))) & 0xfffffff);
            *(dest + 5) = (int)((t2 >> 12) & 0xfffffff);
            *(dest + 6) = (int)(((t2 >> 40) | (t3 << (64 - 40))) & 0xfffffff);
            *(dest + 7) = (int)((t3 >> 4) & 0xfffffff);
            *(dest + 8) = (int)((t3 >> 32) & 0xfffffff);
            *(dest + 9) = (int)(((t3 >> 60) | (t4 << (64 - 60))) & 0xfffffff);
            *(dest + 10) = (int)((t4 >> 24) & 0xfffffff);
            *(dest + 11) = (int)(((t4 >> 52) | (t5 << (64 - 52))) & 0xfffffff);
            *(dest + 12) = (int)((t5 >> 16) & 0xfffffff);
            *(dest + 13) = (int)(((t5 >> 44) | (t6 << (64 - 44))) & 0xfffffff);
            *(dest + 14) = (int)((t6 >> 8) & 0xfffffff);
            *(dest + 15) = (int)((t6 >> 36) & 0xfffffff);
            *(dest + 16) = (int)((t7 >> 0) & 0xfffffff);
            *(dest + 17) = (int)((t7 >> 28) & 0xfffffff);
            *(dest + 18) = (int)(((t7 >> 56) | (t8 << (64 - 56))) & 0xfffffff);
            *(dest + 19) = (int)((t8 >> 20) & 0xfffffff);
            *(dest + 20) = (int)(((t8 >> 48) | (t9 << (64 - 48))) & 0xfffffff);
            *(dest + 21) = (int)((t9 >> 12) & 0xfffffff);
            *(dest + 22) = (int)(((t9 >> 40) | (t10 << (64 - 40))) & 0xfffffff);
            *(dest + 23) = (int)((t10 >> 4) & 0xfffffff);
            *(dest + 24) = (int)((t10 >> 32) & 0xfffffff);
            *(dest + 25) = (int)(((t10 >> 60) | (t11 << (64 - 60))) & 0xfffffff);
            *(dest + 26) = (int)((t11 >> 24) & 0xfffffff);
            *(dest + 27) = (int)(((t11 >> 52) | (t12 << (64 - 52))) & 0xfffffff);
            *(dest + 28) = (int)((t12 >> 16) & 0xfffffff);
            *(dest + 29) = (int)(((t12 >> 44) | (t13 << (64 - 44))) & 0xfffffff);
            *(dest + 30) = (int)((t13 >> 8) & 0xfffffff);
            *(dest + 31) = (int)((t13 >> 36) & 0xfffffff);
            *(dest + 32) = (int)((t14 >> 0) & 0xfffffff);
            *(dest + 33) = (int)((t14 >> 28) & 0xfffffff);
            *(dest + 34) = (int)(((t14 >> 56) | (t15 << (64 - 56))) & 0xfffffff);
            *(dest + 35) = (int)((t15 >> 20) & 0xfffffff);
            *(dest + 36) = (int)(((t15 >> 48) | (t16 << (64 - 48))) & 0xfffffff);
            *(dest + 37) = (int)((t16 >> 12) & 0xfffffff);
            *(dest + 38) = (int)(((t16 >> 40) | (t17 << (64 - 40))) & 0xfffffff);
            *(dest + 39) = (int)((t17 >> 4) & 0xfffffff);
            *(dest + 40) = (int)((t17 >> 32) & 0xfffffff);
            *(dest + 41) = (int)(((t17 >> 60) | (t18 << (64 - 60))) & 0xfffffff);
            *(dest + 42) = (int)((t18 >> 24) & 0xfffffff);
            *(dest + 43) = (int)(((t18 >> 52) | (t19 << (64 - 52))) & 0xfffffff);
            *(dest + 44) = (int)((t19 >> 16) & 0xfffffff);
            *(dest + 45) = (int)(((t19 >> 44) | (t20 << (64 - 44))) & 0xfffffff);
            *(dest + 46) = (int)((t20 >> 8) & 0xfffffff);
            *(dest + 47) = (int)((t20 >> 36) & 0xfffffff);
            *(dest + 48) = (int)((t21 >> 0) & 0xfffffff);
            *(dest + 49) = (int)((t21 >> 28) & 0xfffffff);
            *(dest + 50) = (int)(((t21 >> 56) | (t22 << (64 - 56))) & 0xfffffff);
            *(dest + 51) = (int)((t22 >> 20) & 0xfffffff);
            *(dest + 52) = (int)(((t22 >> 48) | (t23 << (64 - 48))) & 0xfffffff);
            *(dest + 53) = (int)((t23 >> 12) & 0xfffffff);
            *(dest + 54) = (int)(((t23 >> 40) | (t24 << (64 - 40))) & 0xfffffff);
            *(dest + 55) = (int)((t24 >> 4) & 0xfffffff);
            *(dest + 56) = (int)((t24 >> 32) & 0xfffffff);
            *(dest + 57) = (int)(((t24 >> 60) | (t25 << (64 - 60))) & 0xfffffff);
            *(dest + 58) = (int)((t25 >> 24) & 0xfffffff);
            *(dest + 59) = (int)(((t25 >> 52) | (t26 << (64 - 52))) & 0xfffffff);
            *(dest + 60) = (int)((t26 >> 16) & 0xfffffff);
            *(dest + 61) = (int)(((t26 >> 44) | (t27 << (64 - 44))) & 0xfffffff);
            *(dest + 62) = (int)((t27 >> 8) & 0xfffffff);
            *(dest + 63) = (int)((t27 >> 36) & 0xfffffff);

            // The batch used 64 × 28 = 1792 bits, which is exactly 28 words. The next batch
            // therefore starts word-aligned, with no carry.
            src += 28;
            // Writes 64 ints per batch. The 0xfffffff mask limits results to 0..268435455, well
            // inside the positive range of int, so the cast never flips the sign.
            dest += 64;
        }
    }
}
