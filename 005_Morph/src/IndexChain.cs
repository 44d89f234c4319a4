using System;
using System.Collections.Generic;

/// <summary>
/// Follows index links loaded from the reader's start sector. -2 ends a chain, and indexes past the
/// loaded map also read as -2.
/// </summary>
internal sealed class IndexChain
{
    private CompoundFileReader _reader;
    private List<int> _parentsMap;

    public IndexChain(CompoundFileReader reader)
    {
        _reader = reader;
        _parentsMap = reader.ReadChainInts(reader.GetHeader().GetStartSector());
        // trim trailing -1s
        while (_parentsMap.Count > 0 && _parentsMap[_parentsMap.Count - 1] == -1)
        {
            _parentsMap.RemoveAt(_parentsMap.Count - 1);
        }
    }

    public int NextIndex(int nodeIndex)
    {
        return nodeIndex < _parentsMap.Count ? _parentsMap[nodeIndex] : -2;
    }

    public List<int> GetChain(int nodeIndex)
    {
        var res = new List<int>();
        int curr = nodeIndex;
        // The walk never checks for cycles, so a looped map would not end.
        while (curr != -2)
        {
            res.Add(curr);
            curr = NextIndex(curr);
        }
        return res;
    }
}
