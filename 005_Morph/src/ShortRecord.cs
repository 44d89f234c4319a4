/// <summary>
/// Holds one signed 16-bit value. A new instance gets type code 34, while the copy constructor
/// takes its data from another record. ReadBody fills the value from the first two payload bytes,
/// which BinaryReader reads little-endian, and ignores any further bytes.
/// </summary>
internal sealed class ShortRecord : BiffRecord
{
    private short value;

    public ShortRecord(BiffRecord record) : base(record) { }

    public ShortRecord()
    { SetTypeCode(34); }


    public short GetValue()
    { return value; }

    public void SetValue(short newValue)
    { value = newValue; }

    public override void ReadBody()
    {
        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(GetPayload()))
        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(memoryStream))
            SetValue(reader.ReadInt16());
    }
}
