/*
 * Parses a dataset block: an Int32 count followed by that many nested blocks. Each nested block is
 * read through BlockParser with the parser set and query given to the constructor. Blocks that
 * yield no item are skipped by jumping to their end, which needs both a known length and a
 * recorded start position. GetColumnInfos walks the same layout reading only each header, listing
 * the names and whether each block is encrypted.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class DatasetParser : ParserBase
    {
        private readonly ParserBase[] _parsers;
        private readonly ParseQuery _parseQuery;

        public DatasetParser(ParserBase[] parsers, ParseQuery parseQuery)
        {
            _parsers = parsers;
            _parseQuery = parseQuery;
        }
        public override bool CanParse(string type) => type.Equals(DatasetItem.ItemType);

        public override ItemBase Parse(BlockMetadata blockMetadata, BinaryReader br, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            ParsedBlock pb;

            // A negative count is rejected before any nested block is read.
            var count = br.ReadInt32();
            if (count < 0)
                throw new InvalidDataException($"Invalid item count: {count}");

            var items = new List<ItemBase>();

            for (int i = 0; i < count; i++)
            {
                pb = BlockParser.Parse(_parseQuery, _parsers, br, token);
                if (pb.Item != null)
                {
                    // добавляем при наличии item'а 
                    items.Add(pb.Item);
                }
                else
                {
                    // пропускаем блок полностью
                    if (!pb.Metadata.BlockLength.HasValue
                        || !pb.Metadata.BlockStartPosition.HasValue)
                        throw new InvalidOperationException($"Item skipped, but block name or size missing. Name: {pb.Metadata.Name}, type: {pb.Metadata.Type}");

                    // Remaining bytes are the block length minus what has been read since the body
                    // started. For a body starting at 100 with length 50, where nothing was read,
                    // the position is 100, so 50 bytes are skipped.
                    var toJump = pb.Metadata.BlockLength.Value - br.BaseStream.Position + pb.Metadata.BlockStartPosition.Value;

                    br.BaseStream.Skip(toJump, token);
                }
            }

            // Only blocks that produced an item appear, in file order.
            return new DatasetItem(items.ToArray());
        }

        /// <summary>
        /// The reader must sit at the dataset's count; each nested block is consumed in full.
        /// </summary>
        public static ColumnInfo[] GetColumnInfos(BinaryReader br, CancellationToken token)
        {
            var count = br.ReadInt32();

            if (count < 0)
                throw new InvalidDataException($"Invalid item count: {count}");

            var items = new List<ColumnInfo>();

            for (int i = 0; i < count; i++)
            {
                // Only the header is read, so the whole body length is skipped afterwards. A -1
                // length in the header cannot be skipped and throws.
                var md = BlockParser.ParseMetadata(br, token);

                // A block is flagged as encrypted only when its type equals the encrypted field
                // type.
                items.Add(new ColumnInfo(md.Name, md.Type == EncryptedFieldItem.ItemType));

                if (md.BlockLength.HasValue)
                {
                    br.BaseStream.Skip(md.BlockLength.Value, token);
                }
                else
                    throw new Exception($"Block data not available");
            }

            return items.ToArray();
        }
    }
}
