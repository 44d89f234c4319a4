using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.DecimalProcessing;

public static class DecimalHash
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryDivideFn(ref ulong n, ref uint lo32, uint d)
    {
        ulong q = n / d;

        // Divides the remainder, shifted up, together with the low 32 bits, giving the low half of
        // the quotient for the whole 96-bit number.
        uint r = (uint)(((n - q * d << 32) + lo32) / d);

        // Zero error means the division was exact, so the digits removed were trailing zeros.
        if (lo32 == r * d) // If there's no error in the rest of the division
        {
            n = q; // Number divided by d
            lo32 = r; // The stuff that's left

            return true;
        }

        return false;
    }

    // Used only in GetDecimalHash()
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void LeastSignificant(ref uint l, ref ulong m, ref int e)
    {
        // Division by 10^8 is only tried while the low byte is zero, because a multiple of 10^8 is
        // divisible by 2^8 and so has a zero low byte. The scale never goes below zero.
        while ((byte)l == 0 && e >= 8 && TryDivideFn(ref m, ref l, 100_000_000))
            e -= 8;

        if ((((byte)l) & 0xF) == 0 && e >= 4
            && TryDivideFn(ref m, ref l, 10_000))
            e -= 4;

        if ((((byte)l) & 0x3) == 0 && e >= 2
            && TryDivideFn(ref m, ref l, 100))
            e -= 2;

        if ((((byte)l) & 0x1) == 0 && e >= 1
            && TryDivideFn(ref m, ref l, 10))
            e -= 1;
    }

    /// <summary>
    /// Creates a HashCode that ignores trailing zeroes in the value<br/>
    /// Eq(0.5000, 0.50, 0.5) and  Eq(0.00, 0.000, 0.0, -0.0, 0)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe int GetDecimalHash(decimal value)
    {
        var d = (uint*)Unsafe.AsPointer(ref value);
        uint flags = *d;
        uint mHi = d[1];
        uint mMid = d[2];
        uint mLo = d[3];

        ulong mLoHi = (ulong)mHi << 32 | mLo;
        if ((mMid | mLo | mHi) == 0)
            return 0; // all digits are zeroed -> value is always 0

        // Scale byte of the decimal: the number of digits after the decimal point.
        int exp = 0xFF & (byte)(flags >> 16);
        if (exp == 0)
        {
            // With scale zero there are no fractional trailing zeros to remove, so the raw bits
            // are hashed.
            return (int)(flags ^ mHi ^ mLo ^ mMid);
        }

        LeastSignificant(ref mMid, ref mLoHi, ref exp);
        // Writes the reduced scale back into the flags, so 0.50 (50, scale 2) and 0.5 (5, scale 1)
        // produce the same hash.
        flags = (flags & 0xFF00FFFF) | ((uint)exp << 16);
        return (int)(flags ^ (uint)(mLoHi >> 32) ^ (uint)mLoHi ^ mMid);
    }
}
