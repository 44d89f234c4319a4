/// <summary>
/// Two explorer views: Boards (zero, the default) and Computations.
/// </summary>
enum ExplorerViewMode
{
	Boards,
	Computations
}
