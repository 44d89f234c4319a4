/*
 * Reads one record of type TRecord, for a fixed record type, from a binary reader: it creates an
 * empty instance and lets the record fill itself.
 */
using SpssLib.FileParser;
using SpssLib.FileParser.Records;

using System.Runtime.CompilerServices;

internal sealed class RecordReader<TRecord> : IRecordParser where TRecord : ParsedRecord
{
    private readonly RecordType recordType;

    public RecordReader(RecordType recordType)
    {
        this.recordType = recordType;
    }

    [SpecialName]
    public RecordType GetRecordType()
    {
        return recordType;
    }

    public ParsedRecord ReadRecord(DualBinaryReader reader)
    {
        TRecord record = CreateRecord();
        record.FillRecord(reader);
        return record;
    }

    private TRecord CreateRecord()
    {
        // GetUninitializedObject skips every constructor and field initializer, so all fields
        // start at their defaults. FillRecord must therefore set any state the record needs.
        return (TRecord)RuntimeHelpers.GetUninitializedObject(typeof(TRecord));
    }
}
