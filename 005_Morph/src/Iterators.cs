/// <summary>
/// Cursor contracts in which ITypedIterator adds Release and hides CurrentValue behind a typed
/// version, which IIndexedSequence.GetEnumerator returns.
/// </summary>
internal interface IIterator
{
    bool MoveNext();
    object CurrentValue();
    void Rewind();
}

internal interface IIteratorDisposable
{
    void Release();
}

internal interface ITypedIterator<T> : IIterator, IIteratorDisposable
{
    new T CurrentValue();
}

internal interface IEnumerableSource
{
    IIterator GetCursor();
}

internal interface IIndexedSequence<T> : IEnumerableSource
{
    ITypedIterator<T> GetEnumerator();
}
