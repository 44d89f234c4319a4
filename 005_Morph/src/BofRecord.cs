/*
 * Holds the fields of a BIFF record whose payload starts with two 16-bit values and may carry four
 * more. A record wrapped from existing data is decoded by calling ReadBody, which reads the
 * payload little-endian through BinaryReader and fills the fields through the setters. A record
 * built from scratch only gets a type code, and its fields stay zero until they are set.
 */
using System.IO;

internal sealed class BofRecord : BiffRecord
{
    private ushort _version;
    private ushort _dataType;
    private ushort _buildId;
    private ushort _buildYear;
    private uint _historyFlags;
    private uint _lowestVersion;

    public BofRecord(BiffRecord record) : base(record)
    {
    }

    public BofRecord()
    {
        // Records created from scratch are stamped with type code 0x0809.
        SetTypeCode(0x0809);
    }

    public ushort GetVersion()
    {
        return _version;
    }

    public void SetVersion(ushort value)
    {
        _version = value;
    }

    public ushort GetDataType()
    {
        return _dataType;
    }

    public void SetDataType(ushort value)
    {
        _dataType = value;
    }

    public ushort GetBuildId()
    {
        return _buildId;
    }

    public void SetBuildId(ushort value)
    {
        _buildId = value;
    }

    public ushort GetBuildYear()
    {
        return _buildYear;
    }

    public void SetBuildYear(ushort value)
    {
        _buildYear = value;
    }

    public uint GetHistoryFlags()
    {
        return _historyFlags;
    }

    public void SetHistoryFlags(uint value)
    {
        _historyFlags = value;
    }

    public uint GetLowestVersion()
    {
        return _lowestVersion;
    }

    public void SetLowestVersion(uint value)
    {
        _lowestVersion = value;
    }

    public override void ReadBody()
    {
        using (MemoryStream stream = new MemoryStream(GetPayload()))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            SetVersion(reader.ReadUInt16());
            SetDataType(reader.ReadUInt16());
            // The four extra fields take 2+2+4+4 = 12 bytes after the first 4, so they are read
            // only when the size is exactly 16. For any other size they keep their previous
            // values, which are zero on a new instance.
            if (GetSize() == 16)
            {
                SetBuildId(reader.ReadUInt16());
                SetBuildYear(reader.ReadUInt16());
                SetHistoryFlags(reader.ReadUInt32());
                SetLowestVersion(reader.ReadUInt32());
            }
        }
    }
}
