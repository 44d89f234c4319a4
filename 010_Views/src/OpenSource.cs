/// <summary>
/// Two open sources: LocalFile (zero, the default) or LocalProject.
/// </summary>
enum OpenSource
{
	LocalFile,
	LocalProject
}
