/// <summary>
/// Single-method contract for objects that can be refreshed on demand.
/// </summary>
interface IResettable
{
	void Refresh();
}
