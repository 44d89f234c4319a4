/*
 * Holds two unrelated helper types. ReadOnlyArrayWrapper shows an array through the non-generic
 * and generic collection and list interfaces, all implemented explicitly. Reads go straight to the
 * array, and every mutating member throws NotSupportedException. SelectableItem stores a name, a
 * display name, selected and missing flags and an optional tag, and uses them for its text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Exposes an array as a read-only collection and list.
/// </summary>
sealed class ReadOnlyArrayWrapper<T> : System.Collections.IEnumerable, System.Collections.ICollection, System.Collections.IList, System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IReadOnlyCollection<T>, System.Collections.Generic.IReadOnlyList<T>, System.Collections.Generic.ICollection<T>, System.Collections.Generic.IList<T>
{
    /// <summary>
    /// The array is stored by reference, not copied. Anything written through the original array
    /// reference shows through the wrapper.
    /// </summary>
    private readonly T[] m_array;

    public ReadOnlyArrayWrapper(T[] array)
    {
        this.m_array = array;
    }

    /// <summary>
    /// Uses Array.GetEnumerator, so a value-type T is boxed as each item is read.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.m_array.GetEnumerator();
    }

    int System.Collections.ICollection.Count
    {
        get { return this.m_array.Length; }
    }

    bool System.Collections.ICollection.IsSynchronized
    {
        get { return false; }
    }

    /// <summary>
    /// Returns the wrapper, not the array, so locking on SyncRoot does not lock on the array
    /// object.
    /// </summary>
    object System.Collections.ICollection.SyncRoot
    {
        get { return this; }
    }

    /// <summary>
    /// Array.CopyTo throws if the destination has too little room after index. For example, 3 items
    /// copied into a length-4 array at index 2 need slots 2 to 4 and fail.
    /// </summary>
    void System.Collections.ICollection.CopyTo(Array array, int index)
    {
        this.m_array.CopyTo(array, index);
    }

    object System.Collections.IList.this[int index]
    {
        // Plain array indexing: an index below 0 or at or above Length throws
        // IndexOutOfRangeException.
        get { return this.m_array[index]; }
        set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// IsFixedSize and IsReadOnly both report true, which matches the mutators below that throw.
    /// </summary>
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
        // Contains and IndexOf go through the array's own IList implementation, which compares
        // items with Equals. IndexOf gives -1 when nothing matches.
        return ((System.Collections.IList)this.m_array).Contains(value);
    }

    int System.Collections.IList.IndexOf(object value)
    {
        return ((System.Collections.IList)this.m_array).IndexOf(value);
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

    System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
    {
        return ((System.Collections.Generic.IEnumerable<T>)this.m_array).GetEnumerator();
    }

    /// <summary>
    /// Each interface's Count is implemented explicitly and separately, and all of them return the
    /// array length.
    /// </summary>
    int System.Collections.Generic.IReadOnlyCollection<T>.Count
    {
        get { return this.m_array.Length; }
    }

    T System.Collections.Generic.IReadOnlyList<T>.this[int index]
    {
        get { return this.m_array[index]; }
    }

    int System.Collections.Generic.ICollection<T>.Count
    {
        get { return this.m_array.Length; }
    }

    bool System.Collections.Generic.ICollection<T>.IsReadOnly
    {
        get { return true; }
    }

    void System.Collections.Generic.ICollection<T>.Add(T value)
    {
        throw new NotSupportedException();
    }

    void System.Collections.Generic.ICollection<T>.Clear()
    {
        throw new NotSupportedException();
    }

    bool System.Collections.Generic.ICollection<T>.Contains(T value)
    {
        // Compares with the default equality comparer for T, so an equal item that is a different
        // instance still counts as contained.
        return ((System.Collections.Generic.ICollection<T>)this.m_array).Contains(value);
    }

    void System.Collections.Generic.ICollection<T>.CopyTo(T[] array, int index)
    {
        ((System.Collections.Generic.ICollection<T>)this.m_array).CopyTo(array, index);
    }

    bool System.Collections.Generic.ICollection<T>.Remove(T value)
    {
        throw new NotSupportedException();
    }

    T System.Collections.Generic.IList<T>.this[int index]
    {
        get { return this.m_array[index]; }
        // The setter throws even though the array itself is writable, so writes can only go
        // through the original array.
        set { throw new NotSupportedException(); }
    }

    int System.Collections.Generic.IList<T>.IndexOf(T value)
    {
        return ((System.Collections.Generic.IList<T>)this.m_array).IndexOf(value);
    }

    void System.Collections.Generic.IList<T>.Insert(int index, T value)
    {
        throw new NotSupportedException();
    }

    void System.Collections.Generic.IList<T>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// A class exposing a name, a display name, and an on/off boolean state. Can be used e.g.
/// as the Tag object in a MenuItem.
/// </summary>
sealed class SelectableItem
{
    private object tag;
    private bool isSelected;
    /// <summary>
    /// Nothing here ties IsMissing to IsSelected, so an item can be both selected and missing.
    /// </summary>
    private bool isMissing;
    /// <summary>
    /// These empty defaults are overwritten by the constructor with whatever is passed in, null
    /// included.
    /// </summary>
    private string name = string.Empty;
    private string displayName = string.Empty;

    /// <summary>
    /// Initializes a new instance to the indicated values.
    /// </summary>
    public SelectableItem(string name, string displayName, bool isSelected, bool isMissing, object? tag = null)
    {
        this.Name = name;
        this.DisplayName = displayName;
        this.IsSelected = isSelected;
        this.IsMissing = isMissing;
        this.Tag = tag;
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public string DisplayName
    {
        get => displayName;
        set => displayName = value;
    }

    public object? Tag
    {
        get => tag;
        set => tag = value;
    }

    public bool IsSelected
    {
        get => isSelected;
        set => isSelected = value;
    }

    public bool IsMissing
    {
        get => isMissing;
        set => isMissing = value;
    }

    /// <summary>
    /// Falls back to Name when DisplayName is null or empty. For example, Name "a" with DisplayName
    /// "" gives "a", and with DisplayName "A" gives "A".
    /// </summary>
    public override string ToString()
    {
        if (string.IsNullOrEmpty(DisplayName))
            return Name;
        else
            return DisplayName;
    }
}
