/// <summary>
/// Six input helper kinds: None (zero), paths, date, pick and custom.
/// </summary>
enum HelperKind
{
	None,
	FilePath,
	FolderPath,
	Date,
	Pick,
	Custom
}
