using System;

/// <summary>
/// Immutable pair of an index and a count; only the index is checked, and a negative one throws,
/// while the count is stored as given.
/// </summary>
internal sealed class IndexCount
{
    public readonly int Index;
    public readonly int Count;

    public IndexCount(int index,
        int count)
    {
        if (index < 0)
        {
            throw new ArgumentException("Heartbeat row count cannot be negative");
        }
        Index = index;
        Count = count;
    }
}
