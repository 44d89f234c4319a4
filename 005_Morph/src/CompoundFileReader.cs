/*
 * Reads a sector-based container file. The constructor first parses the 512-byte header and checks
 * both sector sizes. It then creates the allocation table objects, verifies the signature and
 * loads the directory tree. After that, streams are read by entry or by name. Big sectors are read
 * straight from the file at 512 plus sector size times sector number. Small sectors are read from
 * an in-memory copy of the root entry's stream. Chains of sector numbers come from the objects
 * returned by GetFat and GetMiniFat, so both must be set before any chain is followed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Morph.DataDrivers.Util;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Threading;
using System.Runtime.InteropServices;

internal sealed class CompoundFileReader : IDisposable
{
    /// <summary>
    /// ReadStream reads an entry as a stream only when its object type equals this; entries of any
    /// other type yield null.
    /// </summary>
    private const byte StreamObjectType = 2;

    private BinaryRecord Header;
    private int BBDepotBlockSize;
    private int SBDepotBlockSize;
    /// <summary>
    /// Whole sectors after the 512-byte header, e.g. a 4608-byte file with 512-byte sectors gives
    /// (4608 - 512) / 512 = 8.
    /// </summary>
    private int DirEntries;
    private ChainIndexMap Difat;
    private SectorChain BBDepot;
    private IndexChain SBDepot;
    /// <summary>
    /// In-memory copy of the root entry's stream; getSBBlockFromIndex seeks inside it at mini
    /// sector size times sector number.
    /// </summary>
    private MemoryStream dataStream;
    /// <summary>
    /// Holds the directory chain's bytes while the directory tree is parsed.
    /// </summary>
    private MemoryStream memoryStream;
    /// <summary>
    /// Directory entries keyed by their index in the directory stream; index 0 is the root, and an
    /// index already present is never loaded twice.
    /// </summary>
    private Dictionary<int, CompoundFileDirectoryEntry> RawDir;
    private Stream DataStream;
    private BinaryReader DataReader;

    public CompoundFileReader(string filepath)
    {
        // A failure to open the file is wrapped in OpenFileException. Later failures reach the
        // catch below, which releases every stream opened so far and rethrows.
        try
        {
            DataStream = FileSystemUtil.OpenFileForImport(filepath);
        }
        catch (Exception exc)
        {
            throw new OpenFileException(exc);
        }
        try
        {
        DataReader = new BinaryReader(DataStream);
        SetHeader(LoadHeader(DataReader));
        int sectorShift = GetHeader().GetSecondWidth();
        int miniSectorShift = GetHeader().GetSecondHeight();
        // The sector shift must be 9 to 12 (512 to 4096-byte sectors), and the mini shift may be
        // no larger, so a mini sector never exceeds a sector; e.g. shifts 9 and 6 give 512 and 64
        // bytes.
        if (sectorShift < 9 || sectorShift > 12 || miniSectorShift > sectorShift)
        {
            throw new Exception("Invalid sector size");
        }
        SetSectorSize(1 << sectorShift);
        SetMiniSectorSize(1 << miniSectorShift);
        // number of sectors after the header
        DirEntries = (DataStream.Length == 0) ? 0 :
            (int)(DataStream.Length - 512) / BBDepotBlockSize;
        // The tables are created only after both sizes are set. The FAT must exist before
        // LoadExcel, because loading the directory walks its chains.
        SetDifat(new ChainIndexMap(this));
        SetFat(new SectorChain(this));
        SetMiniFat(new IndexChain(this));
        LoadExcel();
        }
        catch
        {
            // Null-conditional disposal covers failures that occur before the reader or the
            // in-memory streams exist.
            DataReader?.Dispose();
            DataStream.Dispose();
            memoryStream?.Dispose();
            dataStream?.Dispose();
            throw;
        }
    }

    public BinaryRecord GetHeader()
    {
        return Header;
    }

    public void SetHeader(BinaryRecord param)
    {
        Header = param;
    }

    public int GetSectorSize()
    {
        return BBDepotBlockSize;
    }

    public void SetSectorSize(int param)
    {
        BBDepotBlockSize = param;
    }

    public int GetMiniSectorSize()
    {
        return SBDepotBlockSize;
    }

    public void SetMiniSectorSize(int param)
    {
        SBDepotBlockSize = param;
    }

    public ChainIndexMap GetDifat()
    {
        return Difat;
    }

    public void SetDifat(ChainIndexMap param)
    {
        Difat = param;
    }

    public SectorChain GetFat()
    {
        return BBDepot;
    }

    public void SetFat(SectorChain param)
    {
        BBDepot = param;
    }

    public IndexChain GetMiniFat()
    {
        return SBDepot;
    }

    public void SetMiniFat(IndexChain param)
    {
        SBDepot = param;
    }

    /// <summary>
    /// Valid only after the constructor has loaded the directory and stored index 0.
    /// </summary>
    public CompoundFileDirectoryEntry GetRootEntry()
    {
        return RawDir[0];
    }

    public void Dispose()
    {
        DataStream.Dispose();
        DataReader.Dispose();
        memoryStream?.Dispose();
        dataStream?.Dispose();
    }

    /// <summary>
    /// Compares the first 8 header bytes with the fixed signature and the 2-byte field with the
    /// fixed byte-order mark. Either mismatch throws before any chain is followed; otherwise the
    /// directory is loaded.
    /// </summary>
    private void LoadExcel()
    {
        // expected header signature
        byte[] expectedHeader = {
            0xd0, 0xcf, 0x11, 0xe0, 0xa1, 0xb1, 0x1a, 0xe1
        };
        byte[] expectedByteOrder = { 0xfe, 0xff };
        if (!GetHeader().GetFirstBlock().SequenceEqual<byte>(expectedHeader))
        {
            throw new Exception("Invalid file signature");
        }
        if (!GetHeader().GetSecondBlock().SequenceEqual<byte>(expectedByteOrder))
        {
            throw new Exception("Invalid byte order");
        }
        LoadRawDirEntries();
    }

    /// <summary>
    /// Reads one 32-bit value inside a big sector, e.g. sector 2, offset 8 with 512-byte sectors
    /// reads at 512 + 1024 + 8 = 1544.
    /// </summary>
    public int ReadIntAt(int blockNum, int offset)
    {
        int blockOffset = GetBBOffsetFromSigOffset(blockNum);
        DataStream.Position = blockOffset + offset;
        return DataReader.ReadInt32();
    }

    /// <summary>
    /// Reads size consecutive little-endian 32-bit values from the reader's current position;
    /// BinaryReader throws if the stream ends first.
    /// </summary>
    public static int[] ReadInt32Array(BinaryReader reader, int size)
    {
        int[] blocks = new int[size];
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i] = reader.ReadInt32();
        }
        return blocks;
    }

    /// <summary>
    /// Reads the fields in file order: 76 bytes of fixed fields, then 109 four-byte sector numbers
    /// (436 bytes), for 512 bytes in all, which is why big sector 0 starts at byte 512.
    /// GetThirdLength is later used as the directory's first sector. GetFourthOffset is the size
    /// below which streams are read from small sectors.
    /// </summary>
    private static BinaryRecord LoadHeader(BinaryReader reader)
    {
        BinaryRecord header = new BinaryRecord();
        header.SetFirstBlock(reader.ReadBytes(8));
        header.SetBlockId(new Guid(reader.ReadBytes(16)));
        header.SetFirstWidth(reader.ReadUInt16());
        header.SetFirstHeight(reader.ReadUInt16());
        header.SetSecondBlock(reader.ReadBytes(2));
        header.SetSecondWidth(reader.ReadUInt16());
        header.SetSecondHeight(reader.ReadUInt16());
        header.SetThirdBlock(reader.ReadBytes(10));
        header.SetThirdOffset(reader.ReadInt32());
        header.SetThirdLength(reader.ReadInt32());
        header.SetFourthBlock(reader.ReadBytes(4));
        header.SetFourthOffset(reader.ReadInt32());
        header.SetFourthLength(reader.ReadInt32());
        header.SetFifthOffset(reader.ReadInt32());
        header.SetFifthLength(reader.ReadInt32());
        header.SetSixthValue(reader.ReadInt32());
        header.SetIndexTable(ReadInt32Array(reader, 109));
        return header;
    }

    /// <summary>
    /// Reads one 128-byte entry: 32 characters (64 bytes, given the Unicode reader), then 64 bytes
    /// of length, type, links, class id, flags, times, start sector and size. The reader must use
    /// Unicode and be positioned on an entry boundary.
    /// </summary>
    private static CompoundFileDirectoryEntry LoadDirEntryFromReader(BinaryReader reader)
    {
        CompoundFileDirectoryEntry dirEntry = new CompoundFileDirectoryEntry();
        dirEntry.SetNameChars(reader.ReadChars(32));
        dirEntry.SetNameLength(reader.ReadUInt16());
        dirEntry.SetObjectType(reader.ReadByte());
        dirEntry.SetColorFlag(reader.ReadByte());
        dirEntry.SetLeftSibling(reader.ReadInt32());
        dirEntry.SetRightSibling(reader.ReadInt32());
        dirEntry.SetChild(reader.ReadInt32());
        dirEntry.SetClassId(new Guid(reader.ReadBytes(16)));
        dirEntry.SetUserFlags(reader.ReadInt32());
        // Timestamps are Windows file times converted to local time; FromFileTime throws for
        // values outside its range.
        dirEntry.SetCreationTime(DateTime.FromFileTime(reader.ReadInt64()));
        dirEntry.SetModifiedTime(DateTime.FromFileTime(reader.ReadInt64()));
        dirEntry.SetStartSector(reader.ReadInt32());
        dirEntry.SetStreamSize(reader.ReadInt32());
        dirEntry.SetReserved(reader.ReadInt32());
        return dirEntry;
    }

    private void LoadRawDirEntries()
    {
        // The directory chain is read in whole sectors, so the stream may end in unused slots; the
        // root entry is read from offset 0.
        memoryStream = new MemoryStream(GetDataFromBBChainBlock(GetHeader().GetThirdLength()));
        using (BinaryReader dirReader = new BinaryReader(memoryStream, Encoding.Unicode))
        {
            RawDir = new Dictionary<int, CompoundFileDirectoryEntry>();
            CompoundFileDirectoryEntry dirEntry = LoadDirEntryFromReader(dirReader);
            dirEntry.SetOwner(this);
            dirEntry.SetIndex(0);
            RawDir.Add(0, dirEntry);

            // The root stream is loaded once and trimmed to its size before any small-sector read
            // needs it.
            dataStream = new MemoryStream(GetDataFromBBChainBlock(dirEntry.StartSector(), dirEntry.StreamSize(), CancellationToken.None));
            LoadChildRawDirEntries(dirReader, dirEntry.Child(), dirEntry);
        }
    }

    /// <summary>
    /// Walks the directory tree: each entry is added to the parent, its left and right siblings are
    /// attached to the same parent, and its child subtree is attached to itself. Index -1 ends a
    /// branch, and indices already loaded are skipped, so repeated or cyclic links load each entry
    /// at most once.
    /// </summary>
    private void LoadChildRawDirEntries(BinaryReader dirReader, int id, CompoundFileDirectoryEntry parent)
    {
        if (id != -1 && RawDir.ContainsKey(id) == false)
        {
            // E.g. a 512-byte directory holds entries 0 to 3; id 4 would need bytes 512 to 640 and
            // is rejected.
            if (id < 0 || (long)id * 128 + 128 > dirReader.BaseStream.Length)
            {
                throw new Exception("Invalid directory entry index");
            }
            dirReader.BaseStream.Position = (long)id * 128;
            CompoundFileDirectoryEntry dirEntry = LoadDirEntryFromReader(dirReader);
            dirEntry.SetOwner(this);
            dirEntry.SetIndex(id);
            RawDir[id] = dirEntry;
            parent.AddChild(dirEntry);
            LoadChildRawDirEntries(dirReader, dirEntry.LeftSibling(), parent);
            LoadChildRawDirEntries(dirReader, dirEntry.RightSibling(), parent);
            LoadChildRawDirEntries(dirReader, dirEntry.Child(), dirEntry);
        }
    }

    /// <summary>
    /// E.g. sector 3 with 4096-byte sectors starts at 512 + 12288 = 12800.
    /// </summary>
    private int GetBBOffsetFromSigOffset(int blockNum)
    {
        return 512 + GetSectorSize() * blockNum;
    }

    /// <summary>
    /// Small sectors are numbered from the start of the root stream, e.g. sector 5 of 64 bytes
    /// starts at 320.
    /// </summary>
    private int GetSBOffsetFromSigOffset(int blockNum)
    {
        return GetMiniSectorSize() * blockNum;
    }

    /// <summary>
    /// Returns one whole big sector as 32-bit values, e.g. 128 values for a 512-byte sector.
    /// </summary>
    internal int[] ReadSectorInts(int blockNum)
    {
        // get current offset from signature
        var offset = GetBBOffsetFromSigOffset(blockNum);
        DataReader.BaseStream.Position = offset;
        // jump to the offset and get the array
        return ReadInt32Array(DataReader, GetSectorSize() / 4);
    }

    /// <summary>
    /// Returns the bytes stored in the specified Big Block (BB).
    /// </summary>
    private byte[] getBBBlockFromIndex(int blockNum)
    {
        // get current offset from signature;
        var offset = GetBBOffsetFromSigOffset(blockNum);
        DataReader.BaseStream.Position = offset;
        // jump to the offset and get the array
        return DataReader.ReadBytes(GetSectorSize());
    }

    /// <summary>
    /// Returns the bytes stored in the specified Small Block (SB).
    /// </summary>
    private byte[] getSBBlockFromIndex(int blockNum)
    {
        // get current offset from signature;
        var offset = GetSBOffsetFromSigOffset(blockNum);
        dataStream.Seek(offset, SeekOrigin.Begin);
        // jump to the offset and get the array
        return DataDriversUtil.ReadStreamBytes(dataStream, GetMiniSectorSize());
    }

    /// <summary>
    /// Concatenates every sector of the chain without trimming, so the result is a whole multiple
    /// of the sector size; the directory is read this way.
    /// </summary>
    private byte[] GetDataFromBBChainBlock(int blockNum)
    {
        List<int> blocks = GetFat().GetChain(blockNum);
        List<byte> tmpBytes = new List<byte>();
        foreach (int chainBlock in blocks)
        {
            tmpBytes.AddRange(getBBBlockFromIndex(chainBlock));
        }
        return tmpBytes.ToArray();
    }

    /// <summary>
    /// Same as the overload above, but checks cancellation per sector and trims to len. E.g. a
    /// 3-sector chain of 512 bytes gives 1536 bytes, cut to 1200 when len is 1200. A chain shorter
    /// than len returns fewer bytes.
    /// </summary>
    private byte[] GetDataFromBBChainBlock(int blockNum, int len, CancellationToken cancellationToken)
    {
        List<int> blocks = GetFat().GetChain(blockNum);
        List<byte> tmpBytes = new List<byte>();
        foreach (int block in blocks)
        {
            cancellationToken.ThrowIfCancellationRequested();
            tmpBytes.AddRange(getBBBlockFromIndex(block));
        }
        if (tmpBytes.Count > len)
        {
            tmpBytes.RemoveRange(len, tmpBytes.Count - len);
        }
        return tmpBytes.ToArray();
    }

    /// <summary>
    /// Follows the FAT chain from blockNum and returns every sector's 32-bit values in chain order.
    /// </summary>
    internal List<int> ReadChainInts(int blockNum)
    {
        List<int> blocks = this.GetFat().GetChain(blockNum);
        List<int> tmpBytes = new List<int>();
        foreach (int chainBlock in blocks)
        {
            tmpBytes.AddRange(this.ReadSectorInts(chainBlock));
        }
        return tmpBytes;
    }

    /// <summary>
    /// Reads the bytes of the Small Block (SB) chain starting at the specified block.
    /// </summary>
    private byte[] GetDataFromSBChainBlock(int blockNum, int len, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        List<int> blocks = GetMiniFat().GetChain(blockNum);
        List<byte> tmpBytes = new List<byte>();
        foreach (int block in blocks)
        {
            cancellationToken.ThrowIfCancellationRequested();
            tmpBytes.AddRange(getSBBlockFromIndex(block));
        }
        // Whole mini sectors are read, so the tail is cut, e.g. 3 sectors of 64 bytes (192) become
        // 150 bytes for a 150-byte stream.
        if (tmpBytes.Count > len)
        {
            tmpBytes.RemoveRange(len, tmpBytes.Count - len);
        }
        return tmpBytes.ToArray();
    }

    /// <summary>
    /// Depth-first search by name: direct children are checked first, then each child's subtree in
    /// dictionary order. The first match wins, and null means no match anywhere below.
    /// </summary>
    public CompoundFileDirectoryEntry FindEntryByName(CompoundFileDirectoryEntry dirEntry, string searchName)
    {
        if (dirEntry.Children().ContainsKey(searchName))
        {
            return dirEntry.Children()[searchName];
        }
        else
        {
            foreach (var child in dirEntry.Children().Values)
            {
                var found = FindEntryByName(child, searchName);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    public byte[] ReadStreamByName(string name, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Searching from the root finds a name at any depth; the bytes come from the entry's
        // GetContent.
        CompoundFileDirectoryEntry dataEntry = FindEntryByName(GetRootEntry(), name);
        if (dataEntry != null)
        {
            return dataEntry.GetContent(cancellationToken);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Non-stream entries give null. Streams smaller than the header's cutoff come from small
    /// sectors, and the rest from big sectors; e.g. with a cutoff of 4096, a 100-byte stream uses
    /// the small chain and a 4096-byte one uses the big chain.
    /// </summary>
    public byte[] ReadStream(CompoundFileDirectoryEntry dirEntry, CancellationToken cancellationToken)
    {
        if (dirEntry.ObjectType() == StreamObjectType)
        {
            if (dirEntry.StreamSize() < GetHeader().GetFourthOffset())
            {
                return GetDataFromSBChainBlock(dirEntry.StartSector(), dirEntry.StreamSize(), cancellationToken);
            }
            else
            {
                return GetDataFromBBChainBlock(dirEntry.StartSector(), dirEntry.StreamSize(), cancellationToken);
            }
        }
        return null;
    }
}
