/*
 * Counts, remaps and filters bit-packed integer columns (BitVectorData), where each row stores a
 * vocabulary index at a fixed bit width. It counts how often each index occurs, rewrites the
 * indices through a lookup table into a new FixedIntCompressor, or turns a per-index selection
 * into a per-row bitset. Index mappers and selection proxies are structs passed as generic type
 * arguments, so calls like ToUsedVocabIdx are bound for each instantiation. The decoders check
 * that Data holds ItemCount × BitWidth bits, pin the spans and read through raw pointers. The
 * batch paths unpack 256 values at a time through Bitpacker and handle the remainder one value at
 * a time.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Morph.DataServices.Aux.Utils;

namespace Morph.DataServices.Aux
{
    public static class FacetUtilsPerf
    {
        /// <summary>
        /// Sorts the whole indexes array by delegating to the range overload.
        /// </summary>
        public static void SortIndexArrayWithRankArray(int[] indexes, Span<int> ranks, bool ascending, CancellationToken token)
        {
            SortIndexArrayWithRankArray(indexes, 0, indexes.Length, ranks, ascending, token);
        }

        public static void SortIndexArrayWithRankArray(int[] indexes, int start, int length,
            Span<int> ranks, bool ascending, CancellationToken token)
        {
            unsafe
            {
                // Pins ranks for the whole sort because the comparers receive a raw pointer and a
                // length instead of the span, and that pointer is only valid inside this fixed
                // block.
                fixed  (int* rankPtr = &ranks.GetPinnableReference())
                {
                    var idx = indexes.AsSpan(start, length);
                    // The ascending flag only chooses the comparer type. Both comparers get the
                    // same rank pointer, the slice being sorted as a span, and the cancellation
                    // token.
                    if (ascending)
                    {
                        Array.Sort(indexes, start, length,
                            new AscRankComparerUnchecked(rankPtr, ranks.Length, idx, token));
                    }
                    else
                    {
                        Array.Sort(indexes, start, length,
                            new DscRankComparerUnchecked(rankPtr, ranks.Length, idx, token));
                    }
                }
            }
        }

        // vocabIdx -> usedVocabIdx mapping interface
        public interface IVocabIdxMapper
        {
            public int ToUsedVocabIdx(int vocabIdx);
        }

        /// <summary>
        /// Identity mapping, for stored values that are already used-vocabulary indices.
        /// </summary>
        public struct NoopMapper : IVocabIdxMapper
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int ToUsedVocabIdx(int vocabIdx) => vocabIdx;
        }

        /// <summary>
        /// Shifts every stored value down by one, so stored 3 becomes 2 and stored 0 becomes -1.
        /// </summary>
        public struct OffsetNothingMapper : IVocabIdxMapper
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int ToUsedVocabIdx(int vocabIdx)
            {
                return vocabIdx - 1;
            }
        }
        
        /// <summary>
        /// Looks each stored value up in Mappings, so every stored value must be a valid index into
        /// that array. Unlike the other two mappers, it needs its array set, which happens when an
        /// instance is built and passed in.
        /// </summary>
        public struct NonExactMapper : IVocabIdxMapper
        {
            public int[] Mappings;

            public NonExactMapper(int[] mapping)
            {
                Mappings = mapping;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int ToUsedVocabIdx(int vocabIdx)
            {
                return Mappings[vocabIdx];
            }
        }

        // vocabIdx -> isSelected mapper interface
        public interface IVocabSelectionProxy
        {
            public int Length { get; }
            public bool IsEnabled(int vocabIdx);
        }

        /// <summary>
        /// Selection read straight from a BitSet, whose bit count serves as Length.
        /// </summary>
        public struct BitsetSelectionProxy : IVocabSelectionProxy
        {
            public BitSet Bitset;
            
            public int Length => Bitset.BitCount;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
	        public bool IsEnabled(int vocabIdx) => Bitset.Get(vocabIdx);
        }
        
        /// <summary>
        /// Two-level selection: Classification maps a vocabulary index to a class byte, and
        /// IsEnabledFlags says whether that class is on. For example, vocabIdx 7 with
        /// Classification[7] = 2 is enabled exactly when IsEnabledFlags[2] is true. Length counts
        /// vocabulary entries, not classes.
        /// </summary>
        public struct MappedSelectionProxy : IVocabSelectionProxy
        {
            public byte[] Classification;
            public bool[] IsEnabledFlags;

            public int Length => Classification.Length;
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool IsEnabled(int vocabIdx) => IsEnabledFlags[Classification[vocabIdx]];
        }
        
        /// <summary>
        /// Adds one to outCounts[mapped value] for each of the ItemCount packed values and returns
        /// true when no slot was hit twice. Counts are added to whatever outCounts already holds,
        /// so the result only describes duplicates within this vector when the caller passes a
        /// zeroed span.
        /// </summary>
        public static bool CountOccurrences<Mapper>(
            Span<int> outCounts, BitVectorData bitVector)
            where Mapper : struct, IVocabIdxMapper
        {
            int itemsCount = outCounts.Length;
            int num = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            // Number of 32-bit words in data, since the loop reads the packed stream as uint.
            int numElementsDouble = data.Length * 2;
            
            // Rejects a vector whose Data is too short for ItemCount values of BitWidth bits each,
            // before any pointer read.
            var needed = (ulong)num * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");
            var mask = (uint)((1 << bitWidth) - 1);
            
            var isAllValuesAreUnique = true;
            // The mapper is created with default, so it has no field values to work with;
            // NoopMapper and OffsetNothingMapper need none.
            Mapper mapper = default;
            unsafe
            {
                fixed (ulong* dataPtr = &data.GetPinnableReference())
                fixed (int* targetPtr = &outCounts.GetPinnableReference())
                {
                    var start = (uint*)dataPtr;
                    var bitpos = 0uL;
                    var next = 0uL;
                    for (var i = 0; i < num; ++i)
                    {
                        // get
                        var elementIndex = (uint)(bitpos / 32);
                        // Each value is cut from a 64-bit window made of the 32-bit word holding
                        // its first bit plus the word after it, shifted by an offset of at most
                        // 31. For example, with BitWidth 5 and i = 7, bitpos is 35, elementIndex
                        // is 1 and offset is 3, giving bits 3 to 7 of the window that starts at
                        // word 1.
                        var targetPtr2 = (uint*)((nint)start + (nint)(elementIndex * 4ul));
                        ulong cur0 = *targetPtr2;
                        // The following word is only loaded when data has one, so the read never
                        // goes past the last 32-bit word.
                        if (elementIndex + 1 < numElementsDouble)
                            next = targetPtr2[1];
                        var cur = (cur0 | (next << 32));
                        int offset = (int)bitpos & 31;
                        int vocabIdx = (int)(cur >> offset & mask);

                        vocabIdx = mapper.ToUsedVocabIdx(vocabIdx);
                        // Guards the raw pointer write below: the mapped index must be below
                        // outCounts.Length.
                        if (vocabIdx >= itemsCount)
                            throw new IndexOutOfRangeException("Stored index is outside expected bounds.");

                        // A zero count before the increment marks the slot's first hit; any
                        // nonzero count clears the uniqueness flag for the rest of the call.
                        isAllValuesAreUnique &= targetPtr[vocabIdx] == 0;
                        targetPtr[vocabIdx]++;
                        bitpos += bitWidth;
                    }
                }
            }
            return isAllValuesAreUnique;
        }

        /// <summary>
        /// Uses the same decoding as CountOccurrences, but without a mapper, and also returns how
        /// many slots went from zero to nonzero during this call. For example, with stored values
        /// 4, 1, 4 and a zeroed outCounts of length 5, counts become [0,1,0,0,2], usedCount is 2
        /// and the flag is false.
        /// </summary>
        public static (bool isAllValuesAreUnique, int usedCount) CountOccurrencesWithUsedCount(
            Span<int> outCounts, BitVectorData bitVector)
        {
            int itemsCount = outCounts.Length;
            int num = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            int numElementsDouble = data.Length * 2;
            
            var needed = (ulong)num * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");
            var mask = (uint)((1 << bitWidth) - 1);
            
            var isAllValuesAreUnique = true;
            var usedCount = 0;
            unsafe
            {
                fixed (ulong* dataPtr = &data.GetPinnableReference())
                fixed (int* targetPtr = &outCounts.GetPinnableReference())
                {
                    var start = (uint*)dataPtr;
                    var bitpos = 0uL;
                    var next = 0uL;
                    for (var i = 0; i < num; ++i)
                    {
                        // get
                        var elementIndex = (uint)(bitpos / 32);
                        var targetPtr2 = (uint*)((nint)start + (nint)(elementIndex * 4ul));
                        ulong cur0 = *targetPtr2;
                        if (elementIndex + 1 < numElementsDouble)
                            next = targetPtr2[1];
                        var cur = (cur0 | (next << 32));
                        int offset = (int)bitpos & 31;
                        int vocabIdx = (int)(cur >> offset & mask);

                        if (vocabIdx >= itemsCount)
                            throw new IndexOutOfRangeException("Stored index is outside expected bounds.");

                        if (targetPtr[vocabIdx] == 0)
                        {
                            usedCount++;
                        }
                        else
                        {
                            isAllValuesAreUnique = false;
                        }

                        targetPtr[vocabIdx]++;
                        bitpos += bitWidth;
                    }
                }
            }
            return (isAllValuesAreUnique, usedCount);
        }

        // items defined by ranges or other arrays of indices
        public static void CountOccurrencesWithProjection<Mapper>(
            Span<int> projection, Span<int> outCounts, BitVectorData bitVector, Mapper mapper, CancellationToken token)
            where Mapper : struct, IVocabIdxMapper
        {
            // Counts only the rows listed in projection: each entry is a row position whose value
            // is read, mapped and counted, so a position listed twice is counted twice. outCounts
            // is cleared first, and its length bounds the mapped index.
            var itemsCount = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            
            // itemCount is the number of projected rows, distinct from itemsCount, the vector's
            // total row count used for the size check.
            int itemCount = projection.Length;
            int usedVocabCount = outCounts.Length;
            
            var needed = (ulong)itemsCount * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");
            
            outCounts.Clear();
            unsafe
            {
                fixed (ulong* dataPtr = &data.GetPinnableReference())
                fixed (int* targetPtr = &outCounts.GetPinnableReference())
                fixed (int* indexesPtr = &projection.GetPinnableReference())
                {
                    var unsafeAccess = new UnsafeBitVectorHelper(dataPtr,  data.Length, bitWidth, itemsCount);
                    var curIndexPtr = indexesPtr;
                    for(var i = 0; i < itemCount; ++i)
                    {
                        // Cancellation is checked once per projected row.
                        token.ThrowIfCancellationRequested();
                        var position = *curIndexPtr;
                        var vocabIdx = unsafeAccess.ValueAt(position);
                        vocabIdx = mapper.ToUsedVocabIdx(vocabIdx);
                        if (vocabIdx >= usedVocabCount)
                            throw new IndexOutOfRangeException("Stored index is outside expected bounds.");

                        targetPtr[vocabIdx]++;
                        ++curIndexPtr;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new packed column where each stored value v becomes vocabMapping[v], in row
        /// order. maxInt is handed to the FixedIntCompressor that holds the output.
        /// </summary>
        public static FixedIntCompressor RemapBitVectorViaLookup(BitVectorData bitVector, int[] vocabMapping, int maxInt)
        {
            var itemsCount = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            
            var needed = (ulong)itemsCount * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");
            
            var vocabLength = vocabMapping.Length;
            // An empty mapping is rejected, since no stored value could index into it.
            if(vocabLength <= 0)
                throw new ArgumentOutOfRangeException("Zero length vocabulary is not supported.");

            unsafe
            {
                fixed (int* mappingPtr = vocabMapping)
                fixed (ulong* dataPtr0 = &data.GetPinnableReference())
                {
                    var unsafeAccess = new UnsafeBitVectorHelper(dataPtr0, data.Length, bitWidth, itemsCount);
                    
                    var remappedData = new FixedIntCompressor(itemsCount, maxInt);
                    var idx = 0;
                    // Scratch space for one batch of 256 values, unpacked as 4 groups of 64.
                    var temp = stackalloc int[256];
                    {
                        var packed = dataPtr0;
                        // Full batches run only while more than 256 values remain past idx; the
                        // scalar loop below reads the rest by position. With 600 items, batches
                        // start at 0 and 256 and the tail handles 512 to 599. With exactly 512
                        // items, one batch runs and the tail covers 256 to 511.
                        for (; idx + 256 < itemsCount; idx += 256)
                        {
                            // BatchUnpack64 returns the packed pointer it stopped at, which
                            // becomes the start of the next batch.
                            packed = Bitpacker.BatchUnpack64(packed, temp, bitWidth, 4);
                            // swap out values from static dict and write back
                            for (var i = 0; i < 256; i++)
                            {
                                var vocabIdx = temp[i];
                                if(vocabIdx >= vocabLength)
                                    throw new IndexOutOfRangeException("Stored vocabulary index is too big.");
                                temp[i] = mappingPtr[vocabIdx];
                            }
                            // The remapped batch is appended in four 64-value chunks, keeping the
                            // output in row order.
                            for (var i = 0; i < 4; i++)
                                remappedData.Add64(temp + 64 * i);
                        }
                    }
                    // Tail values are appended after the batched ones, so the compressor receives
                    // every row in sequence.
                    for (; idx < itemsCount; idx++)
                    {
                        int vocabIdx = unsafeAccess.ValueAt(idx);
                        if(vocabIdx >= vocabLength)
                            throw new IndexOutOfRangeException("Stored vocabulary index is too big.");
                        
                        int newIdx = mappingPtr[vocabIdx];
                        remappedData.Add(newIdx);
                    }

                    return remappedData;
                }
            }
        }

        /// <summary>
        /// Sets bit r of outBitset when row r's mapped value is enabled by selector and clears it
        /// otherwise, for rows 0 to ItemCount - 1. Bits at or above ItemCount are not touched.
        /// </summary>
        public static void CalcRowBitset<Mapper, Selector>(BitVectorData bitVector, BitSet outBitset,
            Mapper mapper, Selector selector)
            where Mapper : struct, IVocabIdxMapper
            where Selector : struct, IVocabSelectionProxy
        {
            var bitCount = outBitset.BitCount;
            var itemsCount = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            
            var needed = (ulong)itemsCount * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");

            if(outBitset.BitCount < itemsCount)
                throw new IndexOutOfRangeException("Target bitset is smaller than required.");
            
            // Number of whole 32-row words that could be written directly, limited by both the
            // bitset size and the row count.
            var bitSetSize = outBitset.BitCount / 32;
            var csrSize = itemsCount / 32;
            bitSetSize = Math.Min(bitSetSize, csrSize);
            
            Span<uint> outBits = outBitset.DataSpan;
            unsafe
            {
                fixed (uint* outBitsPtr = &outBits.GetPinnableReference())
                fixed (ulong* dataPtr0 = &data.GetPinnableReference())
                {
                    var idx = 0;
                    var temp = stackalloc int[256];
                    {
                        var packed = dataPtr0;
                        
                        // need to iterate as csr size mandates
                        var bitSetBlock = 0;
                        // Each pass unpacks 256 rows and fills 8 output words, where bit j of word
                        // bitSetBlock + k is row (bitSetBlock + k) × 32 + j. For example, with
                        // 1000 rows bitSetSize is at most 31, and passes run at blocks 0, 8 and
                        // 16, covering rows 0 to 767.
                        for (; bitSetBlock + 8 < bitSetSize; bitSetBlock += 8)
                        {
                            packed = Bitpacker.BatchUnpack64(packed, temp, bitWidth, 4);
                            for (var bsBlockIdx = 0; bsBlockIdx < 8; bsBlockIdx++)
                            {
                                uint r = 0;
                                var bitPos = bsBlockIdx << 5;
                                for (var loopIdx = 0; loopIdx < 32; loopIdx++)
                                {
                                    var rawVocabIdx = temp[bitPos + loopIdx];
                                    var vocabIdx = mapper.ToUsedVocabIdx(rawVocabIdx);
                                    if (selector.IsEnabled(vocabIdx))
                                        r |= (uint)(1 << loopIdx);
                                }

                                // The whole word is overwritten, so any earlier bits in it are
                                // replaced.
                                outBitsPtr[bitSetBlock + bsBlockIdx] = r;
                            }
                        }

                        // remaining bits
                        idx = bitSetBlock * 32; 
                        // The remaining rows, from the first row after the last full pass up to
                        // ItemCount - 1, go through BitSet.Set one at a time; in the 1000-row
                        // example that is rows 768 to 999.
                        var unsafeAccess = new UnsafeBitVectorHelper(dataPtr0, data.Length, bitWidth, itemsCount);
                        for(;idx < itemsCount; idx++)
                        {
                            int rawVocabIdx = unsafeAccess.ValueAt(idx);
                            var vocabIdx = mapper.ToUsedVocabIdx(rawVocabIdx);
                            bool flag = selector.IsEnabled(vocabIdx);
                            outBitset.Set(idx, flag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the selector overload, but reads the selection directly from
        /// uniqueValueSelection at the mapped value.
        /// </summary>
        public static void CalcRowBitset<Mapper>(BitVectorData bitVector, BitSet uniqueValueSelection,
            BitSet outBitset, Mapper mapper) where Mapper : struct, IVocabIdxMapper
        {
            var bitCount = outBitset.BitCount;
            var itemsCount = bitVector.ItemCount;
            byte bitWidth = bitVector.BitWidth;
            Span<ulong> data = bitVector.Data;
            
            var needed = (ulong)itemsCount * bitWidth;
            if ((ulong)(data.Length * 64L) < needed)
                throw new IndexOutOfRangeException("Bit array offset points past end of compressed array.");

            if(outBitset.BitCount < itemsCount)
                throw new IndexOutOfRangeException("Target bitset is smaller than required.");
            
            var bitSetSize = outBitset.BitCount / 32;
            var csrSize = itemsCount / 32;
            bitSetSize = Math.Min(bitSetSize, csrSize);
            
            Span<uint> outBits = outBitset.DataSpan;
            unsafe
            {
                fixed (uint* outBitsPtr = &outBits.GetPinnableReference())
                fixed (ulong* dataPtr0 = &data.GetPinnableReference())
                {
                    var temp = stackalloc int[256];
                    {
                        var packed = dataPtr0;
                        
                        // need to iterate as csr size mandates
                        var bitSetBlock = 0;
                        for (; bitSetBlock + 8 < bitSetSize; bitSetBlock += 8)
                        {
                            packed = Bitpacker.BatchUnpack64(packed, temp, bitWidth, 4);
                            for (var bsBlockIdx = 0; bsBlockIdx < 8; bsBlockIdx++)
                            {
                                uint r = 0;
                                var bitPos = bsBlockIdx << 5;
                                for (var loopIdx = 0; loopIdx < 32; loopIdx++)
                                {
                                    var rawVocabIdx = temp[bitPos + loopIdx];
                                    var vocabIdx = mapper.ToUsedVocabIdx(rawVocabIdx);
                                    if (uniqueValueSelection.Get(vocabIdx))
                                        r |= (uint)(1 << loopIdx);
                                }

                                outBitsPtr[bitSetBlock + bsBlockIdx] = r;
                            }
                        }

                        // remaining bits
                        var idx = bitSetBlock * 32; 
                        var unsafeAccess = new UnsafeBitVectorHelper(dataPtr0, data.Length, bitWidth, itemsCount);
                        for(;idx < itemsCount; idx++)
                        {
                            int rawVocabIdx = unsafeAccess.ValueAt(idx);
                            var vocabIdx = mapper.ToUsedVocabIdx(rawVocabIdx);
                            bool flag = uniqueValueSelection.Get(vocabIdx);
                            outBitset.Set(idx, flag);
                        }
                    }
                }
            }
        }
    }
}
