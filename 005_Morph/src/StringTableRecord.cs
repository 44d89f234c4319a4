/*
 * Parses a string table record: an int32 stored as version, an int32 stored as entryCount, then
 * that many strings with 16-bit lengths. The strings are read through SegmentedStringReader, which
 * can continue into the record's children. ReadBody runs the same parse without a cancellation
 * token.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

internal sealed class StringTableRecord : BiffRecord
{
    private int version;
    private int entryCount;
    private List<string> entries;

    public StringTableRecord(BiffRecord record) : base(record)
    {
        SetEntries(new List<string>());
    }

    public StringTableRecord()
    {
        SetTypeCode(252);
        SetEntries(new List<string>());
    }

    public int GetVersion()
    {
        return version;
    }

    public void SetVersion(int value)
    {
        version = value;
    }

    public int GetEntryCount()
    {
        return entryCount;
    }

    public void SetEntryCount(int value)
    {
        entryCount = value;
    }

    public List<string> GetEntries()
    {
        return entries;
    }

    public void SetEntries(List<string> value)
    {
        entries = value;
    }

    public override void ReadBody()
    {
        ParseCancellable(default(CancellationToken));
    }

    public void ParseCancellable(CancellationToken cancellationToken)
    {
        using (var stream = new MemoryStream(GetPayload()))
        using (var reader = new BinaryReader(stream))
        {
            SetVersion(reader.ReadInt32());
            SetEntryCount(reader.ReadInt32());
            var stringReader = new SegmentedStringReader(this, reader);
            // Strings are appended to the existing list, so parsing twice adds them again. A
            // cancel keeps the strings read so far, and a string read past the last segment is
            // added as null.
            for (int i = 0; i < GetEntryCount(); i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                GetEntries().Add(stringReader.ReadString(16));
            }
        }
    }
}
