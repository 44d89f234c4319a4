/*
 * Presents one value as a fixed, read-only list through both the non-generic and generic list
 * interfaces, all implemented explicitly so they are reached only through an interface reference.
 * Every count is 1, index 0 is the only valid position, and every member that would add, remove,
 * insert or assign throws NotSupportedException. Lookups compare the held value using the default
 * equality comparer for T. Enumeration goes through a nested enumerator that yields the value
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A read-only list that holds exactly one item.
/// </summary>
internal sealed class SingleItemList<T> : IList, IList<T>, IReadOnlyList<T>
{
    private readonly T content;

    public SingleItemList(T content) { this.content = content; }

    #region IEnumerable members
    /// <summary>
    /// Each call returns a new enumerator, so separate or nested loops over the list do not disturb
    /// each other.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return new SingleItemEnumerator(content);
    }
    #endregion

    #region System.Collections.ICollection members
    int ICollection.Count
    {
        get { return 1; }
    }
    bool ICollection.IsSynchronized
    {
        get { return false; }
    }
    object ICollection.SyncRoot
    {
        get { return this; }
    }
    void ICollection.CopyTo(Array array, int index)
    {
        // Writes only the single value at index. The array must have room there and an element
        // type that accepts the value, or the array's own checks throw.
        array.SetValue(content, index);
    }
    #endregion

    #region System.Collections.IList members
    object System.Collections.IList.this[int index]
    {
        get
        {
            if (index != 0) { throw new IndexOutOfRangeException(); }
            return content;
        }
        set { throw new NotSupportedException(); }
    }
    bool System.Collections.IList.IsFixedSize
    {
        get { return true; }
    }
    bool System.Collections.IList.IsReadOnly
    {
        get { return true; }
    }
    int System.Collections.IList.Add(object value)
    {
        throw new NotSupportedException();
    }
    void System.Collections.IList.Clear()
    {
        throw new NotSupportedException();
    }
    bool System.Collections.IList.Contains(object value)
    {
        // The argument is cast to T before comparing, so a value of another type throws
        // InvalidCastException instead of giving false, and null gets through only when T accepts
        // null.
        return EqualityComparer<T>.Default.Equals(content, (T)value);
    }
    int System.Collections.IList.IndexOf(object value)
    {
        return EqualityComparer<T>.Default.Equals(content, (T)value) ? 0 : -1;
    }
    void System.Collections.IList.Insert(int index, object value)
    {
        throw new NotSupportedException();
    }
    void System.Collections.IList.Remove(object value)
    {
        throw new NotSupportedException();
    }
    void System.Collections.IList.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    #endregion

    #region System.Collections.Generic.IEnumerable members
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return new SingleItemEnumerator(content);
    }
    #endregion

    #region System.Collections.Generic.IReadOnlyCollection members
    int IReadOnlyCollection<T>.Count
    {
        get { return 1; }
    }
    #endregion

    #region System.Collections.Generic.IReadOnlyList members
    T IReadOnlyList<T>.this[int index]
    {
        get
        {
            if (index != 0) { throw new IndexOutOfRangeException(); }
            return content;
        }
    }
    #endregion

    #region System.Collections.Generic.ICollection members
    int ICollection<T>.Count
    {
        get { return 1; }
    }
    bool ICollection<T>.IsReadOnly
    {
        get { return true; }
    }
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
        return EqualityComparer<T>.Default.Equals(content, item);
    }
    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
        // No bounds check is made here; an out-of-range arrayIndex fails with the array's own
        // IndexOutOfRangeException.
        array[arrayIndex] = content;
    }
    bool ICollection<T>.Remove(T item)
    {
        throw new NotSupportedException();
    }
    #endregion

    #region System.Collections.Generic.IList members
    T IList<T>.this[int index]
    {
        get
        {
            if (index != 0) { throw new IndexOutOfRangeException(); }
            return content;
        }
        set { throw new NotSupportedException(); }
    }
    int IList<T>.IndexOf(T item)
    {
        return EqualityComparer<T>.Default.Equals(content, item) ? 0 : -1;
    }
    void IList<T>.Insert(int index, T item)
    {
        throw new NotSupportedException();
    }
    void IList<T>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    #endregion

    private sealed class SingleItemEnumerator : IEnumerator<T>
    {
        private readonly T item;
        private bool done;

        public SingleItemEnumerator(T item)
        {
            this.item = item;
        }

        #region IEnumerator members
        /// <summary>
        /// Current returns the value at every position, both before the first MoveNext and after
        /// the last, so it never throws.
        /// </summary>
        object IEnumerator.Current
        {
            get { return item; }
        }
        T IEnumerator<T>.Current
        {
            get { return item; }
        }
        bool IEnumerator.MoveNext()
        {
            // The assignment sets done and returns true on the first call. Every later call
            // returns false until Reset clears the flag and allows one more pass.
            if (!done) { return done = true; }
            return false;
        }
        void IEnumerator.Reset()
        {
            done = false;
        }
        void IDisposable.Dispose()
        {
            /* Intentionally blank. */
        }
        #endregion
    }
}
