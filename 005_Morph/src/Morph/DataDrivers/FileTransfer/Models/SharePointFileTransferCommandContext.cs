namespace Morph.DataDrivers.FileTransfer.Models;

public class SharePointFileTransferCommandContext
	: FileTransferCommandContextBase
{
	public SharePointFileTransferCommandContext(string driveName)
	{
		DriveName = driveName;
	}

	/// <summary>The document library (drive) the paths are relative to.</summary>
	public string DriveName { get; }
}
