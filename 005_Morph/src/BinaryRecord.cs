/*
 * Holds one binary record's decoded values as plain fields behind get/set method pairs: four byte
 * blocks, a Guid, two ushort width/height pairs, three int offset/length pairs, a standalone int
 * and an int index table. No method parses, validates or copies anything. Each setter stores its
 * argument as given. Each array getter returns the stored reference, so a caller that writes into
 * a returned array changes the record itself.
 */
using System;

internal sealed partial class BinaryRecord
{
    /// <summary>
    /// firstBlock goes with firstWidth and firstHeight, but the class keeps no link between the
    /// array's length and those ushort values, each of which can range from 0 to 65535.
    /// </summary>
    private byte[] firstBlock;
    private Guid blockId;
    private ushort firstWidth;
    private ushort firstHeight;
    private byte[] secondBlock;
    private ushort secondWidth;
    private ushort secondHeight;
    /// <summary>
    /// thirdOffset and thirdLength, like fourthOffset and fourthLength, are stored apart from their
    /// block, so nothing here ensures that offset plus length stays inside the array.
    /// </summary>
    private byte[] thirdBlock;
    private int thirdOffset;
    private int thirdLength;
    private byte[] fourthBlock;
    private int fourthOffset;
    private int fourthLength;
    /// <summary>
    /// The fifth offset/length pair has no byte array of its own in this class.
    /// </summary>
    private int fifthOffset;
    private int fifthLength;
    private int sixthValue;
    private int[] indexTable;

    public byte[] GetFirstBlock() { return firstBlock; }
    public void SetFirstBlock(byte[] value) { firstBlock = value; }

    public Guid GetBlockId() { return blockId; }
    public void SetBlockId(Guid value) { blockId = value; }

    public ushort GetFirstWidth() { return firstWidth; }
    public void SetFirstWidth(ushort value) { firstWidth = value; }

    public ushort GetFirstHeight() { return firstHeight; }
    public void SetFirstHeight(ushort value) { firstHeight = value; }

    public byte[] GetSecondBlock() { return secondBlock; }
    public void SetSecondBlock(byte[] value) { secondBlock = value; }

    public ushort GetSecondWidth() { return secondWidth; }
    public void SetSecondWidth(ushort value) { secondWidth = value; }

    public ushort GetSecondHeight() { return secondHeight; }
    public void SetSecondHeight(ushort value) { secondHeight = value; }

    public byte[] GetThirdBlock() { return thirdBlock; }
    public void SetThirdBlock(byte[] value) { thirdBlock = value; }

    public int GetThirdOffset() { return thirdOffset; }
    public void SetThirdOffset(int value) { thirdOffset = value; }

    public int GetThirdLength() { return thirdLength; }
    public void SetThirdLength(int value) { thirdLength = value; }

    public byte[] GetFourthBlock() { return fourthBlock; }
    public void SetFourthBlock(byte[] value) { fourthBlock = value; }

    public int GetFourthOffset() { return fourthOffset; }
    public void SetFourthOffset(int value) { fourthOffset = value; }

    public int GetFourthLength() { return fourthLength; }
    public void SetFourthLength(int value) { fourthLength = value; }

    public int GetFifthOffset() { return fifthOffset; }
    public void SetFifthOffset(int value) { fifthOffset = value; }

    public int GetFifthLength() { return fifthLength; }
    public void SetFifthLength(int value) { fifthLength = value; }

    public int GetSixthValue() { return sixthValue; }
    public void SetSixthValue(int value) { sixthValue = value; }

    public int[] GetIndexTable() { return indexTable; }
    public void SetIndexTable(int[] value) { indexTable = value; }
}
