/*
 * Parses a binary record payload into a name's flag bits, its text and a block of trailing bytes,
 * then decodes those trailing bytes as a sheet index plus either a cell area or a single cell.
 * ReadBody must run before the getters or ParseReference, because the fields stay at their
 * defaults until it fills them. ParseReference only works on names that ReadBody marked as simple
 * and whose trailing block has one of two exact lengths.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

internal sealed class DefinedName : BiffRecord
{
    /// <summary>
    /// Number of characters in the text, not bytes, so a name holds at most 255 characters.
    /// </summary>
    private byte charCount;
    private string text;
    private BitArray flags;
    private bool isSimple;
    /// <summary>
    /// Trailing bytes whose length comes from the 16-bit field at payload offset 4; they stay null
    /// when that length is 0.
    /// </summary>
    private byte[] extra;

    public DefinedName(BiffRecord data) : base(data) { }

    public DefinedName()
    {
        SetTypeCode(24);
    }

    public byte GetCharCount()
    { return charCount; }

    private void SetCharCount(byte value)
    { charCount = value; }

    public string GetText()
    { return text; }

    private void SetText(string value)
    { text = value; }

    public BitArray GetFlags()
    { return flags; }

    private void SetFlags(BitArray value)
    { flags = value; }

    public bool GetIsSimple()
    { return isSimple; }

    private void SetIsSimple(bool value)
    { isSimple = value; }

    public byte[] GetExtra()
    { return extra; }

    private void SetExtra(byte[] value)
    { extra = value; }

    public override void ReadBody()
    {
        using (MemoryStream input = new MemoryStream(GetPayload()))
        using (BinaryReader binaryReader = new BinaryReader(input))
        {
            SetFlags(new BitArray(binaryReader.ReadBytes(2)));
            // A name counts as simple only when flag bits 0, 3 and 5 are all clear, and
            // ParseReference returns null for any other name.
            SetIsSimple(!GetFlags()[0] && !GetFlags()[3] && !GetFlags()[5]);
            binaryReader.ReadByte();
            SetCharCount(binaryReader.ReadByte());
            ushort extraLength = binaryReader.ReadUInt16();
            binaryReader.ReadUInt16();
            binaryReader.ReadUInt16();
            // Ten bytes have been read by this point, so the jump to offset 14 skips bytes 10 to
            // 13 without reading them.
            binaryReader.BaseStream.Position = 14L;
            BitArray bitArray = new BitArray(binaryReader.ReadBytes(1));
            // Bit 0 of the option byte selects two bytes per character as UTF-16LE, and otherwise
            // one byte per character in code page 28591; for example, charCount 5 reads 10 bytes
            // or 5 bytes.
            if (bitArray[0])
            {
                SetText(Encoding.Unicode.GetString(binaryReader.ReadBytes(GetCharCount() * 2)));
            }
            else
            {
                SetText(Encoding.GetEncoding(28591).GetString(binaryReader.ReadBytes(GetCharCount())));
            }

            if (extraLength > 0)
            {
                SetExtra(binaryReader.ReadBytes(extraLength));
            }
        }
    }

    public Tuple<PositionRange, ushort> ParseReference()
    {
        // Returns null rather than throwing for names that aren't simple or that have no trailing
        // bytes.
        if (!GetIsSimple() || GetExtra() == null)
        {
            return null;
        }

        if (GetExtra().Length != 11 && GetExtra().Length != 7)
        {
            return null;
        }

        using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(GetExtra())))
        {
            byte token = binaryReader.ReadByte();
            // For token 59 the 11 bytes are the token, a 16-bit sheet index, 16-bit first and last
            // rows, then a first-column byte, a skipped byte, a last-column byte and a skipped
            // byte (1+2+2+2+1+1+1+1).
            if (token == 59)
            {
                ushort sheetIndex = binaryReader.ReadUInt16();
                ushort firstRow = binaryReader.ReadUInt16();
                ushort lastRow = binaryReader.ReadUInt16();
                byte firstColumn = binaryReader.ReadByte();
                binaryReader.ReadByte();
                byte lastColumn = binaryReader.ReadByte();
                binaryReader.ReadByte();
                return new Tuple<PositionRange, ushort>(new PositionRange(firstColumn, firstRow, lastColumn, lastRow), sheetIndex);
            }

            // For token 58 the 7 bytes are the token, the sheet index, one 16-bit row, a column
            // byte and a skipped byte, giving a one-cell range whose start and end are the same
            // cell.
            if (token == 58)
            {
                ushort cellSheetIndex = binaryReader.ReadUInt16();
                ushort row = binaryReader.ReadUInt16();
                byte column = binaryReader.ReadByte();
                binaryReader.ReadByte();
                return new Tuple<PositionRange, ushort>(new PositionRange(column, row, column, row), cellSheetIndex);
            }
        }

        // Any other first byte gives null.
        return null;
    }
}
