/*
 * Writes a compressed field item in the HIBC01 layout: the name, then either a constant column
 * (tag, cell, row count) or a compressed column (tag, vocabulary count and cells, row count,
 * packed codes). Unlike the HIBC00 writer, it writes through BinaryWriter directly and copies the
 * vector's backing array as raw bytes instead of repacking each code. A vector wider than the
 * vocabulary needs is rebuilt first, and a narrower one is rejected.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using System;
using System.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class CompressedFieldWriter : WriterBase
    {
        public CompressedFieldWriter() { }

        public override bool CanWrite(ItemBase item) => item is CompressedFieldItem;

        protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
        {
            var column = (item as CompressedFieldItem).Field;

            token.ThrowIfCancellationRequested();

            bw.Write(column.Name);

            switch (column.Column)
            {
                case CompressedColumn cc:

                    WriteColumn(bw, cc, token);
                    break;

                case ConstantColumn c:

                    WriteConstant(bw, c);
                    break;

                default:

                    throw new Exception(StringsResources.WriteError);
            }
        }

        private void WriteConstant(BinaryWriter bw, ConstantColumn c)
        {
            bw.Write(CompressedFieldItem.CONSTANT_COLUMN_TYPE_NAME);
            CellBinaryFormatter.WriteCell(bw, c.Constant);
            bw.Write(c.Length);
        }

        private void WriteColumn(BinaryWriter bw, CompressedColumn c, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            bw.Write(CompressedFieldItem.COMPRESSED_COLUMN_TYPE_NAME);

            bw.Write(c.Vocabulary.Length);
            for (int i = 0; i < c.Vocabulary.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                CellBinaryFormatter.WriteCell(bw, c.Vocabulary[i]);
            }

            bw.Write(c.Vector.Length);

            // Same width formula as the HIBC00 writer, so 5 vocabulary entries give 3 bits.
            var requiredBitWidth = (int)Math.Floor(Math.Log(c.Vocabulary.Length - 1, 2) + 1);

            // A vector narrower than this cannot index every vocabulary entry, so the write
            // throws.
            if (c.Vector.BitWidth < requiredBitWidth)
                throw new Exception($"Выполнить выгрузку наборов данных, закодированых в версии платформы 6.1.0.0 (и ранее) в наборы данных с версией формата 2.0, невозможно");

            // The vector is rebuilt from the column and stored back in c.Vector, which changes the
            // column passed in. The width used below is read after this step.
            if (c.Vector.BitWidth > requiredBitWidth)
            {
                var ic = FSContracts.ColumnVectorBuilder.createForColumn(c);
                FSContracts.ColumnVectorBuilder.addVector(c.Vector, ic);

                c.Vector = FSContracts.IntCompressorExtensions.ToColumnVector(ic);
            }

            var bitWidth = c.Vector.BitWidth;

            // Packed size is rounded up to whole bytes: 10 rows at 3 bits are 30 bits, and DivRem
            // gives 3 with remainder 6, so 4 bytes. The multiplication is done in long so large
            // row counts do not overflow before the division.
            var binaryLength = (int)Math.DivRem((long)c.Vector.Length * bitWidth, 8L, out var remainder);

            if (remainder != 0)
                binaryLength++;

            // The buffer size is a multiple of 8, so each chunk starts on an array element
            // boundary and dataOffset stays aligned across chunks.
            var portion = new byte[8192];

            var dataWrote = binaryLength;
            var dataOffset = 0;
            int writeCount;
            int p, cc;
            while (dataWrote > 0)
            {
                writeCount = Math.Min(portion.Length, dataWrote);
                // Each element of Vector.Array supplies up to 8 bytes, lowest byte first. The last
                // element may supply fewer, which trims the output to binaryLength.
                for (p = 0; p < writeCount; p += 8)
                {
                    cc = Math.Min(writeCount - p, 8);
                    var val = c.Vector.Array[dataOffset];
                    for (int i = 0; i < cc; i++)
                    {
                        portion[p + i] = (byte)(val >> (i * 8));
                    }
                    dataOffset++;
                }
                dataWrote -= writeCount;
                bw.Write(portion, 0, writeCount);
            }
        }
    }
}
