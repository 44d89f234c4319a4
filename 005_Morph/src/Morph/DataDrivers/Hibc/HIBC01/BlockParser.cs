/*
 * Reads a block header made of a type string, a name string and an Int64 length. It then hands the
 * body to the first parser whose CanParse accepts the type, unless the query excludes the block.
 * When the resulting item is null, the stream is left just after the header, so the caller has to
 * skip the body using the returned metadata.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System;
using System.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public static class BlockParser
    {
        public static BlockMetadata ParseMetadata(BinaryReader br, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // read metadata
            var type = br.ReadString();
            var name = br.ReadString();

            var block_length = br.ReadInt64();

            long? blockPositionAfterMetadata;

            try
            {
                // This marks where the body starts, and DatasetParser uses it to work out how many
                // body bytes remain when skipping.
                blockPositionAfterMetadata = br.BaseStream.Position;
            }
            catch (NotSupportedException)
            {
                // the stream is not seekable...
                blockPositionAfterMetadata = null;
            }

            // A stored length of -1 means unknown and becomes null.
            var blockLength = block_length != -1 ? block_length : (long?)null;

            return new BlockMetadata(type, name, blockPositionAfterMetadata, blockLength);
        }

        /// <summary>
        /// A null item comes back both when the query excludes the block and when no parser accepts
        /// its type. In either case none of the body is read.
        /// </summary>
        public static ParsedBlock Parse(ParseQuery parseQuery, ParserBase[] parsers, BinaryReader br, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // read metadata
            var blockMetadata = ParseMetadata(br, token);

            // item parse
            return !parseQuery.ShouldParse(blockMetadata.Type, blockMetadata.Name)
                ? new ParsedBlock(null, blockMetadata)
                : new ParsedBlock(
                    parsers.FirstOrDefault(p => p.CanParse(blockMetadata.Type))?.Parse(blockMetadata, br, token),
                    blockMetadata);
        }
    }
}
