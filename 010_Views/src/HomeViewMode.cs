/// <summary>
/// Three home views: Recent (zero, the default), Favorites and Examples.
/// </summary>
enum HomeViewMode
{
	Recent,
	Favorites,
	Examples
}
