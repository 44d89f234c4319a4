/// <summary>
/// Four value kinds: text or number, file path, folder path, or date.
/// </summary>
internal enum ValueKind {
	TextOrNumber = 0,
	FilePath = 1,
	FolderPath = 2,
	Date = 3
}
