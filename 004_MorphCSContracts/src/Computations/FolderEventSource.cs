/*
 * An event source that records a folder path.
 */
namespace Morph.CSContracts.Computations;

public class FolderEventSource : ComputationItemEventSource
{
	private string folderPath;

	public string FolderPath
	{
		get
		{
			return folderPath;
		}
		set
		{
			folderPath = value;
		}
	}
}
