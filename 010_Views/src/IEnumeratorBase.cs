/// <summary>
/// Untyped iteration contract: IsValid, an object-typed GetValue, and Reset.
/// </summary>
interface IEnumeratorBase
{
	bool IsValid();
	object GetValue();
	void Reset();
}
