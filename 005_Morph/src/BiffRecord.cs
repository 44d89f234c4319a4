/*
 * Reads records from a stream as a 16-bit type code, a 16-bit size and that many payload bytes,
 * then picks a subclass by type code. Each subclass is built from the generic header record
 * through the copy constructor and parses its own payload in an override of ReadBody, which
 * ParseRecord itself does not call. Static helpers turn packed 32-bit numbers into numeric values.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal class BiffRecord
{
    private ushort _typeCode;

    private ushort _size;

    private byte[] _payload;

    private List<BiffRecord> _children;

    public BiffRecord()
    {
        SetChildren(new List<BiffRecord>());
    }

    /// <summary>
    /// Copies references, not contents: the new record shares the payload array and the children
    /// list with the source, so a change through either is seen by both.
    /// </summary>
    public BiffRecord(BiffRecord other)
    {
        SetTypeCode(other.GetTypeCode());
        SetSize(other.GetSize());
        SetPayload(other.GetPayload());
        SetChildren(other.GetChildren());
    }

    public ushort GetTypeCode()
    {
        return this._typeCode;
    }

    public void SetTypeCode(ushort typeCode)
    {
        this._typeCode = typeCode;
    }

    public ushort GetSize()
    {
        return this._size;
    }

    public void SetSize(ushort size)
    {
        this._size = size;
    }

    public byte[] GetPayload()
    {
        return this._payload;
    }

    public void SetPayload(byte[] payload)
    {
        this._payload = payload;
    }

    public List<BiffRecord> GetChildren()
    {
        return this._children;
    }

    public void SetChildren(List<BiffRecord> children)
    {
        this._children = children;
    }

    /// <summary>
    /// Does nothing in the base class; subclasses override it to parse GetPayload into their own
    /// fields.
    /// </summary>
    public virtual void ReadBody()
    {
    }

    public string ReadString(BinaryReader binaryReader, int length)
    {
        SegmentedStringReader stringReader = new SegmentedStringReader(this, binaryReader);
        return stringReader.ReadString(length);
    }

    /// <summary>
    /// BinaryReader reads little-endian and is not disposed here, so the caller's stream stays
    /// open. If the stream ends early, ReadBytes returns fewer bytes than the size says.
    /// </summary>
    public static BiffRecord ReadHeader(Stream stream)
    {
        BinaryReader binaryReader = new BinaryReader(stream);
        BiffRecord record = new BiffRecord();
        record.SetTypeCode(binaryReader.ReadUInt16());
        record.SetSize(binaryReader.ReadUInt16());
        record.SetPayload(binaryReader.ReadBytes(record.GetSize()));
        return record;
    }

    /// <summary>
    /// Bit 0 asks for division by 100 and bit 1 selects the integer form, so the result is boxed as
    /// a double, an int or a decimal. Example: 403 has both bits set, so (403 &amp; -4) &gt;&gt; 2
    /// = 100, which is returned as 1m.
    /// </summary>
    public static object DecodeRkValue(uint rkValue)
    {
        bool divideBy100 = (rkValue & 1u) == 1u;
        if ((rkValue & 2u) == 0u)
        {
            // Float form: the value with its two flag bits cleared becomes the high 32 bits of a
            // double, and the low 32 bits are zero.
            double floatValue = BitsToDouble((ulong)(rkValue & 0xFFFFFFFCu) << 32);
            if (divideBy100)
            {
                floatValue /= 100d;
            }
            return floatValue;
        }

        int intValue = ((int)rkValue & -4) >> 2;
        if (divideBy100)
        {
            return intValue / 100m;
        }
        return intValue;
    }

    public static double BitsToDouble(ulong bits)
    {
        return BitConverter.ToDouble(BitConverter.GetBytes(bits), 0);
    }

    /// <summary>
    /// Unknown type codes fall through to the plain record with its raw payload.
    /// </summary>
    public static BiffRecord ParseRecord(Stream stream)
    {
        BiffRecord record = ReadHeader(stream);
        switch (record.GetTypeCode())
        {
            case 2057:
                return new BofRecord(record);
            case 133:
                return new RecordHeader(record);
            case 189:
                return new BinaryIndexRecord(record);
            case 252:
                return new StringTableRecord(record);
            case 6:
                return new PackedRecord(record);
            case 34:
                return new ShortRecord(record);
            case 519:
                return new CodeRecord(record);
            case 517:
                return new VariableFormat(record);
            case 516:
                return new LabelRecord(record);
            case 253:
                return new PageHeaderReader(record);
            case 515:
                return new NumberRecord(record);
            case 638:
                return new PackedHeaderRecord(record);
            case 512:
                return new DimensionsRecord(record);
            case 24:
                return new DefinedName(record);
            case 23:
                return new ResourceEntryTable(record);
            case 430:
                return new FlagsRecord(record);
            case 125:
                return new RecordFlags(record);
            case 153:
                return new UShortRecord(record);
            case 85:
                return new DefaultColumnWidthRecord(record);
            default:
                return record;
        }
    }
}
