/*
 * Stores a fixed-length set of bits in a uint array, with bit i kept in word i/32 at position
 * i%32. It offers per-bit access, bulk AND/OR, counting, and conversion to bool and index arrays.
 * The first constructor with value true, and Or, can leave bits above BitCount set in the last
 * word. So the counting, comparing and converting methods call MaskOffUnusedBits before they read.
 * Several methods read the words through pointers, either as 128-bit SSE2 vectors or as 64-bit
 * pairs, with scalar loops for the leftover words. UnsafeBitVectorHelper reads fixed-width items
 * packed back to back in a ulong buffer, and one item may span two adjacent ulongs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.X86;
using System.Numerics;

namespace Morph.DataServices.Aux;

public class BitSet : IEquatable<BitSet>
{
    /// <summary>
    /// Backing words. Every constructor sets _usedUintElemCount to this array's length, so DataSpan
    /// and _data cover the same words.
    /// </summary>
    private uint[] _data;
    private int _bitLength;
    private int _usedUintElemCount;
    public Span<uint> DataSpan => _data.AsSpan(0, _usedUintElemCount);
    public int BitCount 
    { 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _bitLength;
    }

    // Constructors
    public BitSet(int bitLen, bool value = false)
    {
        if (bitLen < 0)
            throw new ArgumentOutOfRangeException(nameof(bitLen));

        _bitLength = bitLen;

        int uintLen = (int)Bitfuncs.CalcU32LenToStoreBits(bitLen);
        _data = new uint[uintLen];
        _usedUintElemCount = uintLen;
        // The last word is filled completely, so positions past BitCount stay set here until a
        // masking method clears them.
        if (value)
            DataSpan.Fill(0xFFFFFFFFu);
    }

    public BitSet(int bitLen, uint[] storage, bool value = false)
    {
        if (bitLen < 0)
            throw new ArgumentOutOfRangeException(nameof(bitLen));

        // The product is computed in long so that storage.Length * 32 cannot overflow int.
        if ((long)storage.Length * 32 < bitLen)
            throw new ArgumentOutOfRangeException("Provided storage is smaller than expected.");

        _bitLength = bitLen;
        int uintLen = (int)Bitfuncs.CalcU32LenToStoreBits(bitLen);

        _data = new uint[uintLen];
        _usedUintElemCount = uintLen;

        if (value)
            DataSpan.Fill(0xFFFFFFFFu);
        else
            DataSpan.Clear();
        // Unlike the first constructor, this one clears the bits past BitCount at once.
        MaskOffUnusedBits();
    }

    public BitSet(Span<bool> flags)
    {
        _bitLength = flags.Length;
        int uintLen = (int)Bitfuncs.CalcU32LenToStoreBits(flags.Length);
        _data = new uint[uintLen];
        _usedUintElemCount = uintLen;

        // Only true flags need writing, because the new array starts zeroed.
        for (int i = 0; i < _bitLength; i++)
        {
            if (flags[i])
            {
                Set(i, true);
            }
        }
        MaskOffUnusedBits();
    }

    public void SetAll(bool value)
    {
        if (value)
            DataSpan.Fill(0xFFFFFFFFu);
        else
            DataSpan.Clear();
        // Masking after the fill keeps the bits past BitCount clear.
        MaskOffUnusedBits();
    }

    // Indexer
    public bool this[int index]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Get(index);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Set(index, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Get(int index)
    {
        // C# uses only the low 5 bits of a uint shift count, so 1u << index equals 1u << (index %
        // 32); index 37 reads bit 5 of word 1. There is no check against BitCount: an index past
        // BitCount but inside the last word reads a padding bit, and an index past the array
        // throws IndexOutOfRangeException.
        return (_data[index >> 5] & (1u << index)) != 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(int index, bool value)
    {
        int wordIndex = index >> 5; // divide by 32
        // The shift count is reduced mod 32 as in Get, so this mask selects the bit within word
        // wordIndex.
        uint mask = 1u << index;

        if (value)
            _data[wordIndex] |= mask;
        else
            _data[wordIndex] &= ~mask;
    }


    public unsafe void And(BitSet other)
    {
        // Only the first min(word counts) words are combined. If other is shorter, this set's
        // words past that point keep their values.
        int minLength = Math.Min(_data.Length, other._data.Length);
        fixed (uint* thisPtr = _data)
        fixed (uint* otherPtr = other._data)
        {
            int i = 0;
            // SSE2, processes 128 bits (4 uints) per loop
            if (Sse2.IsSupported)
            {
                // minLength & ~3 rounds down to a multiple of 4. With 10 words, the vector loop
                // handles words 0 to 7 and the scalar loop below handles words 8 and 9. Without
                // SSE2, the scalar loop handles every word.
                for (int vecEnd = minLength & ~3; i < vecEnd; i += 4)
                {
                    var a = Sse2.LoadVector128(thisPtr + i);
                    var b = Sse2.LoadVector128(otherPtr + i);
                    Sse2.Store(thisPtr + i, Sse2.And(a, b));
                }
            }
            // remainder elements
            for (; i < minLength; ++i)
                thisPtr[i] &= otherPtr[i];
        }
        MaskOffUnusedBits();
    }

    public unsafe void And2(BitSet other1, BitSet other2)
    {
        // Computes this = this & other1 & other2 in one pass over the shortest of the three word
        // counts, instead of two separate And calls.
        int minLength = Math.Min(_data.Length, other1._data.Length);
        minLength = Math.Min(minLength, other2._data.Length);
        fixed (uint* thisPtr = &DataSpan.GetPinnableReference())
        fixed (uint* ptr1 = &other1.DataSpan.GetPinnableReference())
        fixed (uint* ptr2 = &other2.DataSpan.GetPinnableReference())
        {
            int i = 0;
            // SSE2, processes 128 bits (4 uints) per loop
            if (Sse2.IsSupported)
            {
                for (int vecEnd = minLength & ~3; i < vecEnd; i += 4)
                {
                    var a = Sse2.LoadVector128(thisPtr + i);
                    var b = Sse2.LoadVector128(ptr1 + i);
                    var c = Sse2.LoadVector128(ptr2 + i);
                    Sse2.Store(thisPtr + i, Sse2.And(a, Sse2.And(b, c)));
                }
            }
            // remainder elements
            for (; i < minLength; ++i)
                thisPtr[i] &= ptr1[i] & ptr2[i];
        }
        MaskOffUnusedBits();
    }

    public unsafe void Or(BitSet other)
    {
        // Unlike And, no masking follows; the reading methods mask before they use the words.
        int minLength = Math.Min(DataSpan.Length, other.DataSpan.Length);
        fixed (uint* thisPtr = &DataSpan.GetPinnableReference())
        fixed (uint* otherPtr = &other.DataSpan.GetPinnableReference())
        {
            int i = 0;
            // SSE2, processes 128 bits (4 uints) per loop
            if (Sse2.IsSupported)
            {
                for (int vecEnd = minLength & ~3; i < vecEnd; i += 4)
                {
                    var a = Sse2.LoadVector128(thisPtr + i);
                    var b = Sse2.LoadVector128(otherPtr + i);
                    Sse2.Store(thisPtr + i, Sse2.Or(a, b));
                }
            }
            // remainder elements
            for (; i < minLength; ++i)
                thisPtr[i] |= otherPtr[i];
        }
    }

    /// <summary>
    /// Keeps only the low BitCount % 32 bits of the last word. For BitCount 37, 37 &amp; 31 = 5 and
    /// the mask is (1 &lt;&lt; 5) - 1 = 0x1F. When BitCount is a multiple of 32 the last word has
    /// no padding, so nothing is changed.
    /// </summary>
    private void MaskOffUnusedBits()
    {
        if (_data.Length == 0) return;
        if ((_bitLength & 31) == 0) return;
        ref uint lastElem = ref DataSpan[_data.Length - 1];
        uint mask = (1u << (_bitLength & 31)) - 1u;
        lastElem = lastElem & mask;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe int Popcount()
    {
        if (_bitLength == 0) return 0;
        MaskOffUnusedBits();

        int popcountArrLen = DataSpan.Length;
        if (popcountArrLen == 0) return 0;
        ulong answ = 0;
        fixed (uint* data32Ptr = &DataSpan.GetPinnableReference())
        {
            // Pairs of uints are read as one ulong, which gives the same count as the two halves
            // summed. An odd word count leaves the last uint for the tail step. With 9 words,
            // limit64 is 4: the unrolled loop runs once and word 8 is counted alone.
            int limit64 = popcountArrLen >> 1;   // number of 64-bit words
            ulong* data64Ptr = (ulong*)data32Ptr;

            // Unroll by 4 for better ILP (Instruction-Level Parallelism)
            int i = 0;
            for (; i + 4 <= limit64; i += 4)
            {
                answ += (ulong)BitOperations.PopCount(data64Ptr[i + 0]);
                answ += (ulong)BitOperations.PopCount(data64Ptr[i + 1]);
                answ += (ulong)BitOperations.PopCount(data64Ptr[i + 2]);
                answ += (ulong)BitOperations.PopCount(data64Ptr[i + 3]);
            }

            // Handle remaining 64-bit words
            for (; i < limit64; ++i)
                answ += (ulong)BitOperations.PopCount(data64Ptr[i]);

            // Handle remaining 32-bit chunk
            if ((popcountArrLen & 1) != 0)
                answ += (ulong)BitOperations.PopCount(data32Ptr[popcountArrLen - 1]);
        }

        return (int)answ;
    }

    public unsafe bool Any()
    {
        if (_bitLength == 0) return false;
        // Masking comes first: with an even word count the last word, the only one that can hold
        // bits past BitCount, is read in the last 64-bit pair below.
        MaskOffUnusedBits();
        int popcountArrLen = DataSpan.Length;
        fixed (uint* data32Ptr = &DataSpan.GetPinnableReference())
        {
            // Uses the same 64-bit pairing as Popcount and returns on the first non-zero group, so
            // a set bit early in the set ends the scan quickly.
            int limit64 = popcountArrLen >> 1;
            ulong* data64Ptr = (ulong*)data32Ptr;

            int i = 0;
            // Unroll in groups of 4 for performance
            for (; i <= limit64 - 4; i += 4)
            {
                if ((data64Ptr[i] | data64Ptr[i + 1] | data64Ptr[i + 2] | data64Ptr[i + 3]) != 0)
                    return true;
            }
            for (; i < limit64; ++i)
            {
                if (data64Ptr[i] != 0)
                    return true;
            }
            // tail 32bit
            return ((popcountArrLen & 1) != 0 && data32Ptr[popcountArrLen-1] != 0);
        }
    }

    // --- Precomputed byte-to-boolean conversion LUT (256 entries) ---
    private static readonly ulong[] _byteTo8BoolsLUT = CreateByteTo8BoolsLUT();
    /// <summary>
    /// Entry b holds eight bytes, where byte k is bit k of b (0 or 1). Written as a ulong on a
    /// little-endian machine, it lays down eight bools in bit order. For example, b = 0x05 gives
    /// 0x0000000000010001, which is bytes 1,0,1,0,0,0,0,0.
    /// </summary>
    private static ulong[] CreateByteTo8BoolsLUT()
    {
        ulong[] answ = new ulong[256];
        for (int byteVal = 0; byteVal < 256; byteVal++)
        {
            ulong vec = 0UL;
            vec |= (ulong)(byteVal >> 0 & 1);
            vec |= (ulong)(byteVal >> 1 & 1) << 8;
            vec |= (ulong)(byteVal >> 2 & 1) << 16;
            vec |= (ulong)(byteVal >> 3 & 1) << 24;
            vec |= (ulong)(byteVal >> 4 & 1) << 32;
            vec |= (ulong)(byteVal >> 5 & 1) << 40;
            vec |= (ulong)(byteVal >> 6 & 1) << 48;
            vec |= (ulong)(byteVal >> 7 & 1) << 56;
            answ[byteVal] = vec;
        }
        // 0x00 entry is already 0UL, but to be safe:
        answ[0] = 0UL;
        return answ;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public unsafe bool[] ToBoolArray()
    {
        int itemCount = this.BitCount;
        bool[] boolArray = new bool[itemCount];
        MaskOffUnusedBits();
        // Splits the bits into whole words and a tail. With 70 bits, 2 full words give 64 bools,
        // and 6 remaining bits are read one by one from word 2.
        int fullUintElemCount  = itemCount >> 5;
        int remainder    = itemCount & 31;

        fixed (uint* srcBase = &DataSpan.GetPinnableReference())
        fixed (bool* dstBase = boolArray)
        fixed (ulong* lutPtr = _byteTo8BoolsLUT)
        {
            uint* src = srcBase;
            byte* dst = (byte*)dstBase;
            ulong* lut = lutPtr;

            for (int i = 0; i < fullUintElemCount; i++)
            {
                uint word = src[i];
                // The new array is already all false, so a zero word only advances the output by
                // 32.
                if (word == 0)
                {
                    dst += 32;
                }
                else if (word == 0xFFFFFFFF)
                {
                    // An all-ones word fills 32 bytes with 1, the byte value of true.
                    Unsafe.InitBlockUnaligned(dst, 1, 32);
                    dst += 32;
                }
                else
                {
                    // Split word into bytes, do LUT lookups
                    Unsafe.WriteUnaligned(dst + 0x00, lut[(byte)(word >>  0)]);
                    // Each byte of the word expands through the LUT into 8 bools; bits 8 to 15
                    // land in dst[8] to dst[15].
                    Unsafe.WriteUnaligned(dst + 0x08, lut[(byte)(word >>  8)]);
                    Unsafe.WriteUnaligned(dst + 0x10, lut[(byte)(word >> 16)]);
                    Unsafe.WriteUnaligned(dst + 0x18, lut[(byte)(word >> 24)]);
                    dst += 32;
                }
            }

            // Remaining bits
            if (remainder != 0)
            {
                // Word fullUintElemCount exists whenever remainder is non-zero; its bits are
                // emitted lowest first.
                uint lastWord = src[fullUintElemCount];
                for (int i = 0; i < remainder; ++i)
                {
                    dst[i] = (byte)(lastWord & 1);
                    lastWord >>= 1;
                }
            }
                
        }
        return boolArray;
    }


    public unsafe int[] ToIntArray()
    {
        // The output length comes from Popcount, which also masks, so padding bits never produce
        // indices at or past BitCount.
        int setBitCount = Popcount();
        int[] intArray = new int[setBitCount];
        if (setBitCount == 0) return intArray;
        MaskOffUnusedBits();

        int uintCount = this.DataSpan.Length;
        if (uintCount == 0) return intArray;

        fixed (uint* dataPtr = &DataSpan.GetPinnableReference())
        fixed (int* outPtr = intArray)
        {
            uint* p = dataPtr;
            uint* end = dataPtr + uintCount;
            int* dst = outPtr;
            int bitBase = 0;

            // bitBase is the set index of bit 0 of the current word.
            for (; p != end; ++p, bitBase += 32)
            {
                uint val = *p;
                if (val == 0)
                    continue;

                // Special case: fully set
                if (val == uint.MaxValue)
                {
                    // A fully set word yields 32 consecutive indices without scanning its bits.
                    for (int i = 0; i < 32; ++i)
                        dst[i] = bitBase + i;
                    dst += 32;
                    continue;
                }

                // Sparse/partial case
                while (val != 0)
                {
                    // TrailingZeroCount finds the lowest set bit, and val &= val - 1 clears it.
                    // For val 0b1010 with bitBase 32, this yields 33 and then 35, so indices come
                    // out ascending.
                    int offset = BitOperations.TrailingZeroCount(val);
                    *dst++ = (bitBase + offset);
                    val &= (val - 1);
                }
            }
            // Guards that the number of indices written matches the count taken from Popcount.
            if (dst - outPtr != setBitCount)
                throw new InvalidOperationException("Unexpected state at the end of 'ToIntArray'.");
        }

        return intArray;
    }
    // Comparison
    public void CopyTo(BitSet other)
    {
        // Requires equal bit lengths and word counts. Both sets are masked first, so the copied
        // words carry no padding bits.
        if (_bitLength != other._bitLength)
            throw new ArgumentException("Bit arrays must be of equal sizes.");

        if (DataSpan.Length != other.DataSpan.Length)
            throw new ArgumentException("Bit arrays must be of equal sizes.");

        MaskOffUnusedBits();
        other.MaskOffUnusedBits();

        DataSpan.CopyTo(other.DataSpan);
    }

    public bool Equals(BitSet other)
    {
        if (_bitLength != other._bitLength)
            return false;

        if (_data.Length != other._data.Length)
            return false;
        // Masking both sets first keeps stray padding bits from making equal sets compare unequal.
        // Note that this changes the padding of both objects.
        MaskOffUnusedBits();
        other.MaskOffUnusedBits();

        return DataSpan.SequenceEqual(other.DataSpan);
    }

    public override int GetHashCode()
    {
        MaskOffUnusedBits();
        // Combines each masked word, then the bit length, by multiply-add, so sets equal under
        // Equals get equal hashes. Because any bit change alters the hash, a set must not be
        // modified while it is used as a hash key.
        int hash = -1515196737;
        foreach (uint word in DataSpan)
            hash = hash * -1521134295 + word.GetHashCode();
        hash = hash * -1521134295 + _bitLength.GetHashCode();
        return hash;
    }

    public override bool Equals(object obj) => obj is BitSet other && Equals(other);

    public static bool operator ==(BitSet left, BitSet right)
    {
        // Two references to the same object, or two nulls, are equal; exactly one null is unequal.
        if (ReferenceEquals(left, right))
            return true;
        if (left is null || right is null)
            return false;

        return left.Equals(right);
    }

    public static bool operator !=(BitSet left, BitSet right) => !(left == right);
}
// UnsafeBitVectorHelper: ref struct for performance, no heap alloc
internal ref struct UnsafeBitVectorHelper
{
    private unsafe ulong* BinaryData;
    private ulong Mask;
    private int SizeInU64Elements;
    private int BitWidth;
    private int ItemCount;

    /// <summary>
    /// Rejects item counts whose total bits (count × width, in long) exceed the buffer's 64 bits
    /// per element. The buffer is only referenced, so the caller must keep it fixed and alive while
    /// the helper is used.
    /// </summary>
    internal unsafe UnsafeBitVectorHelper(ulong* packedVectorData, int dataSizeInU64Elements, byte bitWidth, int itemCnt)
    {
        BinaryData = packedVectorData;
        SizeInU64Elements = dataSizeInU64Elements;
        ItemCount = itemCnt;
        long totalBits = (long)itemCnt * bitWidth;
        ulong capacityBits = (ulong)dataSizeInU64Elements * 64;

        if ((ulong)totalBits > capacityBits || bitWidth < 0 || itemCnt < 0)
            throw new ArgumentException("Invalid sizes passed to BitVectorHelper constructor");

        BitWidth = bitWidth;
        Mask = Bitfuncs.Mask(bitWidth);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal unsafe int ValueAt(long idx)
    {
        // Item idx starts at bit idx × BitWidth, counting upward from bit 0 of element 0. With
        // width 10, item 6 starts at bit 60, which is element 0, offset 60.
        ulong bit = (ulong)idx * (ulong)BitWidth;
        int uintIndex = (int)(bit >> 6); // /64
        if (uintIndex > SizeInU64Elements) 
            return 0;

        int offset = (int)(bit & 63);
        ulong curWord = BinaryData[uintIndex];
        int bitsLeft = 64 - offset;
        // If the item fits in the rest of the current element, it is shifted down and masked.
        // Otherwise, with offset 60 and width 10, the low 4 bits come from curWord >> 60 and the
        // upper 6 from nextWord << 4.
        if (bitsLeft >= BitWidth)
            return (int)((curWord >> offset) & Mask);

        ulong nextWord = BinaryData[uintIndex + 1];
        return (int)((((curWord >> offset) | (nextWord << bitsLeft)) & Mask));
    }
}
