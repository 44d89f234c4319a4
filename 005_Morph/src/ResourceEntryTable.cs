/*
 * Reads a record body made of a ushort entry count followed by that many entries of three ushorts
 * each, and fills an array of ResourceEntry values from it.
 */
using System.IO;

internal sealed class ResourceEntryTable : BiffRecord
{
    private ushort entryCount;
    private ResourceEntry[] entries;

    public ResourceEntryTable(BiffRecord record) : base(record)
    {
    }

    public ResourceEntryTable()
    {
        // A newly built table gets type code 23, while the copy constructor keeps whatever the
        // given record carries.
        SetTypeCode(23);
    }

    public ushort GetEntryCount()
    {
        return entryCount;
    }

    private void SetEntryCount(ushort value)
    {
        entryCount = value;
    }

    public ResourceEntry[] GetEntries()
    {
        return entries;
    }

    private void SetEntries(ResourceEntry[] value)
    {
        entries = value;
    }

    public override void ReadBody()
    {
        // BinaryReader reads little-endian, and a count of 2 needs 2 + 2 × 6 = 14 payload bytes. A
        // shorter payload ends in an EndOfStreamException.
        using (var stream = new MemoryStream(GetPayload()))
        using (var reader = new BinaryReader(stream))
        {
            SetEntryCount(reader.ReadUInt16());
            SetEntries(new ResourceEntry[GetEntryCount()]);
            for (int i = 0; i < GetEntryCount(); i++)
            {
                var entry = default(ResourceEntry);
                entry.Major = reader.ReadUInt16();
                entry.Minor = reader.ReadUInt16();
                entry.Build = reader.ReadUInt16();
                GetEntries()[i] = entry;
            }
        }
    }
}
