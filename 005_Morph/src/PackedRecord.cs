/*
 * Reads a record body from its payload into fixed header fields, a 64-bit row id, a kind, 32-bit
 * flags and the leftover bytes, and turns the row id back into a typed value. UnpackValue reads
 * only the row id and the reference record, so ReadBody or the setters must fill them first.
 */
using System;
using System.IO;

internal sealed class PackedRecord : ExtendedRecord
{
    private ulong rowId;
    private ushort kind;
    private uint flags;
    private byte[] payload;
    private CodeRecord referenceValue;

    public PackedRecord(BiffRecord record) : base(record)
    {
    }

    public PackedRecord()
    {
        SetTypeCode(6);
    }

    public ulong GetRowId()
    {
        return rowId;
    }

    public void SetRowId(ulong value)
    {
        rowId = value;
    }

    public ushort GetKind()
    {
        return kind;
    }

    public void SetKind(ushort value)
    {
        kind = value;
    }

    public uint GetFlags2()
    {
        return flags;
    }

    public void SetFlags(uint value)
    {
        flags = value;
    }

    public byte[] GetRemainingBytes()
    {
        return payload;
    }

    public void SetRemainingBytes(byte[] value)
    {
        payload = value;
    }

    public CodeRecord GetReferenceValue()
    {
        return referenceValue;
    }

    public void SetReferenceValue(CodeRecord value)
    {
        referenceValue = value;
    }

    public override void ReadBody()
    {
        using (var stream = new MemoryStream(GetPayload()))
        using (var reader = new BinaryReader(stream))
        {
            SetIndex(reader.ReadUInt16());
            // The base qualifier is required here: without it, C# overload resolution would pick
            // this class's SetFlags, because a ushort converts implicitly to uint.
            base.SetFlags(reader.ReadUInt16());
            SetOffset(reader.ReadUInt16());
            SetRowId(reader.ReadUInt64());
            SetKind(reader.ReadUInt16());
            SetFlags(reader.ReadUInt32());
            // The fixed fields take 2+2+2+8+2+4 = 20 bytes, and whatever follows them, possibly
            // nothing, is kept as the remaining bytes.
            SetRemainingBytes(reader.ReadBytes((int)(stream.Length - stream.Position)));
        }
    }

    /// <summary>
    /// Decodes the stored value: a marked value holds text, a boolean, an error entry or
    /// an empty string; anything else is a double.
    /// </summary>
    public object UnpackValue()
    {
        byte[] bytes = BitConverter.GetBytes(GetRowId());

        // A value counts as marked when the two highest bytes of the row id are both 255, which
        // are bytes 6 and 7 in little-endian BitConverter output. For example, 0xFFFF000000000101
        // gives bytes[0] = 1 and bytes[2] = 0, so it decodes as false.
        if (bytes[6] == 255 && bytes[7] == 255)
        {
            switch (bytes[0])
            {
                case 0:
                    if (GetReferenceValue() != null)
                        return GetReferenceValue().GetCode();
                    // With no reference record, code 0 falls through to the double conversion
                    // below, and so do unlisted codes.
                    break;
                case 1:
                    return Convert.ToBoolean(bytes[2]);
                case 2:
                    return ErrorCodeEntry.Entries[bytes[2]];
                case 3:
                    return string.Empty;
            }
        }

        return BitConverter.ToDouble(bytes, 0);
    }
}
