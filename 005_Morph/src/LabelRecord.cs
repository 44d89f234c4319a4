/*
 * Wraps a record whose payload is three 16-bit values followed by a string; ReadBody decodes them
 * in order into index, flags, offset and Label.
 */
#pragma warning disable CS0162, CS0219, CS0414, CS1998
internal sealed class LabelRecord : ExtendedRecord
{
    public LabelRecord(BiffRecord record) : base(record)
    {
        return;
    }
    public LabelRecord()
    {
        // The parameterless form sets a fixed type code rather than taking one from an existing
        // record.
        SetTypeCode(516);
        return;
    }
    public override void ReadBody()
    {
        System.IO.MemoryStream stream = new System.IO.MemoryStream(GetPayload());
        try
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            try
            {
                // Field order matters: each ReadUInt16 consumes two bytes, so the label string is
                // read starting six bytes into the payload.
                SetIndex(reader.ReadUInt16());
                SetFlags(reader.ReadUInt16());
                SetOffset(reader.ReadUInt16());
                Label = ReadString(reader, 16);
            }
            finally
            {
                reader.Dispose();
            }
        }
        finally
        {
            stream.Dispose();
        }
        return;
    }
    public string Label;
}
