using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Insert-only map whose entries store the key's hash, given by THasher, beside key, value and
/// chain link. Derived maps add the typed GetOrAdd.
/// </summary>
public abstract class GenericAddOnlyMap<TKey, TValue, THasher>
    : GetOrAddMapBase<TKey, TValue, GenericAddOnlyMap<TKey, TValue, THasher>.Entry, GenericAddOnlyMap<TKey, TValue, THasher>.EntryOps>
    where THasher : struct, IDeterministicHash<TKey>
{
    protected GenericAddOnlyMap(int size = 7)
        : base(size) { }

    public struct Entry
    {
        public uint Hash;
        public int Next;
        public TKey Key;
        public TValue Value;

        public override string ToString()
        {
            return $"<h_{Hash};k_{Key};s_{Value};n_{Next}>";
        }
    }

    public struct EntryOps : IEntryOps<TKey, TValue, Entry>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsKey(ref Entry e, TKey key, uint hash)
        {
            return e.Hash == hash && EqualityComparer<TKey>.Default.Equals(e.Key, key);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Hash(ref Entry e) => e.Hash;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint HashKey(TKey key) => THasher.GetDeterministicHashCode(key);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InitEntry(ref Entry e, TKey key, TValue value, uint hash, int next)
        {
            e.Key = key;
            e.Value = value;
            e.Hash = hash;
            e.Next = next;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref int Next(ref Entry e) => ref e.Next;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref TValue Value(ref Entry e) => ref e.Value;
    }
}

/// <summary>
/// The djb2 string hash in its xor form (hash * 33 ^ c, from 5381) over UTF-16 code units; the
/// string and span overloads agree for the same text.
/// </summary>
public struct Djb2Modified : IDeterministicHash<string>
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetDeterministicHashCode(string str)
    {
        ReadOnlySpan<char> span = str.AsSpan();
        return GetDeterministicHashCode(ref span);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint GetDeterministicHashCode(ref ReadOnlySpan<char> span)
    {
        uint hash = 5381;
        for (int i = 0; i < span.Length; i++)
            hash = (hash * 33) ^ span[i];
        return hash;
    }
}
