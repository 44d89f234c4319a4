using System.Collections.Generic;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>The files and folders found in one remote folder (or below it, when listed deeply).</summary>
public class ListCloudFilesResult
{
	/// <summary>The folder that was listed.</summary>
	public string Path { get; set; }

	public List<CloudFileInfo> Files { get; set; } = new List<CloudFileInfo>();

	public List<CloudFolderInfo> Folders { get; set; } = new List<CloudFolderInfo>();
}
