/// <summary>
/// Three font sizes: Small (zero, the default), Medium and Large.
/// </summary>
enum FontSizeSetting
{
	Small, Medium, Large
}
