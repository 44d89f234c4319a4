/*
 * Maps long keys to int values with insert-only chaining: GetOrAdd returns the stored value for a
 * key, or appends an entry holding newVal and returns that. Buckets hold 1-based entry indices,
 * with 0 meaning empty, and entries are linked through Next. RemapBuckets relinks entries into new
 * buckets using Entry.Hash, which matches the hash GetOrAdd computes.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

public class LongMap : BuilderMapBase<LongMap.Entry>
{
    public LongMap(int size = 7) : base(size) { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetOrAdd(long key, int newVal)
    {
        if (_entryCount == _entries.Length)
            Grow();

        // The high half of the key is folded into the low half: key 0x1_00000002 gives
        // 0x1_00000003, and the uint cast keeps 3.
        uint bucketInd = HashHelpers.FastMod((uint)(key ^ key >> 32), (uint)_buckets.Length, _fastModMultiplier);
        int entryInd = _buckets[bucketInd];
        while (entryInd > 0)
        {
            ref var entry = ref _entries[entryInd - 1];
            if (entry.Key == key)
                return entry.Value;

            entryInd = entry.Next;
        }

        ref var newEntry = ref _entries[_entryCount];
        newEntry.Key = key;
        newEntry.Value = newVal;
        newEntry.Next = _buckets[bucketInd];
        // The new entry becomes the head of the chain, and storing index + 1 keeps 0 free to mean
        // an empty bucket.
        _buckets[bucketInd] = _entryCount + 1;
        _entryCount++;
        return newVal;
    }

    protected override void RemapBuckets(Entry[] newEntries, int[] newBuckets)
    {
        int newCap = newEntries.Length;
        ulong newMul = _fastModMultiplier;
        for (int i = 0; i < _entryCount; i++)
        {
            ref var newEntry = ref newEntries[i];
            uint newBucket = HashHelpers.FastMod(newEntry.Hash, (uint)newCap, newMul);
            newEntry.Next = newBuckets[newBucket];
            newBuckets[newBucket] = i + 1;
        }
    }

    public struct Entry : IEntry
    {
        public long Key;

        public int Next;
        public int Value;

        public int NextInChain => Next;

        public uint Hash
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (uint)(Key ^ Key >> 32);
        }

        public override string ToString()
        {
            return $"H:{Hash} K:{Key} V:{Value} N:{Next}";
        }
    }
}
