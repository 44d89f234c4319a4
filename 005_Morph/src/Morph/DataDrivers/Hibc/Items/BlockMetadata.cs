namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>The head of a block of a dataset file: its type, its name, where its content starts and how long it is.</summary>
    public sealed class BlockMetadata
    {
        public BlockMetadata(string type, string name, long? blockStartPosition, long? blockLength)
        {
            Type = type;
            Name = name;
            BlockStartPosition = blockStartPosition;
            BlockLength = blockLength;
        }

        public string Type { get; }

        public string Name { get; }

        /// <summary>The stream position right after the head; null on a stream that cannot tell its position.</summary>
        public long? BlockStartPosition { get; }

        /// <summary>The length of the content; null when the writer did not know it (written as -1).</summary>
        public long? BlockLength { get; }
    }
}
