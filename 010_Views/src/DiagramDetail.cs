/// <summary>
/// Three diagram detail levels: Small (zero, the default), Normal and Large.
/// </summary>
enum DiagramDetail
{
	Small, Normal, Large
}
