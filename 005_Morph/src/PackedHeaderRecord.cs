/*
 * Record holding three 16-bit fields and a 32-bit flag word. New records get their type code from
 * the parameterless constructor, and ReadBody fills the fields from the payload.
 */
using System.IO;

internal sealed class PackedHeaderRecord : ExtendedRecord
{
    private uint packedFlags;

    public PackedHeaderRecord(BiffRecord record) : base(record)
    {
    }

    public PackedHeaderRecord()
    {
        SetTypeCode(0x027E);
    }

    public uint GetPackedFlags()
    {
        return packedFlags;
    }

    public void SetPackedFlags(uint value)
    {
        packedFlags = value;
    }

    /// <summary>
    /// Reads 10 bytes in order: index, flags and offset as unsigned 16-bit values, then the packed
    /// flags. A shorter payload throws at end of stream.
    /// </summary>
    public override void ReadBody()
    {
        using (MemoryStream stream = new MemoryStream(GetPayload()))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            SetIndex(reader.ReadUInt16());
            SetFlags(reader.ReadUInt16());
            SetOffset(reader.ReadUInt16());
            SetPackedFlags(reader.ReadUInt32());
        }
    }
}
