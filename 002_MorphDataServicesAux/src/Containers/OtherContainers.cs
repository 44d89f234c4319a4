/*
 * Declares small contracts: the chain link exposed by both map entry structs, a key/int visitor
 * callback, and a string-or-span hasher.
 */
using System;

namespace Morph.DataServices.Aux.Containers;

public interface IEntry
{
    int NextInChain { get; }
}

public interface IKeyIntValueVisitor<TKey>
{
    void Visit(TKey key, int value);
}

public interface IStringHash
{
    uint GetDeterministicHashCode(string str);
    uint GetDeterministicHashCode(ref ReadOnlySpan<char> span);
}
