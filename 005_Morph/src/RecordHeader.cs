/*
 * Parses the header record's payload into its fields. The getters return defaults until ReadBody
 * runs, and the setters are private, so only ReadBody fills them.
 */
using System.IO;

/// <summary>
/// Header record with type code 133 whose body is a 4-byte stream offset, a kind byte, a status byte and
/// then a string.
/// </summary>
internal sealed class RecordHeader : BiffRecord
{
    private uint streamOffset;
    private byte kind;
    private byte status;
    private string label;

    public RecordHeader(BiffRecord record) : base(record)
    {
    }

    public RecordHeader()
    {
        SetTypeCode(133);
    }

    public uint GetStreamOffset()
    {
        return streamOffset;
    }

    private void SetStreamOffset(uint value)
    {
        streamOffset = value;
    }

    public byte GetKind()
    {
        return kind;
    }

    private void SetKind(byte value)
    {
        kind = value;
    }

    public byte GetStatus()
    {
        return status;
    }

    private void SetStatus(byte value)
    {
        status = value;
    }

    public string GetLabel()
    {
        return label;
    }

    private void SetLabel(string value)
    {
        label = value;
    }

    public override void ReadBody()
    {
        // BinaryReader reads the offset little-endian. A payload shorter than the six fixed bytes
        // before the label throws EndOfStreamException.
        using (var stream = new MemoryStream(GetPayload()))
        using (var reader = new BinaryReader(stream))
        {
            SetStreamOffset(reader.ReadUInt32());
            SetKind(reader.ReadByte());
            SetStatus(reader.ReadByte());
            SetLabel(ReadString(reader, 8));
        }
    }

    public bool IsReady()
    {
        // Ready means the status byte is 0, and any other value counts as not ready.
        return GetStatus() == 0;
    }
}
