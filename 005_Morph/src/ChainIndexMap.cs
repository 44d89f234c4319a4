using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Index of entries gathered from the header and from a chain of sectors.
/// </summary>
internal sealed partial class ChainIndexMap
{
    /// <summary>Associated file reader.</summary>
    private CompoundFileReader reader;

    /// <summary>Count of elements.</summary>
    private int count;

    /// <summary>
    /// Identifier of the first sector in the chain.
    /// </summary>
    private int firstSectorId;

    /// <summary>
    /// Maximum values per sector.
    /// </summary>
    private int entriesPerSector;

    /// <summary>Collected entries.</summary>
    private List<int> entries;

    /// <summary>
    /// Every sector holds sector size / 4 int entries, and the last is the next-sector link; e.g.
    /// 512 bytes gives 128 ints, 127 entries.
    /// </summary>
    public ChainIndexMap(CompoundFileReader reader)
    {
        this.reader = reader;
        count = reader.GetHeader().GetFatSectorCount();
        firstSectorId = reader.GetHeader().GetFirstDifatSector();
        entriesPerSector = reader.GetSectorSize() / 4 - 1;
        BuildIndex();
    }

    /// <summary>Collects the entries of the header and of all sectors in the chain.</summary>
    private void BuildIndex()
    {
        // Header entries come first, then sector entries in chain order, so an index counts across
        // both.
        entries = new List<int>(count);
        ReadHeaderEntries();
        HashSet<int> visitedSectors = new HashSet<int>();
        int sectorId;
        // The chain ends at -2; a sector id seen twice throws instead of looping forever.
        for (sectorId = reader.GetHeader().GetFirstDifatSector(); sectorId != -2; sectorId = ReadSector(sectorId))
        {
            if (!visitedSectors.Add(sectorId))
            {
                throw new InvalidDataException("The sector chain contains a cycle.");
            }
        }
    }

    /// <summary>Adds the entries held by the header.</summary>
    private void ReadHeaderEntries()
    {
        int[] array = reader.GetHeader().GetHeaderFatSectorIds();
        for (int i = 0; i < array.Length; i++)
        {
            entries.Add(array[i]);
        }
    }

    /// <summary>Adds the entries of a sector and returns the identifier of the next sector.</summary>
    private int ReadSector(int sectorId)
    {
        int[] array = reader.ReadSectorInts(sectorId);
        // The last int is the next-sector link, not an entry.
        for (int i = 0; i < array.Length - 1; i++)
        {
            entries.Add(array[i]);
        }
        return array[array.Length - 1];
    }

    public int GetIndex(int index)
    {
        // Checks against the count from the header, not the size of the collected list; a negative
        // index throws from the list instead.
        if (index >= count)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523372272));
        }
        return entries[index];
    }
}
