/// <summary>
/// The index read as the FAT sector list (DIFAT): entry n is the sector that holds the n-th part
/// of the FAT.
/// </summary>
internal sealed partial class ChainIndexMap
{
    public int GetFatSector(int index)
    {
        return GetIndex(index);
    }
}
