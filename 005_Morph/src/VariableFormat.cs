/*
 * Extended record whose payload gives three 16-bit fields and two single-byte fields, code and
 * kind, and whose value depends on kind.
 */
using System.IO;

internal sealed class VariableFormat : ExtendedRecord
{
    private byte code;

    private byte kind;

    public VariableFormat(BiffRecord a) : base(a)
    {
    }

    public VariableFormat()
    {
        this.SetTypeCode(517);
    }

    public byte GetCode()
    {
        return this.code;
    }

    public void SetCode(byte value)
    {
        this.code = value;
    }

    public byte GetKind()
    {
        return this.kind;
    }

    public void SetKind(byte value)
    {
        this.kind = value;
    }

    public override void ReadBody()
    {
        // Fields are read in order, little-endian, so the payload needs at least eight bytes or
        // the reader throws.
        using (var memoryStream = new MemoryStream(this.GetPayload()))
        using (var binaryReader = new BinaryReader(memoryStream))
        {
            this.SetIndex(binaryReader.ReadUInt16());
            this.SetFlags(binaryReader.ReadUInt16());
            this.SetOffset(binaryReader.ReadUInt16());
            this.SetCode(binaryReader.ReadByte());
            this.SetKind(binaryReader.ReadByte());
        }
    }

    public object GetValue()
    {
        // Kind 0 gives a bool, true only for code 1; any other kind indexes ErrorCodeEntry.Entries
        // by code.
        return this.IsKindZero() ? this.GetCode() == 1 : ErrorCodeEntry.Entries[this.GetCode()];
    }

    public bool IsKindOne()
    {
        return this.GetKind() == 1;
    }

    public bool IsKindZero()
    {
        return this.GetKind() == 0;
    }
}
