/// <summary>
/// Two storage modes: Locations (zero, the default) and FileTasks.
/// </summary>
enum StorageMode
{
	Locations,
	FileTasks
}
