using System;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux;

public static class Bitfuncs
{
    // Max total bytes to allocate for an array, allows for safe allocation of arrays
    // with up to two billion 1-byte elements.
    internal const int MaxArrayLength = 0x7FEFFFFF;

    // bit shift required to multiply/divide by 32
    internal const int BitShiftPerInt32 = 5;


    #region No Inlining
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ThrowNegativeArg()
    {
        throw new ArgumentException("Function argument must be positive integer.");
    }
    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte CalculateBitWidth(int x)
    {
        if (x < 0)
            ThrowNegativeArg();

        // Values use at most 31 bits since x is non-negative; e.g. x = 5 => 3, x = 255 => 8.
        return (byte)(x == 0
            ? 1  // the bit width of 0 is defined as 1
            : 32 - BitOperations.LeadingZeroCount((uint)x));
    }

    /// <summary>
    /// Returns the largest integer that is able to fit in 'bw' bits.
    /// e.g. bw = 8 => 255
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int MaxValueForBitWidth(byte bw)
    {
        Debug.Assert(bw <= 32u, "Bit width must be between 0 and 32.");
        // For bw = 32 the shift count is masked to 0, so 1 << 32 is 1 and the result is 0, not
        // uint.MaxValue; callers need bw below 32 for a meaningful int.
        return (1 << bw) - 1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint Mask(byte bw)
    {
        Debug.Assert(bw <= 32u);
        // Same shift-count masking as above: bw = 32 yields 0 rather than all ones.
        return (1U << bw) - 1u;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int RoundToMaxValue(int maxInt)
    {
        // Rounds up to the all-ones value of the same width, e.g. 200 => 255, 0 => 1.
        return MaxValueForBitWidth(CalculateBitWidth(maxInt));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int GetNeededUInt64StorageSize(long numElements, byte bw)
    {
        // Multiplying as long keeps large element counts from overflowing; the int cast below
        // assumes the word count fits.
        long totalBits = numElements * bw;
        long result = totalBits / 64L;
        // if nonzero remainder add 1 to result
        if (totalBits % 64L > 0)
            result++;
        return (int)result;
    }


    // from bitpacked buffer standpoint

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong CalcU32LenToStoreBits(int numBits)
    {
        // Adding 31 as a long avoids int overflow near int.MaxValue; e.g. 33 bits => 64 / 32 = 2
        // words, 0 bits => 0.
        return (ulong)(numBits + 31L) / 32ul;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong CalcU64LenToStoreBits(int numBits)
    {
        return (ulong)(numBits + 63L) / 64ul;
    }


    public static ulong[] MakeSingleBitVector(bool value, int len)
    {
        if (len < 0)
            throw new ArgumentOutOfRangeException(nameof(len));

        if (len == 0)
            return [];

        // allocate, default-initialized to false (all 0 bits)
        ulong[] words = new ulong[CalcU64LenToStoreBits(len)];

        // field of consecutive 1's
        Span<ulong> span = new(words);
        // Only the last word can hold bits past len, so only it needs trimming below.
        if (value == true)
            span.Fill(ulong.MaxValue);

        // if len is multiple of 64, all bits are value
        // otherwise, we have to clear the trailing bits if value is true
        if (value == true && len % 64 != 0)
        {
            // create mask of 1's in the lowest "len % 64" positions
            // e.g. if len = 100, then num bits in last word is 100 % 64 = 36
            // then trailing mask = (1 << 36) - 1, i.e. the lowest 36 bits set
            // then AND with the last word
            ref ulong lastWord = ref span[^1];
            // Shift amount is 1..63 here because len % 64 != 0, so the mask never needs a 64-bit
            // shift; e.g. len = 100 keeps the low 36 bits of the second word.
            ulong trailingMask = (1UL << len % 64) - 1;
            lastWord &= trailingMask;
        }

        return words;
    }

} // end static class Bitfuncs
