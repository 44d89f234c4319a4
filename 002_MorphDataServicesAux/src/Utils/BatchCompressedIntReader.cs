/*
 * Reads a bit-packed column of integers in order into a reusable 512-entry buffer. Each ReadBatch
 * call either unpacks a full 512 values through Bitpacker or, near the end, decodes the remaining
 * values one at a time with ValueAt. CountRead tracks how many values have been consumed so far.
 * Callers must read Buffer after each ReadBatch, because the next call overwrites it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Utils
{
    public partial class BatchCompressedIntReader
    {
        public const int NumBatches = 8;
        public const int ReadBufferLen = 512;

        private ulong[] _data;
        private byte _bitWidth;
        private int _itemCount;
        private uint _mask;

        public int LengthInElements => _itemCount;

        public byte BitWidth => _bitWidth;

        protected int[] _buffer = new int[ReadBufferLen];

        /// <summary>
        /// Only widths from 1 to 31 bits are accepted.
        /// </summary>
        public BatchCompressedIntReader(ulong[] data, int bw, int itemCount)
        {
            _data = data;
            _bitWidth = (byte)bw;
            _itemCount = itemCount;
            _mask = Bitfuncs.Mask(_bitWidth);
            if (bw < 1 || bw > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(bw));
            }
        }
        
        // object state
        private int _currentStart;
        
        public int CountRead => _currentStart;
        public int[] Buffer => _buffer;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool EndedReading()
        {
            return _currentStart >= _itemCount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanRead()
        {
            return _currentStart < _itemCount;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReadBatch()
        {
            var len = _itemCount;
            var bw = _bitWidth;
            var data = _data;
            
            // A full batch is unpacked only when at least 512 values remain. At that point
            // _currentStart is a multiple of 512, so the bit offset is a whole number of ulongs:
            // width 5 at row 512 gives bit 2560, which is word 40.
            if (_currentStart + ReadBufferLen <= len)
            {
                var fieldStart = (int)((_currentStart * (long)_bitWidth) >>> 6);
                unsafe
                {
                    fixed (ulong* accessStart = &data[fieldStart])
                    fixed (int* target = _buffer)
                    {
                        Bitpacker.BatchUnpack64(accessStart, target, bw, NumBatches);
                        _currentStart += ReadBufferLen;
                        return ReadBufferLen;
                    }
                }
            }

            return ReadTail();
        }

        public int[] CountOccurrences(int vocabLen)
        {
            var res = new int[vocabLen];
            CountOccurrencesImpl(res);
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ReadTail()
        {
            // Runs once fewer than 512 values remain, so at most 511 values go into the buffer,
            // and afterwards CanRead is false.
            var end = _itemCount;
            var idx = 0;
            while (_currentStart < end)
            {
                int c = ValueAt(_currentStart);
                _buffer[idx] = c;
                ++idx;
                ++_currentStart;
            }
            return idx;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int ValueAt(long idx)
        {
            // Example with width 5 and idx 12: the bit offset is 60 in word 0 with only 4 bits
            // left, so the low 4 bits come from word 0 and the fifth bit from the low end of word
            // 1.
            var bitMask = _mask;
            var totalBitsOffset = idx * _bitWidth;
            int dataIdx = (int)(totalBitsOffset >>> 6);
            int usedBits = (int)(totalBitsOffset & 63);
            ulong cur = _data[dataIdx];
            var remainingBitsLen = 64 - usedBits;
            if (remainingBitsLen >= _bitWidth)
            {
                return (int)((cur >> usedBits) & bitMask);
            }
            // read first part, fill with second
			var next = _data[dataIdx + 1];
			return (int)(((cur >> usedBits) | (next << remainingBitsLen)) & bitMask);
        }
    }
}
