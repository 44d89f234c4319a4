namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// A block read from a dataset file: its head, and its item, or null when the block was not parsed.
    /// </summary>
    public sealed class ParsedBlock
    {
        public ParsedBlock(ItemBase item, BlockMetadata metadata)
        {
            Item = item;
            Metadata = metadata;
        }

        public ItemBase Item { get; }

        public BlockMetadata Metadata { get; }
    }
}
