/// <summary>
/// Anything able to hand out an untyped IEnumeratorBase through GetValidator.
/// </summary>
interface IGetEnumerable
{
	IEnumeratorBase GetValidator();
}
