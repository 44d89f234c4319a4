/*
 * Reads one compressed or constant column from a binary stream and wraps it in a CompressedField.
 * Parse reads the field name and a column-type tag, then dispatches. A compressed column is a
 * table of unique cells, then an index count, then bit-packed indices into that table; a constant
 * column is one cell plus a row count. ReadCell decodes a single tagged cell and is public static.
 * The cancellation token is checked on entry and inside each read loop.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    public class CompressedFieldParser : ParserBase
    {
        /// <summary>
        /// The accepted type string comes from a CompressedField over a zero-length column, so it
        /// matches whatever CompressedField reports as its Type.
        /// </summary>
        private string supportedType = new CompressedField(FieldModule.createZeroLengthColumn(string.Empty)).Type;

        public CompressedFieldParser()
        {
        }

        public override bool CanParse(string type) => type.Equals(supportedType);

        public override ItemBase Parse(BinaryReader br, string tableName, int length, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var name = br.ReadString();
            var columnType = br.ReadString();

            ColumnBase c;
            if (columnType == CompressedField.COMPRESSED_COLUMN_TYPE_NAME)
            {
                c = ParseCompressedColumn(br, token);
            }
            else if (columnType == CompressedField.CONSTANT_COLUMN_TYPE_NAME)
            {
                c = ParseConstantColumn(br);
            }
            else
            {
                throw new Exception("Unexpected column type: " + columnType);
            }

            return new CompressedField(new Field(name, c));
        }

        private CompressedColumn ParseCompressedColumn(BinaryReader br, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            int offset, i;
            int numberOfUniqueCellValues = br.ReadInt32();
            // At least one cell is required; zero would also leave uniquesFound with a negative
            // length.
            if (numberOfUniqueCellValues < 1)
            {
                throw new Exception("Invalid number of unique cell values: " + numberOfUniqueCellValues);
            }
            // Every cell takes at least one byte for its type tag, so on a seekable stream a count
            // larger than the remaining bytes cannot be valid and is rejected before allocating.
            if (br.BaseStream.CanSeek &&
                numberOfUniqueCellValues > br.BaseStream.Length - br.BaseStream.Position)
            {
                throw new Exception("Number of unique cell values exceeds the remaining data: " + numberOfUniqueCellValues);
            }
            Cell[] cells = new Cell[numberOfUniqueCellValues];
            for (i = 0; i < numberOfUniqueCellValues; i++)
            {
                token.ThrowIfCancellationRequested();
                cells[i] = ReadCell(br);
            }

            var numberOfIndices = br.ReadInt32();
            // Zero indices is allowed and yields an empty index vector.
            if (numberOfIndices < 0)
            {
                throw new Exception("Invalid number of indices: " + numberOfIndices);
            }
            var indexBuilder = ColumnVectorBuilder.createWithCapacityAndMaxInt(numberOfIndices, numberOfUniqueCellValues);
            var containsEmptyValue = false;

            // Bits per index = floor(log2(n-1))+1. For example, n=5 gives 3 bits and n=4 gives 2
            // bits. n=1 uses 0 bits, since every index is then 0 and no bytes are read.
            var numberOfBits = numberOfUniqueCellValues == 1 ? 0 : (int)Math.Floor((Math.Log(numberOfUniqueCellValues - 1, 2)) + 1);
            // The mask keeps the low numberOfBits bits; with 0 bits it is 0, so each index decodes
            // as 0 and no bytes are read.
            ulong mask = (1UL << numberOfBits) - 1;
            ulong bitsBuffer = 0;
            var readCount = 0;
            // Slot k-1 records whether index k occurred; index 0 is tracked separately in
            // containsEmptyValue.
            var uniquesFound = new bool[numberOfUniqueCellValues - 1];
            offset = 0;
            while (readCount < numberOfIndices)
            {
                token.ThrowIfCancellationRequested();
                // Refills a byte at a time, placing each new byte above the unread bits, until one
                // whole index is available. Example with 3 bits: one byte gives offset 8, two
                // indices leave offset 2, then the next byte is shifted left by 2, giving offset
                // 10.
                while (offset < numberOfBits)
                {
                    if (offset == 0)
                    {
                        bitsBuffer = br.ReadByte();
                    }
                    else
                    {
                        bitsBuffer = ((ulong)br.ReadByte() << offset) | bitsBuffer;
                    }
                    offset += 8;
                }

                while (offset >= numberOfBits && readCount < numberOfIndices)
                {
                    var ind = (int)(bitsBuffer & mask);
                    // Needed when the cell count is not a power of two: 5 cells use 3 bits, which
                    // can also encode 5, 6 and 7.
                    if (ind >= numberOfUniqueCellValues)
                    {
                        throw new Exception("Cell index out of range: " + ind);
                    }
                    indexBuilder.Add(ind);
                    if (ind == 0)
                    {
                        containsEmptyValue = true;
                    }
                    else
                    {
                        uniquesFound[ind - 1] = true;
                    }
                    readCount++;
                    offset -= numberOfBits;
                    bitsBuffer >>= numberOfBits;
                }
            }

            // True only when every non-zero index appears at least once; with a single cell the
            // array is empty and it stays true.
            var allFullUnique = true;
            for (int j = 0; j < uniquesFound.Length; j++)
            {
                if (!uniquesFound[j])
                {
                    allFullUnique = false;
                    break;
                }
            }
            return new CompressedColumn(cells, indexBuilder.ToColumnVector(), containsEmptyValue, allFullUnique);
        }

        private ConstantColumn ParseConstantColumn(BinaryReader br)
        {
            var cell = ReadCell(br);
            var datasetSize = br.ReadInt32();
            // A size of zero is allowed.
            if (datasetSize < 0)
            {
                throw new Exception("Invalid dataset size: " + datasetSize);
            }
            return new ConstantColumn(datasetSize, cell);
        }

        /// <summary>
        /// Reads a one-byte type tag, then only the payload that tag needs. Nothing and the two
        /// boolean tags carry no payload, the integer tags and Decimal are passed to
        /// Cell.NewNumber, and an unknown tag throws.
        /// </summary>
        public static Cell ReadCell(BinaryReader br)
        {
            CellType cellType = (CellType)br.ReadByte();
            Cell cell;
            switch (cellType)
            {
                case CellType.Nothing:
                    cell = Cell.Nothing;
                    break;
                case CellType.Int8:
                    cell = Cell.NewNumber(br.ReadSByte());
                    break;
                case CellType.Int16:
                    cell = Cell.NewNumber(br.ReadInt16());
                    break;
                case CellType.Int32:
                    cell = Cell.NewNumber(br.ReadInt32());
                    break;
                case CellType.Decimal:
                    cell = Cell.NewNumber(br.ReadDecimal());
                    break;
                case CellType.Text:
                    cell = Cell.NewText(br.ReadString());
                    break;
                case CellType.BoolTrue:
                    cell = Cell.NewBoolean(true);
                    break;
                case CellType.BoolFalse:
                    cell = Cell.NewBoolean(false);
                    break;
                case CellType.Error:
                    // The Int32 before an error's text is read and discarded, which keeps the
                    // stream aligned for the string that follows.
                    br.ReadInt32();
                    cell = Cell.NewError(br.ReadString());
                    break;
                default:
                    throw new Exception($"Unexpected cell type '{cellType}'.");
            }
            return cell;
        }
    }
}
