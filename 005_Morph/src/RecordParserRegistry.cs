/*
 * Maps each SPSS record type to the parser that reads it. The constructor builds one parser per
 * supported type and indexes them by the type each parser reports. This includes a single
 * info-record parser that picks a record class by numeric subtype. GetParser then looks up a
 * parser and rejects any type that was not registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;

internal sealed class RecordParserRegistry
{
    private readonly Dictionary<RecordType, IRecordParser> _parsers;

    internal RecordParserRegistry()
    {
        IRecordParser[] parsers = new IRecordParser[]
        {
            new RecordReader<HeaderRecord>(RecordType.HeaderRecord),
            new RecordReader<EbcdicHeaderUnsupportedRecord>(RecordType.EbcdicHeaderRecord),
            new RecordReader<VariableRecord>(RecordType.VariableRecord),
            new RecordReader<ValueLabelRecord>(RecordType.ValueLabelRecord),
            new RecordReader<DocumentRecord>(RecordType.DocumentRecord),
            new InfoRecordReader(new List<KeyValuePair<int, Type>>
            {
                InfoRecordEntry<MachineIntegerInfoRecord>(3),
                InfoRecordEntry<MachineFloatingPointInfoRecord>(4),
                InfoRecordEntry<VariableDisplayParameterRecord>(11),
                InfoRecordEntry<LongVariableNamesRecord>(13),
                InfoRecordEntry<VeryLongStringRecord>(14),
                InfoRecordEntry<CharacterEncodingRecord>(20)
            }.ToDictionary(entry => entry.Key, entry => entry.Value)),
            new RecordReader<EndRecord>(RecordType.End)
        };

        // ToDictionary throws on a repeated key, so every parser must report a distinct record
        // type. The inner subtype map has the same rule for subtypes.
        _parsers = parsers.ToDictionary(parser => parser.GetRecordType(), parser => parser);
    }

    /// <summary>
    /// Pairs a subtype number with a record class; the constraint restricts entries to info record
    /// types.
    /// </summary>
    private KeyValuePair<int, Type> InfoRecordEntry<TRecord>(int subType) where TRecord : BaseInfoRecord
    {
        return new KeyValuePair<int, Type>(subType, typeof(TRecord));
    }

    internal IRecordParser GetParser(RecordType recordType)
    {
        if (_parsers.TryGetValue(recordType, out IRecordParser parser))
        {
            return parser;
        }

        // An unregistered record type is treated as a malformed file rather than returning null.
        throw new SpssFileFormatException();
    }
}
