/*
 * Read-only list holding exactly one item, implementing the non-generic IList, IList<T0> and
 * IReadOnlyList<T0> explicitly, so members are reachable only through those interfaces. Count is
 * always 1 and only index 0 is valid. Mutators throw NotSupportedException, and a nested
 * enumerator yields the item once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


internal sealed class SingleItemList<T0>: IList, IList<T0>, IReadOnlyList<T0> {
	private readonly T0 item;
	public SingleItemList(
		T0 item) {
		this.item = item;
	}
	

	IEnumerator IEnumerable.GetEnumerator() {
		return new SingleItemEnumerator(item);
	}
	int ICollection.Count {
		get {
			return 1;
		}
	}
	bool ICollection.IsSynchronized {
		get {
			return false;
		}
	}
	object ICollection.SyncRoot {
		get {
			return this;
		}
	}
	void ICollection.CopyTo(
		Array array,
		int index) {
		// Writes the item at index with no checks of its own; Array.SetValue throws for a bad
		// index or an incompatible element type.
		array.SetValue(item, index);
	}
	

	object IList.this[int index] {
		get {
			// Any index other than 0 throws IndexOutOfRangeException.
			return index == 0 ? item : throw new IndexOutOfRangeException();
		}
		set {
			throw new NotSupportedException();
		}
	}
	bool IList.IsFixedSize {
		get {
			return true;
		}
	}
	bool IList.IsReadOnly {
		get {
			return true;
		}
	}
	int IList.Add(
		object value) {
		throw new NotSupportedException();
	}
	void IList.Clear() {
		throw new NotSupportedException();
	}
	bool IList.Contains(
		object value) {
		// The cast throws InvalidCastException for a value of another type, and unboxing null to a
		// value-type T0 throws NullReferenceException.
		return EqualityComparer<T0>.Default.Equals(item, (T0)value);
	}
	int IList.IndexOf(
		object value) {
		return EqualityComparer<T0>.Default.Equals(item, (T0)value) ? 0 : -1;
	}
	void IList.Insert(
		int index,
		object value) {
		throw new NotSupportedException();
	}
	void IList.Remove(
		object value) {
		throw new NotSupportedException();
	}
	void IList.RemoveAt(
		int index) {
		throw new NotSupportedException();
	}
	

	IEnumerator<T0> IEnumerable<T0>.GetEnumerator() {
		return new SingleItemEnumerator(item);
	}
	

	int IReadOnlyCollection<T0>.Count {
		get {
			return 1;
		}
	}
	

	T0 IReadOnlyList<T0>.this[int index] {
		get {
			return index == 0 ? item : throw new IndexOutOfRangeException();
		}
	}
	

	int ICollection<T0>.Count {
		get {
			return 1;
		}
	}
	bool ICollection<T0>.IsReadOnly {
		get {
			return true;
		}
	}
	

	void ICollection<T0>.Add(
		T0 value) {
		throw new NotSupportedException();
	}
	void ICollection<T0>.Clear() {
		throw new NotSupportedException();
	}
	bool ICollection<T0>.Contains(
		T0 value) {
		return EqualityComparer<T0>.Default.Equals(item, value);
	}
	void ICollection<T0>.CopyTo(
		T0[] array,
		int index) {
		array[index] = item;
	}
	bool ICollection<T0>.Remove(
		T0 value) {
		throw new NotSupportedException();
	}
	

	T0 IList<T0>.this[int index] {
		get {
			return index == 0 ? item : throw new IndexOutOfRangeException();
		}
		set {
			throw new NotSupportedException();
		}
	}
	int IList<T0>.IndexOf(
		T0 value) {
		return EqualityComparer<T0>.Default.Equals(item, value) ? 0 : -1;
	}
	void IList<T0>.Insert(
		int index,
		T0 value) {
		throw new NotSupportedException();
	}
	void IList<T0>.RemoveAt(
		int index) {
		throw new NotSupportedException();
	}
	/// <summary>
	/// Current returns the item at any time, before the first MoveNext or after the end, without
	/// throwing. MoveNext returns true once, then false until Reset.
	/// </summary>
	sealed class SingleItemEnumerator: IEnumerator, IEnumerator<T0> {
		private readonly T0 item;
		private bool moved;
		public SingleItemEnumerator(
			T0 item) {
			this.item = item;
			this.moved = false;
		}
		

		object IEnumerator.Current {
			get {
				return item;
			}
		}
		T0 IEnumerator<T0>.Current {
			get {
				return item;
			}
		}
		bool IEnumerator.MoveNext() {
			if (!moved) {
				// The assignment sets the flag and returns its new value, true.
				return moved = true;
			}
			return false;
		}
		void IEnumerator.Reset() {
			moved = false;
		}
		void IDisposable.Dispose() {
			return;
		}
	}
}
