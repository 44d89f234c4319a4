using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Base Generic Entry Map.
/// Please see derived types for type specific API.
/// </summary>
public abstract partial class BuilderMapBase<TKey, TValue, TEntry, TOps>
    where TEntry : struct
    where TOps : struct, IEntryOps<TKey, TValue, TEntry>
{
    /// <summary>
    /// Bucket heads are 1-based entry indexes, with 0 for an empty chain, as GetOrAdd reads and
    /// writes them.
    /// </summary>
    protected int[] _buckets;
    /// <summary>
    /// Entries sit densely in insertion order in [0, _entryCount); with no removal there are no
    /// gaps.
    /// </summary>
    protected TEntry[] _entries;
    protected int _entryCount;

    /// <summary>
    /// Precomputed for HashHelpers.FastMod and valid only for the current bucket length, so it is
    /// reset whenever the length changes.
    /// </summary>
    protected ulong _fastModMultiplier;

    public int KeyCount => _entryCount;

    public ReadOnlySpan<TEntry> RawEntriesRange => _entries.AsSpan(0, _entryCount);

    public BuilderMapBase(int size = 7)
    {
        if (size < 0)
            size = 7;
        size = HashHelpers.GetPrime(size);

        _buckets = new int[size];
        // Entries are sized like buckets, so the table is full at a load factor of exactly 1.
        _entries = new TEntry[size];
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void Grow()
    {
        int newSize = HashHelpers.ExpandPrime(_buckets.Length);
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)newSize);

        var newBuckets = new int[newSize];
        var newEntries = new TEntry[newSize];

        // Entries keep their index when copied. The buckets are rebuilt because bucket positions
        // depend on the length.
        _entries.AsSpan(0, _entryCount).CopyTo(newEntries.AsSpan(0, _entryCount));

        RemapBuckets(newEntries, newBuckets);

        _buckets = newBuckets;
        _entries = newEntries;
    }

    public void ReserveAtLeast(int size)
    {
        // A size equal to the current capacity still reallocates; only smaller sizes return early.
        if (size < _buckets.Length)
            return;

        int newSize = HashHelpers.ToPrimeSize(size);
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)newSize);

        var newBuckets = new int[newSize];
        var newEntries = new TEntry[newSize];

        _entries.AsSpan(0, _entryCount).CopyTo(newEntries.AsSpan(0, _entryCount));

        RemapBuckets(newEntries, newBuckets);

        _buckets = newBuckets;
        _entries = newEntries;
    }

    public void PrintDbgStats()
    {
        Console.WriteLine("MAP STATS:\n" +
                          GetDbgStats());
    }

    public struct DictStats
    {
        public int BucketCount;
        public int EntryCount;
        public int NonEmptyBuckets;
        public int MinChain;
        public int MaxChain;
        public double AvgChain;
        public double LoadFactor;
        public int[] Hist;

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder(256);

            sb.AppendLine($"Bucket Count    : {BucketCount}");
            sb.AppendLine($"Entries         : {EntryCount}");
            sb.AppendLine($"Used buckets    : {NonEmptyBuckets}");
            sb.AppendLine($"Max chain len   : {MaxChain} / Min chain len   : {MinChain}");
            sb.AppendLine($"Avg chain len   : {AvgChain:F3} ");


            sb.Append("Histogram       : ");
            bool first = true;
            for (int i = 0; i < Hist.Length; i++)
            {
                int c = Hist[i];
                if (c == 0) continue;
                if (!first) sb.Append(", ");

                // The last histogram slot collects all longer chains: with 5 slots, Hist[4] = 2
                // prints ">=4:2". Zero counts are skipped.
                if (i < Hist.Length - 1)
                    sb.Append($"{i}:{c}");
                else
                    sb.Append($">={i}:{c}");

                first = false;
            }

            return sb.ToString();
        }
    }
}

/// <summary>
/// Base of unsafe Maps that support GetOrAdd idioms.
/// </summary>
public abstract class GetOrAddMapBase<TKey, TValue, TEntry, TOps> : BuilderMapBase<TKey, TValue, TEntry, TOps>
    where TEntry : struct
    where TOps : struct, IEntryOps<TKey, TValue, TEntry>
{
    public GetOrAddMapBase(int size = 7)
        : base(size) { }
}

/// <summary>
/// Int32 key to Int32 value Unsafe map tailored for readonly access, no removal, but backing value table is updatable.
/// Supports 2B capacity
/// </summary>

public sealed class IntMap : GetOrAddMapBase<int, int, IntMap.Entry, IntMap.EntryOps>
{
    public IntMap(int size = 7) : base(size) { }

    public struct EntryOps : IEntryOps<int, int, IntMap.Entry>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsKey(ref IntMap.Entry e, int key, uint hash)
        {
            // Int keys compare directly, so no stored hash is needed; Entry holds none and
            // InitEntry ignores its hash argument.
            return e.Key == key;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Hash(ref IntMap.Entry e)
        {
            return (uint)e.Key;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint HashKey(int key)
        {
            // Identity hash: negative keys keep their bits, so -1 becomes 4294967295.
            return (uint)key;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InitEntry(ref IntMap.Entry e, int key, int value, uint hash, int next)
        {
            e.Key = key;
            e.Next = next;
            e.Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref int Next(ref IntMap.Entry e)
        {
            return ref e.Next;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref int Value(ref Entry e)
        {
            return ref e.Value;
        }
    }

    public struct Entry
    {
        public int Key;
        public int Next;
        public int Value;

        public override string ToString()
        {
            return $"<h_{IntMap.EntryOps.Hash(ref this)};k_{Key};s_{Value};n_{Next}>";
        }
    }
}

/// <summary>
/// UTF-16 string key to int value Unsafe map tailored for readonly access, no removal, but backing value table is updatable.
/// Supports 2B capacity
/// </summary>
public sealed class StringMap : GenericAddOnlyMap<string, int, Djb2Modified>
{
    public StringMap(int size = 7)
        : base(size) { }


    /// <summary>
    /// Experimental GetOrAdd on map def
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetOrAdd(ReadOnlySpan<char> key, int newVal)
    {
        // 1. Resize check (DoInsert logic)
        if (_entryCount == _entries.Length)
            Grow();

        // 2. Hash and bucket calculations
        uint h = Djb2Modified.GetDeterministicHashCode(ref key);
        // Computed after the possible Grow, which replaces both the bucket array and the
        // multiplier. A full table grows even if the key is already present.
        uint bucketIdx = HashHelpers.FastMod(h, (uint)_buckets.Length, _fastModMultiplier);

        // 3. Search (FindEntryInternal logic)
        ref var bucketsRef = ref _buckets[bucketIdx];
        int curr = bucketsRef;

        while (curr > 0)
        {
            ref Entry entry = ref _entries[curr - 1];

            // Hash first, then key
            if (entry.Hash == h && key.SequenceEqual(entry.Key.AsSpan()))
            {
                // On a hit newVal is ignored and the stored value is returned.
                return entry.Value; // return early, no insert path
            }

            curr = entry.Next;
        }

        // 4. Insert (DoInsert logic)
        ref var newEntry = ref _entries[_entryCount];

        // The span is copied into a string so the key outlives the caller's buffer.
        newEntry.Key = key.ToString();
        newEntry.Value = newVal;
        newEntry.Next = bucketsRef; // bucketsRef is already the 1-based index. It provides a Next pointer (to the next entry in the chain) and a bool (is there a next entry at all) all at once
        newEntry.Hash = h;

        // 5. Update Bucket Head
        bucketsRef = _entryCount + 1;
        _entryCount++;

        return newVal;
    }


}
