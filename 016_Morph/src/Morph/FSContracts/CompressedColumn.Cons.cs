/*
 * Stores a column as a vocabulary of Cell values plus a bit-packed vector holding one vocabulary
 * index per row, so a row is read by unpacking its index and looking that index up. GetItem
 * decodes a single index straight from the vector's 64-bit words. GetUniqueValues and
 * DeduplicateVocabulary instead stream the whole vector through BatchCompressedIntReader.
 * DeduplicateVocabulary merges equal vocabulary entries, rewrites every row to point at the
 * surviving entry, and returns a new column. Profile, histogram and suggestions are optional
 * values kept alongside the data and play no part in decoding.
 */
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.FSContracts
{
    [Serializable()]
    public partial class CompressedColumn : ColumnBase
    {
        internal Cell[] vocabulary;
        internal bool hasNothing;
        /// <summary>
        /// Chooses the no-scan path in GetUniqueValues and how DeduplicateVocabulary packs the
        /// rewritten vector.
        /// </summary>
        internal bool exactVocabulary;
        internal CompressedBitArray vector;
        internal FSharpOption<ColumnProfile> profile;
        internal FSharpOption<Histogram> histogram;
        internal FSharpOption<SuggestionBase[]> suggestions;

        public CompressedBitArray Vector { get => this.vector; set => this.vector = value; }

        public bool IsVocabularyExact => this.exactVocabulary;

        public Cell[] Vocabulary => this.vocabulary;

        public override int Length => this.vector.Length;

        public override bool HasNothing => this.hasNothing;
        public override FSharpOption<ColumnProfile> Profile 
        { 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            get => this.profile; 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            set => this.profile = value;
        }

        public override FSharpOption<Histogram> Histogram 
        { 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            get => this.histogram; 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            set => this.histogram = value; 
        }

        public override FSharpOption<SuggestionBase[]> Suggestions
        { 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            get => this.suggestions; 
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            set => this.suggestions = value; 
        }


        public override Cell GetItem(int index)
        {
            var vocabulary = this.vocabulary;
            var vector = this.vector;

            // Casting to unsigned turns a negative index into a huge value, so the single
            // comparison below rejects both negative indices and indices past the end.
            ulong cuIndex = unchecked((ulong)index);
            if (cuIndex >= vector.lengthAsUInt64) 
                throw new IndexOutOfRangeException();

            // Values are packed back to back: with bitWidth 5, index 13 starts at bit 65, which is
            // word 1 at offset 1.
            ulong cuTotalBits = cuIndex * vector.bitWidthAsUInt64;

            int bitOffsetLSB = unchecked((int)(cuTotalBits & 63UL));
            int arrayIdx = unchecked((int)(cuTotalBits >> 6));
            var arr = vector.data;
            var pb = vector.bitWidth;
            var cuMask = vector.mask;

            int bits = 64 - bitOffsetLSB;
            // A value spans two words when fewer bits remain in the current word than its width.
            // For example, at width 5 index 12 starts at bit 60, leaving 4 bits, so the low 4 bits
            // come from word 0 and 1 bit comes from word 1.
            if (pb > bits)
            {
                ulong loPart = arr[arrayIdx];
                loPart = loPart >> bitOffsetLSB;
                ulong hiPart = arr[arrayIdx + 1];

                int diff2 = pb - bits;
                ulong twoPartMask = (1UL << diff2) - 1UL;
                hiPart = hiPart & twoPartMask;

                ulong numAsUINT64 = loPart | (hiPart << bits);               
                return vocabulary[unchecked((int)numAsUINT64)];
            }
            else
            {
                ulong numAsUINT64 = arr[arrayIdx] >> bitOffsetLSB;
                numAsUINT64 = numAsUINT64 & cuMask;
                return vocabulary[unchecked((int)numAsUINT64)];
            }
        }


        public override Cell[] GetVocabulary() => this.vocabulary;


        public Cell[] GetUniqueValues(CancellationToken token)
        {
            if (this.Length == 0)
                return Array.Empty<Cell>();


            // An exact vocabulary is returned without scanning rows. When HasNothing is false, the
            // entry at index 0 is left out: a vocabulary of 4 entries gives cnt 3 and copies
            // entries 1 to 3, and an empty vocabulary gives cnt 0.
            if (this.exactVocabulary)
            {
                if (this.HasNothing)
                    return this.vocabulary;

                var voc = this.vocabulary;
                var lenVoc = voc.Length;
                var last = lenVoc - 1;
                var cnt = Math.Max(last - 1 + 1, 0);
                var qarr = new Cell[cnt];
                for (int z = 0; z < cnt; z++) qarr[z] = voc[z + 1];
                return qarr;
            }


            // Otherwise every row is scanned and each vocabulary id it uses is marked, so the
            // result holds only referenced entries, in vocabulary order; the token is checked for
            // each row and each kept entry.
            var tmp = this.vocabulary;
            var cuFoundVocabID = new bool[tmp.Length];
            var vec = this.vector;
            var srcIterator = new BatchCompressedIntReader(vec.data, vec.bitWidth, vec.Length);
            var readBuffer = srcIterator.Buffer;

            while (srcIterator.CanRead())
            {
                var batchCount = srcIterator.ReadBatch();
                for (int j = 0; j < batchCount; j++)
                {
                    var vocID = readBuffer[j];
                    token.ThrowIfCancellationRequested();
                    cuFoundVocabID[vocID] = true;
                }
            }

            var qlist = new List<Cell>();
            for (int vocID = 0; vocID < cuFoundVocabID.Length; vocID++)
            {
                if (cuFoundVocabID[vocID])
                {
                    token.ThrowIfCancellationRequested();
                    qlist.Add(tmp[vocID]);
                }
            }
            return qlist.ToArray();
        }



        public static CompressedColumn DeduplicateVocabulary(Cell[] vocabulary, CompressedBitArray vector, bool hasNothing, bool isExact)
        {
            int[] qVocabIdxMapping = null;
            if (vocabulary == null) throw new ArgumentNullException(nameof(vocabulary));

            // Maps each distinct cell, compared by CellEqualityComparer, to a new index in
            // first-seen order, while qVocabIdxMapping maps each old index to that new index; [a,
            // b, a, c] gives mapping [0, 1, 0, 2] and new vocabulary [a, b, c].
            var qVocIdx = new Dictionary<Cell, int>(vocabulary.Length, CellEqualityComparer.Instance);
            bool duplicatesFound = false;
            int nextIdx = -1;
            qVocabIdxMapping = new int[vocabulary.Length];
            for (int i = 0; i < qVocabIdxMapping.Length; i++)
            {
                var qCell = vocabulary[i];
                if (qVocIdx.TryGetValue(qCell, out var oldIdx))
                {
                    duplicatesFound = true;
                    qVocabIdxMapping[i] = oldIdx;
                }
                else
                {
                    nextIdx++;
                    qVocIdx[qCell] = nextIdx;
                    qVocabIdxMapping[i] = nextIdx;
                }
            }

            // Without duplicates the inputs are wrapped unchanged and the vector is not scanned.
            if (!duplicatesFound)
                return new CompressedColumn(vocabulary, vector, hasNothing, isExact);


            var cuExactVocabulary = qVocIdx.Count;
            var newVocabulary = new Cell[cuExactVocabulary];
            for (int k = 0; k < newVocabulary.Length; k++) newVocabulary[k] = Cell.Nothing;
            // Dictionary values run from 0 to Count-1 with no gaps, so every slot filled with
            // Cell.Nothing above is overwritten.
            foreach (var qVocKvp in qVocIdx) 
                newVocabulary[qVocKvp.Value] = qVocKvp.Key;
            // Passed to RemapVocabularyId for each row; its final value becomes the new column's
            // HasNothing flag, so the hasNothing argument is only used on the no-duplicate path.
            var qOutNothing = new FSharpRef<bool>(false);


            var srcIterator = new BatchCompressedIntReader(vector.data, vector.bitWidth, vector.Length);
            var readBuffer = srcIterator.Buffer;
            var outputPb = new IntCompressor(vector.Length, cuExactVocabulary - 1);
            CompressedBitArray newVector;

            // Exact columns are finished with trimming; otherwise the largest id actually written
            // is tracked and handed to compactBuilderAndConvertToBitArray together with the
            // compressor.
            if (isExact)
            {
                while (srcIterator.CanRead())
                {
                    var batchCount = srcIterator.ReadBatch();
                    for (int j = 0; j < batchCount; j++)
                    {
                        var oldID = readBuffer[j];
                        int newID = FSharpClosures.CompressedColumnClosures.RemapVocabularyId(qVocabIdxMapping, qOutNothing, oldID);
                        outputPb.Add(newID);
                    }
                }
                var xx = outputPb.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                newVector = CompressedBitArray.create(xx.Data, xx.BitWidth, xx.Count);
            }
            else
            {
                int largestID = 0;
                while (srcIterator.CanRead())
                {
                    var batchCount = srcIterator.ReadBatch();
                    for (int j = 0; j < batchCount; j++)
                    {
                        var oldID = readBuffer[j];
                        int newID = FSharpClosures.CompressedColumnClosures.RemapVocabularyId(qVocabIdxMapping, qOutNothing, oldID);
                        outputPb.Add(newID);
                        if (newID > largestID) largestID = newID;
                    }
                }
                newVector = ColumnVector.compactBuilderAndConvertToBitArray(largestID, outputPb);
            }
            return new CompressedColumn (newVocabulary, newVector, qOutNothing.Value, isExact);
        }

    }
}
