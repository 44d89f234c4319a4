/// <summary>
/// The compound file header fields under the names its readers use. The header is read in file
/// order: after the first directory sector (ThirdLength) come the transaction signature, the mini
/// stream cutoff (FourthOffset), the first mini FAT sector (FourthLength), the mini FAT sector count
/// (FifthOffset), the first DIFAT sector (FifthLength), the DIFAT sector count (SixthValue) and the
/// first 109 FAT sector ids (IndexTable); the FAT sector count (ThirdOffset) stands before them.
/// </summary>
internal sealed partial class BinaryRecord
{
    /// <summary>The number of FAT sectors.</summary>
    public int GetFatSectorCount() { return GetThirdOffset(); }

    /// <summary>The first DIFAT sector (-2 when the header holds all FAT sector ids).</summary>
    public int GetFirstDifatSector() { return GetFifthLength(); }

    /// <summary>The FAT sector ids held by the header.</summary>
    public int[] GetHeaderFatSectorIds() { return GetIndexTable(); }

    /// <summary>The first sector of the mini FAT.</summary>
    public int GetStartSector() { return GetFourthLength(); }
}
