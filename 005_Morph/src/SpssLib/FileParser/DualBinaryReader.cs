using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace SpssLib.FileParser
{
    /// <summary>
    /// A binary reader for system files written on machines of either byte order: numbers are read
    /// little-endian, or big-endian when <see cref="IsLittleEndian"/> is false.
    /// </summary>
    public class DualBinaryReader : BinaryReader
    {
        public DualBinaryReader(Stream input, Encoding encoding)
            : base(input, encoding)
        {
        }

        /// <summary>
        /// The byte order of the numbers in the stream; true unless the file says otherwise.
        /// </summary>
        public bool IsLittleEndian { get; set; } = true;

        public override short ReadInt16()
        {
            var bytes = ReadExactly(2);
            return IsLittleEndian ? BinaryPrimitives.ReadInt16LittleEndian(bytes) : BinaryPrimitives.ReadInt16BigEndian(bytes);
        }

        public override ushort ReadUInt16()
        {
            var bytes = ReadExactly(2);
            return IsLittleEndian ? BinaryPrimitives.ReadUInt16LittleEndian(bytes) : BinaryPrimitives.ReadUInt16BigEndian(bytes);
        }

        public override int ReadInt32()
        {
            var bytes = ReadExactly(4);
            return IsLittleEndian ? BinaryPrimitives.ReadInt32LittleEndian(bytes) : BinaryPrimitives.ReadInt32BigEndian(bytes);
        }

        public override uint ReadUInt32()
        {
            var bytes = ReadExactly(4);
            return IsLittleEndian ? BinaryPrimitives.ReadUInt32LittleEndian(bytes) : BinaryPrimitives.ReadUInt32BigEndian(bytes);
        }

        public override long ReadInt64()
        {
            var bytes = ReadExactly(8);
            return IsLittleEndian ? BinaryPrimitives.ReadInt64LittleEndian(bytes) : BinaryPrimitives.ReadInt64BigEndian(bytes);
        }

        public override double ReadDouble()
        {
            var bytes = ReadExactly(8);
            return IsLittleEndian ? BinaryPrimitives.ReadDoubleLittleEndian(bytes) : BinaryPrimitives.ReadDoubleBigEndian(bytes);
        }

        private byte[] ReadExactly(int count)
        {
            var bytes = ReadBytes(count);
            if (bytes.Length != count)
                throw new EndOfStreamException();
            return bytes;
        }
    }
}
