/*
 * Writers are picked through CanWrite, and Write serializes the item, returning an int that the
 * HIBC00 field writer uses as a byte count.
 */
using Morph.DataDrivers.Hibc.Items;

namespace Morph.DataDrivers.Hibc.HIBC00
{
    public abstract class WriterBase
    {
        public abstract bool CanWrite(ItemBase item);

        public abstract int Write(BinaryWriter reader, ItemBase item, CancellationToken token);
    }
}
