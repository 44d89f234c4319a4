/// <summary>
/// Two panel modes: Learn (zero, the default) and Discover.
/// </summary>
enum DiscoverPanelMode
{
	Learn,
	Discover
}
