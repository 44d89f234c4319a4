/*
 * Reads HIBC data by taking the first six characters as a version tag and handing the rest of the
 * stream to the IHIBCDeserializer registered for that tag; two deserializers are registered. The
 * factories decide how the two are configured (password, decryption settings, column filter or a
 * fixed parser set). Instance methods use the dictionary built at construction, and the static
 * helpers build their own. GetAnalysisView instead walks the blocks itself, skipping each one
 * until it finds table metadata.
 */
using Morph.CSContracts.Analysis;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.HIBC01;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Morph.DataDrivers.Hibc;

public class HIBCDeserializer
{
    /// <summary>
    /// Keyed by each deserializer's Version; ToDictionary throws if two of them share a version.
    /// </summary>
    private readonly Dictionary<string, IHIBCDeserializer> deserializerByVersion;

    private HIBCDeserializer(IHIBCDeserializer[] deserializers)
    {
        if (deserializers == null)
            throw new ArgumentNullException(nameof(deserializers));

        deserializerByVersion = deserializers.ToDictionary(c => c.Version, c => c);
    }

    /// <summary>
    /// Both readers get the same column filter, and only the HIBC01 reader gets the password.
    /// </summary>
    public static HIBCDeserializer CreateDefault(string password, string[] columnNames)
    {
        var hibc00Deserializer = new HIBC00Deserializer(columnNames);
        var hibc01Deserializer = new HIBC01Deserializer(password, columnNames);
        return new HIBCDeserializer([hibc00Deserializer, hibc01Deserializer]);
    }

    public static HIBCDeserializer CreateWithDecryptionSettings(DatasetDecryptionSetting decryptionSetting, string[] columnNames)
    {
        var hibc00Deserializer = new HIBC00Deserializer(columnNames);
        var hibc01Deserializer = new HIBC01Deserializer(decryptionSetting, columnNames);
        return new HIBCDeserializer([hibc00Deserializer, hibc01Deserializer]);
    }

    public static HIBCDeserializer CreateForNotEncodedDataset() {
        return CreateDefault(null, Array.Empty<string>());
    }

    /// <summary>
    /// The HIBC01 reader gets only the table-metadata parser, and the HIBC00 reader gets none.
    /// </summary>
    public static HIBCDeserializer CreateForAnalysisView()
    {
        var parsers = new ParserBase[] { new TableMetadataParser() };
        var hibc00Deserializer = new HIBC00Deserializer(Array.Empty<ParserBase>());
        var hibc01Deserializer = new HIBC01Deserializer(parsers);
        return new HIBCDeserializer([hibc00Deserializer, hibc01Deserializer]);
    }

    public ColumnInfo[] GetColumnInfos(string filePath, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        using var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var reader = new BinaryReader(file);
        // ReadChars counts characters, not bytes, in UTF-8 by default. A short or unknown tag
        // finds no match and ends in "Unsupported version".
        var version = new string(reader.ReadChars(6));
        if (!deserializerByVersion.TryGetValue(version, out var deserializer))
            throw new Exception("Unsupported version");
        return deserializer.GetColumnInfos(reader, token);
    }

    /// <summary>
    /// Uses its own deserializers with no column filter and a null decryption setting. The stream
    /// is left open for the caller.
    /// </summary>
    public static ColumnInfo[] GetColumnInfos(Stream stream, CancellationToken token)
    {
        var deserializerByVersion = Enumerable.ToDictionary(new IHIBCDeserializer[]
        {
            new HIBC00Deserializer(Array.Empty<string>()),
            new HIBC01Deserializer(new DatasetDecryptionSetting(null), Array.Empty<string>())
        }, deserializer => deserializer.Version, deserializer => deserializer);
        token.ThrowIfCancellationRequested();
        using var reader = new BinaryReader(stream, Encoding.UTF8, true);

        var version = new string(reader.ReadChars(6));
        if (!deserializerByVersion.TryGetValue(version, out var deserializer))
            throw new Exception("Unsupported version");

        return deserializer.GetColumnInfos(reader, token);
    }

    /// <summary>
    /// Needs a stream that reports Position and Length. Returns the view of the first
    /// table-metadata block, or null if the stream ends without one.
    /// </summary>
    public static AnalysisView? GetAnalysisView(Stream stream, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        using var reader = new BinaryReader(stream, Encoding.UTF8, true);
        // The tag is only skipped over; no version check is made here.
        _ = new string(reader.ReadChars(6));
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            Items.BlockMetadata blockMetadata = BlockParser.ParseMetadata(reader, token);
            token.ThrowIfCancellationRequested();
            if (blockMetadata.Type == TableMetadataItem.ItemType)
            {
                var parser = new TableMetadataParser();
                var item = parser.Parse(blockMetadata, reader, token) as TableMetadataItem;
                return item?.AnalysisView;
            }

            // Without a start and a length the offset of the next block is unknown, so the scan
            // stops.
            if (!blockMetadata.BlockLength.HasValue || !blockMetadata.BlockStartPosition.HasValue)
                throw new InvalidOperationException("Blocklength can not be read.");

            // Distance to the block end. Example: start 40, length 100, current position 52 give a
            // skip of 88.
            long moveBy = blockMetadata.BlockLength.Value + blockMetadata.BlockStartPosition.Value - reader.BaseStream.Position;
            reader.BaseStream.Skip(moveBy, token);
        }

        return null;
    }

    public File ReadFromFile(string filePath, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        using var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        var (items, unrecognizedItemTypes) = ReadFromStreamInfo(file, token);
        return new File(filePath, items, unrecognizedItemTypes);
    }

    public File ReadFromStream(Stream dataStream, CancellationToken token)
    {
        var (items, unrecognizedItemTypes) = ReadFromStreamInfo(dataStream, token);
        return new File(string.Empty, items, unrecognizedItemTypes);
    }

    /// <summary>
    /// Hands each item to the callback instead of collecting them. Both readers get the same
    /// parsers, and the stream stays open.
    /// </summary>
    public static void IterateItemsWithParsers(Stream inputStream, CancellationToken token, ParserBase[] parsers,
        Action<ItemBase> enumerator)
    {
        if (inputStream == null)
            throw new ArgumentNullException(nameof(inputStream));

        var deserializerByVersion = Enumerable.ToDictionary(new IHIBCDeserializer[]
        {
            new HIBC00Deserializer(parsers),
            new HIBC01Deserializer(parsers)
        }, deserializer => deserializer.Version, deserializer => deserializer);
        token.ThrowIfCancellationRequested();
        using var reader = new BinaryReader(inputStream, new UTF8Encoding(), true);

        var version = new string(reader.ReadChars(6));
        if (!deserializerByVersion.TryGetValue(version, out var deserializer))
            throw new Exception("Unsupported version");

        deserializer.Iterate(reader, token, enumerator);
    }

    /// <summary>
    /// This reader is created without leaveOpen, so disposing it also closes dataStream, including
    /// a stream a caller passes to ReadFromStream.
    /// </summary>
    private (List<ItemBase> Items, string[] UnrecognizedItemTypes) ReadFromStreamInfo(Stream dataStream,
        CancellationToken token)
    {
        if (dataStream == null)
            throw new ArgumentNullException(nameof(dataStream));

        token.ThrowIfCancellationRequested();
        using var reader = new BinaryReader(dataStream);
        var version = new string(reader.ReadChars(6));

        if (!deserializerByVersion.TryGetValue(version, out var deserializer))
            throw new Exception("Unsupported version");

        // Tuple elements are evaluated left to right, so UnrecognizedItemTypes is read after
        // Deserialize has consumed the stream.
        return (deserializer.Deserialize(reader, token), deserializer.UnrecognizedItemTypes);
    }
}
