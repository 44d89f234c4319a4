/*
 * Caches string-to-int mappings with insert-only chaining, keyed by a deterministic hash from the
 * struct hasher THasher. Both GetOrAdd overloads return the value of a matching key, or append a
 * new entry holding newVal. The span overload builds a string only when it adds an entry. Each
 * entry stores its hash, so lookups compare hashes before strings, and RemapBuckets relinks
 * entries after growth without rehashing the keys.
 */
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

/// <summary>Does not do full dictionary functionality but is useful for caching.</summary>
public class StringMapWithHash<THasher> : BuilderMapBase<StringMapWithHash<THasher>.Entry>
    where THasher : struct, IStringHash
{
    /// <summary>
    /// This field is never assigned, so every call uses default(THasher).
    /// </summary>
    private THasher _hasher;

    public StringMapWithHash(int size = 7) : base(size) { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetOrAdd(string key, int newVal)
    {
        // A full entry array is grown before the lookup, even when the key turns out to be present
        // already.
        if (_entryCount == _entries.Length)
            Grow();

        uint hash = _hasher.GetDeterministicHashCode(key);
        uint bucketInd = HashHelpers.FastMod(hash, (uint)_buckets.Length, _fastModMultiplier);

        // Get method body:
        int entryInd = _buckets[bucketInd];
        while (entryInd > 0)
        {
            ref Entry entry = ref _entries[entryInd - 1];
            // Comparing the cached hash first skips the character comparison whenever the hashes
            // differ; == on strings compares ordinally.
            if (entry.Hash == hash && entry.Key == key)
                return entry.Value;

            entryInd = entry.Next;
        }

        // Add method body:
        ref Entry newEntry = ref _entries[_entryCount];
        newEntry.Key = key;
        newEntry.Value = newVal;
        newEntry.Next = _buckets[bucketInd];
        newEntry.Hash = hash;
        _buckets[bucketInd] = _entryCount + 1;
        _entryCount++;
        return newVal;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetOrAdd(ref ReadOnlySpan<char> key, int newVal)
    {
        if (_entryCount == _entries.Length)
            Grow();

        uint hash = _hasher.GetDeterministicHashCode(ref key);

        // Checked: _buckets.Length always fits into uint, optimizes operations.
        uint bucketInd = HashHelpers.FastMod(hash, (uint)_buckets.Length, _fastModMultiplier);

        // Get method body:
        int entryInd = _buckets[bucketInd];
        while (entryInd > 0)
        {
            ref Entry entry = ref _entries[entryInd - 1];
            // SequenceEqual compares characters ordinally, as the string overload does, so a span
            // and a string with the same text hit the same entry, provided the hasher gives both
            // the same hash.
            if (entry.Hash == hash && key.SequenceEqual(entry.Key.AsSpan()))
                return entry.Value;

            entryInd = entry.Next;
        }

        // Add method body:
        ref Entry newEntry = ref _entries[_entryCount];
        // The span is copied into a string only here, so lookups that find an existing key create
        // no string.
        newEntry.Key = key.ToString();
        newEntry.Value = newVal;
        newEntry.Next = _buckets[bucketInd];
        newEntry.Hash = hash;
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
            ref Entry newEntry = ref newEntries[i];
            uint newBucket = HashHelpers.FastMod(newEntry.Hash, (uint)newCap, newMul);
            newEntry.Next = newBuckets[newBucket];
            newBuckets[newBucket] = i + 1;
        }
    }

    public struct Entry : IEntry
    {
        public uint Hash;
        public int Next;

        public string Key;
        public int Value;

        public int NextInChain => Next;

        public override string ToString()
        {
            return $"Hash: {Hash} Val:{Value} Key: {Key} Next: {Next}";
        }
    }
}
