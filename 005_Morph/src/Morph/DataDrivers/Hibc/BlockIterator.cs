using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.DataDrivers.Hibc.HIBC01;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Walks the blocks that follow the version header of a dataset file, to the end of the stream. A block
    /// that no parser takes, or that the query leaves out, is skipped by its length; the types no parser
    /// knows are collected.
    /// </summary>
    internal static class BlockIterator
    {
        public static void Iterate(BinaryReader br, ParseQuery parseQuery, HIBC00.ParserBase[] parsers,
            ICollection<string> unrecognizedItemTypes, CancellationToken token, Action<ItemBase> onItem)
        {
            while (TryReadMetadata(br, token, out var blockMetadata))
            {
                ItemBase item = null;
                if (parseQuery.ShouldParse(blockMetadata.Type, blockMetadata.Name))
                {
                    var parser = parsers.FirstOrDefault(p => p.CanParse(blockMetadata.Type));
                    if (parser == null)
                    {
                        if (!unrecognizedItemTypes.Contains(blockMetadata.Type))
                            unrecognizedItemTypes.Add(blockMetadata.Type);
                    }
                    else
                    {
                        item = parser.Parse(blockMetadata, br, token);
                    }
                }

                SkipToBlockEnd(br, blockMetadata, item != null, token);
                if (item != null)
                    onItem(item);
            }
        }

        public static ColumnInfo[] GetColumnInfos(BinaryReader br, CancellationToken token)
        {
            var result = new List<ColumnInfo>();
            while (TryReadMetadata(br, token, out var blockMetadata))
            {
                if (blockMetadata.Type == DatasetItem.ItemType)
                {
                    result.AddRange(DatasetParser.GetColumnInfos(br, token));
                    continue;
                }

                if (blockMetadata.Type == CompressedFieldItem.ItemType || blockMetadata.Type == EncryptedFieldItem.ItemType)
                    result.Add(new ColumnInfo(blockMetadata.Name, blockMetadata.Type == EncryptedFieldItem.ItemType));

                if (!blockMetadata.BlockLength.HasValue)
                    throw new Exception("Block data not available");
                br.BaseStream.Skip(blockMetadata.BlockLength.Value, token);
            }
            return result.ToArray();
        }

        /// <summary>
        /// False at the end of the stream, where the next block would start.
        /// </summary>
        private static bool TryReadMetadata(BinaryReader br, CancellationToken token, out BlockMetadata blockMetadata)
        {
            token.ThrowIfCancellationRequested();
            blockMetadata = null;
            if (br.BaseStream.CanSeek)
            {
                if (br.BaseStream.Position >= br.BaseStream.Length)
                    return false;
                blockMetadata = BlockParser.ParseMetadata(br, token);
                return true;
            }

            try
            {
                blockMetadata = BlockParser.ParseMetadata(br, token);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        /// <summary>
        /// A parsed block is left where its parser stopped when its end is not known; a block that was not
        /// parsed must have a known length to be passed over.
        /// </summary>
        private static void SkipToBlockEnd(BinaryReader br, BlockMetadata blockMetadata, bool parsed, CancellationToken token)
        {
            if (!blockMetadata.BlockLength.HasValue || !blockMetadata.BlockStartPosition.HasValue)
            {
                if (parsed)
                    return;
                throw new InvalidOperationException(
                    $"Item skipped, but block name or size missing. Name: {blockMetadata.Name}, type: {blockMetadata.Type}");
            }

            var toJump = blockMetadata.BlockStartPosition.Value + blockMetadata.BlockLength.Value - br.BaseStream.Position;
            br.BaseStream.Skip(toJump, token);
        }
    }
}
