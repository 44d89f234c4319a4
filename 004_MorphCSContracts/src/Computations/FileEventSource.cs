/*
 * An event source that records a file path.
 */
namespace Morph.CSContracts.Computations;

public class FileEventSource : ComputationItemEventSource
{
	private string filePath;

	public string FilePath
	{
		get
		{
			return filePath;
		}
		set
		{
			filePath = value;
		}
	}
}
