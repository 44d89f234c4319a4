/// <summary>
/// Typed iterator whose T-returning GetValue hides the object-returning base one.
/// </summary>
interface IIterator<T> : IEnumeratorBase, IResettable
{
	new T GetValue();
}
