/// <summary>
/// Three item categories: Normal (zero, the default), Favorite or Hidden.
/// </summary>
enum CategoryInfo
{
	Normal,
	Favorite,
	Hidden
}
