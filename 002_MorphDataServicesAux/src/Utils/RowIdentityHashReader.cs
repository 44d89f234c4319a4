/*
 * Combines, row by row, the values of several equally long packed columns into one 64-bit key per
 * row. Every ReadBatch advances all column readers together. The values in their buffers are then
 * ORed into HashBuffer, each column shifted left by the summed widths of the columns before it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Utils
{
    public class RowIdentityHashReader
    {
        private BatchCompressedIntReader[] _columnReaders;
        private int[][] _buffers;
        private byte[] _bitWidths;
        private byte[] _shiftAmount;

        public RowIdentityHashReader(BatchCompressedIntReader[] columnReaders)
        {
            _columnReaders = columnReaders;
            var firstLength = _columnReaders[0].LengthInElements;
            if (!_columnReaders.All(c => c.LengthInElements == firstLength))
            {
                throw new Exception($"Expected columns of same length");
            }

            _bitWidths = _columnReaders.Select(x => x.BitWidth).ToArray();
            // These are the readers' own buffer arrays, so after each reader's ReadBatch they hold
            // that reader's latest batch.
            _buffers = _columnReaders.Select(x => x.Buffer).ToArray();
            _shiftAmount = new byte[_bitWidths.Length];
            
            // The shift for column i is the sum of the widths before it: widths 5, 7 and 3 give
            // shifts 0, 5 and 12 and use 15 bits.
            byte winning = 0;
            for (int i = 1; i < _bitWidths.Length; i++)
            {
                winning += _bitWidths[i - 1];
                _shiftAmount[i] = winning;
            }

            // The key must fit in 64 bits so the shifted fields neither overlap nor fall off the
            // top.
            var need = _bitWidths.Sum(x => x);
            if (need > 64)
            {
                throw new Exception($"Combined bitwidth should not be > 64. Passed data has {need}");
            }
        }

        /// <summary>
        /// Sized to one reader batch, the most a single ReadBatch can produce.
        /// </summary>
        protected ulong[] _hashes = new ulong[BatchCompressedIntReader.ReadBufferLen];

        public ulong[] HashBuffer => _hashes;

        public int CountRead => _columnReaders[0].CountRead;

        public bool CanRead() => _columnReaders[0].CanRead();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReadBatch()
        {
            // Column 0 decides whether reading is done; the constructor ensures all columns have
            // the same length.
            if (!_columnReaders[0].CanRead()) return 0;

            int countRead = 0;
            foreach (var col in _columnReaders)
            {
                var len = col.ReadBatch();
                if (countRead == 0) countRead = len;
                // Batch sizes must match so that index i in every buffer refers to the same row.
                if (len != countRead) throw new Exception("All batches must be of same size");
            }

            var buffers = _buffers;
            var bCount = buffers.Length;
            var shifts = _shiftAmount;

            unsafe
            {
                fixed (ulong* targetPtr = _hashes)
                {
                    // will combine 64 bits regardless if used width is lower
                    if (bCount == 2)
                    {
                        // The two-column case skips the inner loop over columns.
                        var c0 = buffers[0];
                        var c1 = buffers[1];
                        var sh1 = shifts[1];
                        for (int i = 0; i < countRead; i++)
                        {
                            var n0 = (ulong)c0[i];
                            targetPtr[i] = (n0) | ((ulong)c1[i] << sh1);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < countRead; i++)
                        {
                            var n0 = (ulong) buffers[0][i];
                            for (int bi = 1; bi < bCount; bi++)
                            {
                                n0 |= (ulong)buffers[bi][i] << shifts[bi];
                            }

                            targetPtr[i] = n0;
                        }
                    }
                }
            }

            return countRead;
        }
    }
}
