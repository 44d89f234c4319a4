/// <summary>
/// Contract exposing a single parameterless, void Refresh operation.
/// </summary>
internal interface ILayoutRefresher {
	void Refresh();
}
