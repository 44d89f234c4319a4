/*
 * Serializes a compressed field item as its name followed by one of two column layouts, and
 * returns the number of bytes it wrote. A constant column is stored as a type tag, the single cell
 * and a row count. A compressed column is stored as a type tag, the vocabulary count and cells,
 * the row count, and then the row codes. The row codes are bit-packed with the lowest bit first,
 * at the narrowest width that can index the vocabulary. The cancellation token is checked before
 * each vocabulary cell and each row.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.Items;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.HIBC00
{
    public class CompressedFieldWriter : WriterBase
    {
        public CompressedFieldWriter() { }

        public override bool CanWrite(ItemBase item) => item is CompressedFieldItem;

        /// <summary>
        /// The returned length adds the counts returned by the CellBinaryFormatter calls to the
        /// bytes that WriteColumn writes directly.
        /// </summary>
        public override int Write(BinaryWriter bw, ItemBase item, CancellationToken token)
        {
            var column = (item as CompressedFieldItem).Field;

            token.ThrowIfCancellationRequested();

            var itemLen = 0;

            itemLen += CellBinaryFormatter.WriteString(bw, column.Name);

            switch (column.Column)
            {
                case CompressedColumn cc:

                    itemLen += WriteColumn(bw, cc, token);
                    break;

                case ConstantColumn c:

                    itemLen += WriteConstant(bw, c);
                    break;

                default:

                    throw new Exception(StringsResources.WriteError);
            }

            return itemLen;
        }

        /// <summary>
        /// Layout is the tag string, the constant cell, then the row count as Int32.
        /// </summary>
        private static int WriteConstant(BinaryWriter bw, ConstantColumn c)
        {
            var result = 0;
            result += CellBinaryFormatter.WriteString(bw, CompressedFieldItem.CONSTANT_COLUMN_TYPE_NAME);
            result += CellBinaryFormatter.WriteCell(bw, c.Constant);
            result += CellBinaryFormatter.WriteInt32(bw, c.Length);
            return result;
        }

        /// <summary>
        /// The vector's width must equal the width computed from the vocabulary, or an
        /// ArgumentException is thrown before any code is written.
        /// </summary>
        private static int WriteColumn(BinaryWriter bw, CompressedColumn c, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            int len = 0;
            len += CellBinaryFormatter.WriteString(bw, CompressedFieldItem.COMPRESSED_COLUMN_TYPE_NAME);

            len += CellBinaryFormatter.WriteInt32(bw, c.Vocabulary.Length);

            for (int i = 0; i < c.Vocabulary.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                len += CellBinaryFormatter.WriteCell(bw, c.Vocabulary[i]);
            }

            len += CellBinaryFormatter.WriteInt32(bw, c.Vector.Length);

            // Bits needed to index the vocabulary are floor(log2(n - 1)) + 1. For example, 5
            // entries give log2(4) = 2, so 3 bits, and 4 entries give floor(1.58) + 1 = 2 bits.
            var requiredBitWidth = (int)Math.Floor(Math.Log(c.Vocabulary.Length - 1, 2) + 1);

            if (c.Vector.BitWidth != requiredBitWidth)
                throw new ArgumentException("Vector bit width doesn't correspond the vocabulary size");

            // The write unit is rounded up to whole bytes: 3 bits give 1 byte, 12 bits give 2 and
            // 20 bits give 3.
            var numBytes = Math.DivRem(requiredBitWidth, 8, out var mod);
            if (mod != 0) numBytes++;

            var iubw = numBytes << 3;

            // bitOffset counts the pending bits held in the low end of carry that are not yet
            // written.
            var bitOffset = 0;
            ulong carry = 0;

            for (int t = 0; t < c.Vector.Length; t++)
            {
                token.ThrowIfCancellationRequested();

                var value = (ulong)CompressedBitArray.item(t, c.Vector);
                // lastBit is the top bit position this code reaches once it is placed after the
                // pending bits.
                var lastBit = bitOffset + requiredBitWidth - 1;

                // The new code goes above the pending bits, so earlier rows occupy lower bits of
                // the output.
                if (bitOffset > 0)
                    value = value << bitOffset | carry;

                // Once the pending bits fill a whole unit, its low numBytes bytes are written and
                // the rest stays in carry. With 3-bit codes, two codes leave bitOffset at 6, and
                // the third reaches 9, so one byte goes out and 1 bit is carried.
                if (lastBit + 1 >= iubw)
                {
                    switch (numBytes)
                    {
                        case 1:
                            bw.Write((byte)value);
                            carry = value >> 8;
                            break;
                        case 2:
                            bw.Write((ushort)value);
                            carry = value >> 16;
                            break;
                        // Three bytes go out as a byte and then a ushort, so the low byte still
                        // comes first, as in the other cases.
                        case 3:
                            bw.Write((byte)value);
                            value >>= 8;
                            bw.Write((ushort)value);
                            carry = value >> 16;
                            break;
                        case 4:
                            bw.Write((uint)(value & 0xFFFFFFFFul));
                            carry = value >> 32;
                            break;
                        default:
                            // Codes wider than 32 bits have no case and throw.
                            throw new Exception($"Unsupported value width: {numBytes} bytes");
                    }

                    // This is the leftover bit count after the unit. Since each code is at most
                    // one unit wide, it stays below the unit size.
                    bitOffset = lastBit + 1 - iubw;
                    len += numBytes;
                }
                else
                {
                    // The unit is not full yet, so the combined bits wait in carry.
                    carry = value;
                    bitOffset = lastBit + 1;
                }
            }

            // Leftover bits are flushed a byte at a time, rounding up, so 1 leftover bit still
            // costs one byte.
            for (; bitOffset > 0; bitOffset -= 8)
            {
                token.ThrowIfCancellationRequested();
                bw.Write((byte)carry);
                carry >>= 8;
                len++;
            }

            return len;
        }
    }
}
