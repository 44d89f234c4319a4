using System;
using System.Collections;
using System.IO;
using System.Text;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;

internal sealed class RecordFlags : BiffRecord
{
    public ushort firstWord;
    public ushort secondWord;
    public ushort thirdWord;
    public ushort fourthWord;
    public BitArray flagBits;
    public bool isFirstBitSet;
    public bool isBit12Set;

    public RecordFlags(BiffRecord rr) : base(rr)
    {
    }

    public RecordFlags()
    {
        // A record built here rather than read gets type code 125.
        this.SetTypeCode(125);
    }

    public override void ReadBody()
    {
        using (var memoryStream = new MemoryStream(this.GetPayload()))
        using (var binaryReader = new BinaryReader(memoryStream))
        {
            this.firstWord = binaryReader.ReadUInt16();
            this.secondWord = binaryReader.ReadUInt16();
            this.thirdWord = binaryReader.ReadUInt16();
            this.fourthWord = binaryReader.ReadUInt16();
            // The two bytes after four 16-bit words give 16 flag bits, lowest bit of the first
            // byte as bit 0.
            this.flagBits = new BitArray(binaryReader.ReadBytes(2));
            this.isFirstBitSet = this.flagBits[0];
            this.isBit12Set = this.flagBits[12];
        }
    }
}
