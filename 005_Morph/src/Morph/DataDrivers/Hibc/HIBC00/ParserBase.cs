/*
 * Parsers are picked by block type through CanParse, and Parse then reads that block's body after
 * its metadata.
 */
using Morph.DataDrivers.Hibc.Items;

namespace Morph.DataDrivers.Hibc.HIBC00
{
    public abstract class ParserBase
    {
        public abstract bool CanParse(string type);

        public abstract ItemBase Parse(BlockMetadata blockMetadata, BinaryReader reader, CancellationToken token);
    }
}
