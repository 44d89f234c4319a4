namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Static operations a map of the BuilderMapBase family runs on its entries, supplied as a struct
/// type argument so that the calls are resolved at compile time.
/// </summary>
public interface IEntryOps<TKey, TValue, TEntry>
    where TEntry : struct
{
    static abstract bool EqualsKey(ref TEntry e, TKey key, uint hash);
    static abstract uint Hash(ref TEntry e);
    static abstract uint HashKey(TKey key);
    static abstract void InitEntry(ref TEntry e, TKey key, TValue value, uint hash, int next);
    /// <summary>The link to the next entry in the chain, as index plus one; zero ends the chain.</summary>
    static abstract ref int Next(ref TEntry e);
    static abstract ref TValue Value(ref TEntry e);
}

/// <summary>
/// A deterministic hash of a key, the same in every process.
/// </summary>
public interface IDeterministicHash<TKey>
{
    static abstract uint GetDeterministicHashCode(TKey key);
}
