using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Morph.DataDrivers.Hibc.HIBC00;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    /// <summary>
    /// Reads version 01 dataset files: file, table, column and custom metadata, then the columns, each compressed or
    /// encrypted.
    /// </summary>
    public class HIBC01Deserializer : IHIBCDeserializer
    {
        public const string VersionName = "HIBC01";

        private readonly HIBC00.ParserBase[] parsers;
        private readonly ParseQuery parseQuery;
        private readonly List<string> unrecognizedItemTypes = new List<string>();

        public HIBC01Deserializer(string password, string[] columnNames)
            : this(new DatasetDecryptionSetting(password), columnNames)
        {
        }

        /// <summary>
        /// Reads the metadata and the given columns (all columns when no names are given), decrypting with
        /// the setting.
        /// </summary>
        public HIBC01Deserializer(DatasetDecryptionSetting decryptionSetting, string[] columnNames)
        {
            parseQuery = ParseQuery.ForColumns(columnNames);
            var columnParsers = new HIBC00.ParserBase[]
            {
                new CompressedFieldParser(),
                new EncryptedFieldParser(decryptionSetting),
            };
            parsers = new HIBC00.ParserBase[]
            {
                new FileMetadataParser(),
                new TableMetadataParser(),
                new ColumnsMetadataParser(),
                new CustomMetadataParser(),
                columnParsers[0],
                columnParsers[1],
                new DatasetParser(columnParsers, parseQuery),
            };
        }

        public HIBC01Deserializer(HIBC00.ParserBase[] parsers)
        {
            this.parsers = parsers ?? throw new ArgumentNullException(nameof(parsers));
            parseQuery = ParseQuery.Empty;
        }

        public string Version => VersionName;

        public string[] UnrecognizedItemTypes => unrecognizedItemTypes.ToArray();

        public List<ItemBase> Deserialize(BinaryReader br, CancellationToken token)
        {
            var items = new List<ItemBase>();
            Iterate(br, token, items.Add);
            return items;
        }

        public ColumnInfo[] GetColumnInfos(BinaryReader br, CancellationToken token)
        {
            return BlockIterator.GetColumnInfos(br, token);
        }

        public void Iterate(BinaryReader br, CancellationToken token, Action<ItemBase> enumerator)
        {
            unrecognizedItemTypes.Clear();
            BlockIterator.Iterate(br, parseQuery, parsers, unrecognizedItemTypes, token, enumerator);
        }
    }
}
