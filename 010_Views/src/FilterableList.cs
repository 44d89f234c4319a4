/// <summary>
/// Typed list: GetEnumerator yields an IIterator, while IGetEnumerable adds GetValidator.
/// </summary>
interface FilterableList<T> : IGetEnumerable
{
	IIterator<T> GetEnumerator();
}
