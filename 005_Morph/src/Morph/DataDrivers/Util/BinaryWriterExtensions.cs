/*
 * Seeks a BinaryWriter's underlying stream with a 64-bit offset and returns the new position.
 */
using System.IO;

namespace Morph.DataDrivers.Util;

public static class BinaryWriterExtensions
{
    public static long Seek(this BinaryWriter bw, long offset, SeekOrigin seekOrigin)
    {
        return bw.BaseStream.Seek(offset, seekOrigin);
    }
}
