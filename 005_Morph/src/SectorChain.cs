/*
 * Walks compound-file sector chains through the FAT, read as 4-byte entries in FAT sectors found
 * via the DIFAT.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Follows sector chains of a compound file.
/// </summary>
internal sealed class SectorChain
{
    private CompoundFileReader reader;
    private int entriesPerSector;

    public SectorChain(CompoundFileReader reader)
    {
        this.reader = reader;
        this.entriesPerSector = reader.GetSectorSize() / 4;
    }

    public int GetNextSector(int sector)
    {
        if (sector < 0)
            throw new ArgumentOutOfRangeException(nameof(sector));

        // With 512-byte sectors there are 128 entries per FAT sector, so sector 300 is read from
        // FAT sector 2 at byte offset 176.
        var fatSectorIndex = sector / this.entriesPerSector;
        var offset = sector % this.entriesPerSector;
        var fatSector = this.reader.GetDifat().GetFatSector(fatSectorIndex);
        return this.reader.ReadIntAt(fatSector, offset * 4);
    }

    public List<int> GetChain(int startSector)
    {
        var chain = new List<int>();
        var visited = new HashSet<int>();
        // A next value of -2 ends the chain; the visited set makes a looping chain throw instead
        // of running forever.
        for (var sector = startSector; sector != -2; sector = this.GetNextSector(sector))
        {
            if (!visited.Add(sector))
                throw new InvalidDataException("Sector chain refers to a sector more than once.");

            chain.Add(sector);
        }

        return chain;
    }
}
