using System;
using System.IO;
using System.Text;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// The binary form of one cell in a dataset file: a one-byte tag, then a payload whose size depends on the
    /// tag (none for Nothing and the booleans). The writers give the number of bytes they wrote.
    /// </summary>
    public static class CellBinaryFormatter
    {
        private enum CellTag : byte
        {
            Nothing = 0,
            Int8 = 1,
            Int16 = 2,
            Int32 = 3,
            Decimal = 4,
            Text = 5,
            BoolTrue = 6,
            BoolFalse = 7,
            Error = 8,
        }

        public static Cell ReadCell(BinaryReader br)
        {
            var tag = (CellTag)br.ReadByte();
            switch (tag)
            {
                case CellTag.Nothing:
                    return Cell.Nothing;
                case CellTag.Int8:
                    return Cell.NewNumber(br.ReadSByte());
                case CellTag.Int16:
                    return Cell.NewNumber(br.ReadInt16());
                case CellTag.Int32:
                    return Cell.NewNumber(br.ReadInt32());
                case CellTag.Decimal:
                    return Cell.NewNumber(br.ReadDecimal());
                case CellTag.Text:
                    return Cell.NewText(br.ReadString());
                case CellTag.BoolTrue:
                    return Cell.NewBoolean(true);
                case CellTag.BoolFalse:
                    return Cell.NewBoolean(false);
                case CellTag.Error:
                    // An Int32 stands before the message; it is read and not kept.
                    br.ReadInt32();
                    return Cell.NewError(br.ReadString());
                default:
                    throw new Exception($"Unexpected cell type '{(byte)tag}'.");
            }
        }

        /// <summary>
        /// Whole numbers take the smallest integer tag that holds them; other numbers are written as decimals.
        /// </summary>
        public static int WriteCell(BinaryWriter bw, Cell cell)
        {
            switch (cell)
            {
                case Cell.Number n:
                    var value = n.Item;
                    if (value == decimal.Truncate(value) && value >= int.MinValue && value <= int.MaxValue)
                    {
                        var i = (int)value;
                        if (i >= sbyte.MinValue && i <= sbyte.MaxValue)
                        {
                            bw.Write((byte)CellTag.Int8);
                            bw.Write((sbyte)i);
                            return 2;
                        }
                        if (i >= short.MinValue && i <= short.MaxValue)
                        {
                            bw.Write((byte)CellTag.Int16);
                            bw.Write((short)i);
                            return 3;
                        }
                        bw.Write((byte)CellTag.Int32);
                        bw.Write(i);
                        return 5;
                    }
                    bw.Write((byte)CellTag.Decimal);
                    bw.Write(value);
                    return 17;
                case Cell.Text t:
                    bw.Write((byte)CellTag.Text);
                    return 1 + WriteString(bw, t.Item);
                case Cell.Boolean b:
                    bw.Write((byte)(b.Item ? CellTag.BoolTrue : CellTag.BoolFalse));
                    return 1;
                case Cell.Error e:
                    bw.Write((byte)CellTag.Error);
                    bw.Write(0);
                    return 5 + WriteString(bw, e.Item);
                default:
                    bw.Write((byte)CellTag.Nothing);
                    return 1;
            }
        }

        /// <summary>
        /// A string as BinaryWriter writes it: its UTF-8 length as a 7-bit encoded number, then the bytes.
        /// </summary>
        public static int WriteString(BinaryWriter bw, string value)
        {
            var byteCount = Encoding.UTF8.GetByteCount(value);
            var prefix = 1;
            for (var rest = (uint)byteCount >> 7; rest != 0; rest >>= 7)
            {
                prefix++;
            }
            bw.Write(value);
            return prefix + byteCount;
        }

        public static int WriteInt32(BinaryWriter bw, int value)
        {
            bw.Write(value);
            return sizeof(int);
        }
    }
}
