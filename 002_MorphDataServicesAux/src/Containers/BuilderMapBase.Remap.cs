namespace Morph.DataServices.Aux.Containers;

public abstract partial class BuilderMapBase<TKey, TValue, TEntry, TOps>
{
    /// <summary>
    /// Relinks the entries, which keep their indexes, into the new bucket array; _fastModMultiplier
    /// must already be the one for the new length.
    /// </summary>
    protected void RemapBuckets(TEntry[] newEntries, int[] newBuckets)
    {
        uint newCap = (uint)newBuckets.Length;
        for (int i = 0; i < _entryCount; i++)
        {
            ref TEntry entry = ref newEntries[i];
            uint bucket = HashHelpers.FastMod(TOps.Hash(ref entry), newCap, _fastModMultiplier);
            TOps.Next(ref entry) = newBuckets[bucket];
            newBuckets[bucket] = i + 1;
        }
    }

    /// <summary>
    /// Chain lengths over all buckets; the last histogram slot counts every longer chain.
    /// </summary>
    public DictStats GetDbgStats()
    {
        const int histSlots = 5;
        var stats = new DictStats
        {
            BucketCount = _buckets.Length,
            EntryCount = _entryCount,
            MinChain = int.MaxValue,
            Hist = new int[histSlots]
        };

        long chainSum = 0;
        for (int b = 0; b < _buckets.Length; b++)
        {
            int len = 0;
            for (int cur = _buckets[b]; cur > 0; cur = TOps.Next(ref _entries[cur - 1]))
                len++;

            stats.Hist[Math.Min(len, histSlots - 1)]++;
            if (len == 0)
                continue;

            stats.NonEmptyBuckets++;
            chainSum += len;
            stats.MinChain = Math.Min(stats.MinChain, len);
            stats.MaxChain = Math.Max(stats.MaxChain, len);
        }

        if (stats.NonEmptyBuckets == 0)
            stats.MinChain = 0;
        stats.AvgChain = stats.NonEmptyBuckets == 0 ? 0 : (double)chainSum / stats.NonEmptyBuckets;
        stats.LoadFactor = _buckets.Length == 0 ? 0 : (double)_entryCount / _buckets.Length;
        return stats;
    }
}

/// <summary>
/// Base of the insert-only maps whose entries carry their own chain link (IEntry); the derived
/// map relinks the buckets when the table grows.
/// </summary>
public abstract class BuilderMapBase<TEntry>
    where TEntry : struct, IEntry
{
    /// <summary>
    /// Bucket heads are 1-based entry indexes, with 0 for an empty chain.
    /// </summary>
    protected int[] _buckets;
    protected TEntry[] _entries;
    protected int _entryCount;
    protected ulong _fastModMultiplier;

    public int KeyCount => _entryCount;

    public ReadOnlySpan<TEntry> RawEntriesRange => _entries.AsSpan(0, _entryCount);

    public BuilderMapBase(int size = 7)
    {
        if (size < 0)
            size = 7;
        size = HashHelpers.GetPrime(size);

        _buckets = new int[size];
        _entries = new TEntry[size];
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)size);
    }

    protected void Grow()
    {
        int newSize = HashHelpers.ExpandPrime(_buckets.Length);
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)newSize);

        var newBuckets = new int[newSize];
        var newEntries = new TEntry[newSize];
        _entries.AsSpan(0, _entryCount).CopyTo(newEntries.AsSpan(0, _entryCount));

        RemapBuckets(newEntries, newBuckets);

        _buckets = newBuckets;
        _entries = newEntries;
    }

    protected abstract void RemapBuckets(TEntry[] newEntries, int[] newBuckets);
}
