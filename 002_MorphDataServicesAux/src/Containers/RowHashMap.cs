using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Tells whether two rows hold equal values; RowHashMap asks it for every row whose hash matches.
/// </summary>
public interface ITwoRowsMapPredicate
{
    /// <summary>
    /// firstRowIndex is the row looked up, secondRowIndex a row stored in the map.
    /// </summary>
    bool CheckPair(int firstRowIndex, int secondRowIndex);
}

/// <summary>
/// Insert-only multimap from a row hash to the rows added with it. Rows with equal hashes are
/// told apart by the predicate the lookups are given.
/// </summary>
public sealed class RowHashMap
{
    private struct Entry
    {
        public int Hash;
        public int Row;
        public int Next;
    }

    /// <summary>Bucket heads as entry index plus one; 0 is an empty chain.</summary>
    private int[] _buckets;
    private Entry[] _entries;
    private int _count;
    private ulong _fastModMultiplier;

    public RowHashMap(int capacity)
    {
        int size = HashHelpers.GetPrime(Math.Max(capacity, 0));
        _buckets = new int[size];
        _entries = new Entry[size];
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)size);
    }

    /// <summary>The number of rows added.</summary>
    public int Count => _count;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private uint BucketOf(int hash) => HashHelpers.FastMod((uint)hash, (uint)_buckets.Length, _fastModMultiplier);

    /// <summary>Adds a row under its hash; the same row may be added more than once.</summary>
    public void Add(int hash, int row)
    {
        if (_count == _entries.Length)
            Grow();

        uint bucket = BucketOf(hash);
        ref Entry entry = ref _entries[_count];
        entry.Hash = hash;
        entry.Row = row;
        entry.Next = _buckets[bucket];
        _buckets[bucket] = _count + 1;
        _count++;
    }

    /// <summary>Whether a stored row with this hash equals row.</summary>
    public bool Exists<T>(ref T predicate, int hash, int row) where T : ITwoRowsMapPredicate
    {
        return FindAny(ref predicate, hash, row) >= 0;
    }

    /// <summary>A stored row with this hash that equals row, or -1.</summary>
    public int FindAny<T>(ref T predicate, int hash, int row) where T : ITwoRowsMapPredicate
    {
        for (int cur = _buckets[BucketOf(hash)]; cur > 0;)
        {
            ref Entry entry = ref _entries[cur - 1];
            if (entry.Hash == hash && predicate.CheckPair(row, entry.Row))
                return entry.Row;
            cur = entry.Next;
        }
        return -1;
    }

    /// <summary>
    /// Writes every stored row with this hash that equals row into found, which grows when too
    /// small, and returns how many were written; the latest added comes first.
    /// </summary>
    public int FindAll<T>(ref T predicate, int hash, int row, ref int[] found) where T : ITwoRowsMapPredicate
    {
        found ??= new int[4];
        int n = 0;
        for (int cur = _buckets[BucketOf(hash)]; cur > 0;)
        {
            ref Entry entry = ref _entries[cur - 1];
            if (entry.Hash == hash && predicate.CheckPair(row, entry.Row))
            {
                if (n == found.Length)
                    Array.Resize(ref found, Math.Max(4, found.Length * 2));
                found[n++] = entry.Row;
            }
            cur = entry.Next;
        }
        return n;
    }

    private void Grow()
    {
        int newSize = HashHelpers.ExpandPrime(_buckets.Length);
        _fastModMultiplier = HashHelpers.GetFastModMultiplier((uint)newSize);
        var newEntries = new Entry[newSize];
        Array.Copy(_entries, newEntries, _count);
        _buckets = new int[newSize];
        _entries = newEntries;
        for (int i = 0; i < _count; i++)
        {
            uint bucket = BucketOf(_entries[i].Hash);
            _entries[i].Next = _buckets[bucket];
            _buckets[bucket] = i + 1;
        }
    }
}

/// <summary>
/// Groups rows by a 64-bit row key: each key gets a group, in the order keys first appear, and
/// each group lists its rows in the order they were added.
/// </summary>
public sealed class RowGroupingMap
{
    private readonly LongMap _index;
    private readonly List<ulong> _keys;
    private readonly List<List<int>> _groups;

    public RowGroupingMap(int capacity)
    {
        capacity = Math.Max(capacity, 1);
        _index = new LongMap(capacity);
        _keys = new List<ulong>(capacity);
        _groups = new List<List<int>>(capacity);
    }

    /// <summary>The number of groups.</summary>
    public int Count => _groups.Count;

    /// <summary>Adds row to the group of key, opening it if new; returns the group's index.</summary>
    public int GetOrAdd(ulong key, int row)
    {
        int group = _index.GetOrAdd((long)key, _groups.Count);
        if (group == _groups.Count)
        {
            _keys.Add(key);
            _groups.Add(new List<int>());
        }
        _groups[group].Add(row);
        return group;
    }

    /// <summary>The groups' rows, groups in the order their keys first appeared.</summary>
    public int[][] ToArrayOfArrays()
    {
        var result = new int[_groups.Count][];
        for (int i = 0; i < result.Length; i++)
            result[i] = _groups[i].ToArray();
        return result;
    }

    /// <summary>
    /// Key and rows of every group holding more than minRowCountExclusive rows (all groups by
    /// default; 1 keeps only groups with repeated keys).
    /// </summary>
    public KeyValuePair<ulong, int[]>[] ToKeyValueArray(int minRowCountExclusive = 0)
    {
        var result = new List<KeyValuePair<ulong, int[]>>(_groups.Count);
        for (int i = 0; i < _groups.Count; i++)
        {
            if (_groups[i].Count > minRowCountExclusive)
                result.Add(new KeyValuePair<ulong, int[]>(_keys[i], _groups[i].ToArray()));
        }
        return result.ToArray();
    }
}
