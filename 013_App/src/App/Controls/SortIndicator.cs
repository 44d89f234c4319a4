/// <summary>
/// The sort arrow a grid column header shows: none, ascending (arrow up) or descending (arrow down).
/// </summary>
internal enum SortIndicator
{
	None,
	Ascending,
	Descending
}
