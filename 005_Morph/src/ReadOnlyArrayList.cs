using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A read-only list over an array.
/// </summary>
internal sealed class ReadOnlyArrayList<T> : IReadOnlyList<T>
{
    private readonly T[] items;

    public ReadOnlyArrayList(T[] items)
    {
        this.items = items;
    }

    public T this[int index] => items[index];

    public int Count => items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
