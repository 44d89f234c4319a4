using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Morph.DataDrivers.Hibc.HIBC01;

namespace Morph.DataDrivers.Hibc.HIBC00
{
    /// <summary>
    /// Reads version 00 dataset files: compressed and constant columns, no metadata and no encryption.
    /// </summary>
    public class HIBC00Deserializer : IHIBCDeserializer
    {
        public const string VersionName = "HIBC00";

        private readonly ParserBase[] parsers;
        private readonly ParseQuery parseQuery;
        private readonly List<string> unrecognizedItemTypes = new List<string>();

        /// <summary>
        /// Reads the given columns only; no names reads them all.
        /// </summary>
        public HIBC00Deserializer(string[] columnNames)
        {
            parsers = new ParserBase[] { new CompressedFieldParser() };
            parseQuery = ParseQuery.ForColumns(columnNames);
        }

        public HIBC00Deserializer(ParserBase[] parsers)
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
