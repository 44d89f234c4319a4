/*
 * Wraps an existing List<T> by reference and exposes it as IList, IReadOnlyList<T> and IList<T>.
 * Reads pass straight to the wrapped list, so changes made through the original list show through.
 * Every mutating member throws NotSupportedException. All members are explicit interface
 * implementations, so they are reachable only through one of those interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class ReadOnlyList<T>
	:
	IList,
	IReadOnlyList<T>,
	IList<T>
{
	private readonly List<T> items;

	public ReadOnlyList(List<T> source)
	{
		// Only the reference is kept; a null source is accepted here and fails at the first member
		// access.
		items = source;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}

	int ICollection.Count => items.Count;
	bool ICollection.IsSynchronized => false;
	/// <summary>
	/// SyncRoot is this wrapper rather than the inner list's root, so locking on it does not
	/// coordinate with code that locks the inner list.
	/// </summary>
	object ICollection.SyncRoot => this;

	void ICollection.CopyTo(Array array, int index)
	{
		((ICollection)items).CopyTo(array, index);
	}

	object? IList.this[int index]
	{
		get => items[index];
		set => throw new NotSupportedException();
	}

	/// <summary>
	/// Fixed size only through this wrapper; the count still changes if the original list is
	/// modified.
	/// </summary>
	bool IList.IsFixedSize => true;
	bool IList.IsReadOnly => true;

	int IList.Add(object? value)
	{
		throw new NotSupportedException();
	}

	void IList.Clear()
	{
		throw new NotSupportedException();
	}

	bool IList.Contains(object? value)
	{
		return ((IList)items).Contains(value);
	}

	int IList.IndexOf(object? value)
	{
		return ((IList)items).IndexOf(value);
	}

	void IList.Insert(int index, object? value)
	{
		throw new NotSupportedException();
	}

	void IList.Remove(object? value)
	{
		throw new NotSupportedException();
	}

	void IList.RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return items.GetEnumerator();
	}

	int IReadOnlyCollection<T>.Count => items.Count;
	T IReadOnlyList<T>.this[int index] => items[index];
	int ICollection<T>.Count => items.Count;
	bool ICollection<T>.IsReadOnly => true;

	void ICollection<T>.Add(T item)
	{
		throw new NotSupportedException();
	}

	void ICollection<T>.Clear()
	{
		throw new NotSupportedException();
	}

	bool ICollection<T>.Contains(T item)
	{
		return items.Contains(item);
	}

	void ICollection<T>.CopyTo(T[] array, int arrayIndex)
	{
		items.CopyTo(array, arrayIndex);
	}

	bool ICollection<T>.Remove(T item)
	{
		throw new NotSupportedException();
	}

	T IList<T>.this[int index]
	{
		get => items[index];
		set => throw new NotSupportedException();
	}

	int IList<T>.IndexOf(T item)
	{
		return items.IndexOf(item);
	}

	void IList<T>.Insert(int index, T item)
	{
		throw new NotSupportedException();
	}

	void IList<T>.RemoveAt(int index)
	{
		throw new NotSupportedException();
	}
}
