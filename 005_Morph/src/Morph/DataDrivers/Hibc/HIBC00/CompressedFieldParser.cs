/*
 * Reads a compressed column item from a binary block: a name, an inner column type, then either a
 * vocabulary of cells with a bit-packed index stream or a single cell with a count. Parse picks
 * the inner reader by type and collects any warnings that ParseCompressedColumn adds. The index
 * bit width comes from the vocabulary size and is checked against the bytes left in the block,
 * which needs a seekable stream position. Indices are checked against the vocabulary unless
 * SkipVocabValidation is set.
 */
using System.Threading;
using System.IO;
using Morph.DataDrivers.Hibc.Items;
using System;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Linq;

namespace Morph.DataDrivers.Hibc.HIBC00 {
    public class CompressedFieldParser : ParserBase {
        /// <summary>
        /// CanParse matches this exactly and case-sensitively.
        /// </summary>
        private readonly string TYPE = "compressed_column";

        /// <summary>
        /// When set, the index scan only looks for zero indices and skips the range and coverage
        /// checks.
        /// </summary>
        private bool _skipVocabValidation;
        public bool SkipVocabValidation {
            get { return _skipVocabValidation; }
            set { _skipVocabValidation = value; }
        }

        public override bool CanParse(string type) {
            return type.Equals(TYPE);
        }

        /// <summary>
        /// Reads the item name and inner type as length-prefixed strings, in that order, then the
        /// chosen column body; any other inner type throws.
        /// </summary>
        public override ItemBase Parse(BlockMetadata blockMetadata, BinaryReader br, CancellationToken token) {
            token.ThrowIfCancellationRequested();
            string name = br.ReadString();
            string columnType = br.ReadString();
            ColumnBase column;
            List<string> warnings = new List<string>();
            if (columnType == CompressedFieldItem.COMPRESSED_COLUMN_TYPE_NAME)
                column = ParseCompressedColumn(blockMetadata, br, warnings, token);
            else if (columnType == CompressedFieldItem.CONSTANT_COLUMN_TYPE_NAME)
                column = ParseConstantColumn(br);
            else
                throw new Exception("Unexpected inner column type:" + columnType);
            // Uses Array.Empty instead of allocating when there are no warnings.
            var warningsArray = (warnings.Count == 0) ?  Array.Empty<string>() : warnings.ToArray();
            return new CompressedFieldItem(new Field(name, column), warningsArray);
        }

        private CompressedColumn ParseCompressedColumn(BlockMetadata blockMetadata, BinaryReader br, List<string> warnings, CancellationToken token) {
            token.ThrowIfCancellationRequested();
            int dictionarySize = br.ReadInt32();
            if (dictionarySize < 0)
                throw new Exception("Invalid vocabulary size:" + dictionarySize);
            List<Cell> vocabularyItems = new List<Cell>();
            for (int i = 0; i < dictionarySize; i++) {
                token.ThrowIfCancellationRequested();
                vocabularyItems.Add(CellBinaryFormatter.ReadCell(br));
            }
            Cell[] vocabulary = vocabularyItems.ToArray();
            int arraySize = br.ReadInt32();
            if (arraySize < 0)
                throw new Exception("Invalid array size:" + arraySize);

            // Offset where the bitstream starts; it stays null on a non-seekable stream, so the
            // length comparisons below are false and the computed size is used unchecked.
            long? cbstart;
            try {
                cbstart = Convert.ToInt64(br.BaseStream.Position);
            }
            catch (NotSupportedException) {
                cbstart = null;
            }

            //calculating bit length:
            int vocabularyMaxIndex = dictionarySize - 1;
            // Width is the bit count of the highest index, e.g. 5 vocabulary items give max index
            // 4, floor(log2 4 + 1) = 3 bits; a one-item vocabulary still gets 1 bit.
            int indizesBitLength = vocabularyMaxIndex == 0
                ? 1
                : (int)Math.Floor(Math.Log(vocabularyMaxIndex, 2) + 1);
            long dataBitSize = (long)arraySize * (long)indizesBitLength;
            // Rounds bits up to whole bytes: 10 indices of 3 bits are 30 bits, so 4 bytes.
            long compressedBytesCount = dataBitSize % 8 == 0 ? dataBitSize / 8 : (dataBitSize / 8) + 1;
            // actualLength is the part of the block used before the bitstream, so length is the
            // byte count left for it.
            long? actualLength = cbstart - blockMetadata.BlockStartPosition;
            long? length = blockMetadata.BlockLength - actualLength;
            long compressedBytesCountCalculated = compressedBytesCount;
            // If more bytes remain than computed, each index is taken to carry one extra bit, and
            // the block must then match exactly, e.g. 10 indices at 4 bits need 5 bytes. Fewer
            // bytes than computed always throw.
            if (length > compressedBytesCount) {
                indizesBitLength++;
                dataBitSize = (long)arraySize * (long)indizesBitLength;
                compressedBytesCount = dataBitSize % 8 == 0 ? dataBitSize / 8 : (dataBitSize / 8) + 1;
                if (compressedBytesCount != length) {
                    throw new Exception("Null-bitmask combined with data-bitstream combined with vocab exceed block-length.");
                }
            }
            else if (length < compressedBytesCount) {
                throw new Exception("Null-bitmask combined with data-bitstream combined with vocab exceed block-length.");
            }
            // Byte count rounded up to the 64-bit words that hold the packed stream.
            int ulongCount = (int)((compressedBytesCount % 8 == 0) ? (compressedBytesCount / 8) : (compressedBytesCount / 8) + 1);

            long readBytesCount = compressedBytesCount;
            ulong[] longs = new ulong[ulongCount];
            int longIndex = 0;
            // 8192 is a multiple of 8, so each chunk starts on a word boundary and packing stays
            // aligned across chunks.
            byte[] bytes = new byte[8192];
            while (readBytesCount > 0) {
                token.ThrowIfCancellationRequested();
                int toReadCount = (readBytesCount <= 8192) ? (int)readBytesCount : 8192;
                int readBytes = br.Read(bytes, 0, toReadCount);
                if (readBytes == 0)
                    throw new EndOfStreamException();
                // Read may return fewer bytes than asked, so this loop keeps reading until the
                // chunk is full; a zero return means the stream ended early.
                while (readBytes != (toReadCount)) {
                    int chunk = br.Read(bytes, readBytes, (toReadCount - readBytes));
                    if (chunk == 0)
                        throw new EndOfStreamException();
                    readBytes += chunk;
                }
                // When the stream fits in one byte and any bit above dataBitSize is set, the index
                // width grows by one before the array is built.
                if (compressedBytesCount == 1 && bytes[0] >> (int)dataBitSize != 0)
                    indizesBitLength++;
                for (int pos = 0; pos < readBytes; pos += 8) {
                    ulong buff = 0;
                    int limit = Math.Min(readBytes - pos, 8);
                    // Packs up to 8 bytes little-endian, first byte lowest; a short last group
                    // leaves the high bytes zero.
                    for (int i = 0; i < limit; i++)
                        buff |= (ulong)(bytes[pos + i]) << (i * 8);
                    longs[longIndex] = buff;
                    longIndex++;
                }
                readBytesCount = readBytesCount - readBytes;
            }
            CompressedBitArray data = CompressedBitArray.create(longs, indizesBitLength, arraySize);

            if (SkipVocabValidation) {
                bool hasNull = false;
                // Index 0 marks a null cell.
                ColumnVector.iter(FuncConvert.ToFSharpFunc<int>(i => { if (0 == i) hasNull = true; }), data);
                return new CompressedColumn(vocabulary, data, hasNull, true);
            }

            bool notFound = false;
            // Tracks vocabulary entries 1 to dictionarySize-1: index i sets has[i-1], and index 0
            // counts as null, not as a use.
            bool[] has = new bool[dictionarySize - 1];
            ColumnVector.iter(FuncConvert.ToFSharpFunc<int>(i => {
                if (0 == i)
                    notFound = true;
                else if (i < 0 || i - 1 >= has.Length)
                    throw new Exception("Vocabulary index out of range:" + i);
                else
                    has[i - 1] = true;
            }), data);

            // hasAll is true only when each tracked entry appears at least once; an empty has
            // array gives true.
            bool hasAll = true;
            for (int i = 0; i < has.Length; i++) {
                if (!has[i]) {
                    hasAll = false;
                    break;
                }
            }
            // Unused entries only add a warning, and parsing still succeeds.
            if (!hasAll) {
                string msg = Morph.CSContracts.Localization.Localizer.Localize(this, "COMPRESSED_VOCABULARY_CONTAINS_UNUSED_ITEMS");
                warnings.Add(msg);
            }

            return new CompressedColumn(vocabulary, data, notFound, hasAll);
        }

        /// <summary>
        /// Reads one cell, then a 32-bit count, in that order.
        /// </summary>
        private ConstantColumn ParseConstantColumn(BinaryReader br) {
            Cell cell = CellBinaryFormatter.ReadCell(br);
            int count = br.ReadInt32();
            return new ConstantColumn(count, cell);
        }
    }
}
