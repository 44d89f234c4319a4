using System;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>A folder as a remote storage lists it.</summary>
public class CloudFolderInfo
{
	/// <summary>The storage's own key of the entry (a path for path-based storages).</summary>
	public string Id { get; set; }

	public string Name { get; set; }

	public string Path { get; set; }

	public DateTime LastModified { get; set; }

	public bool IsHidden { get; set; }
}
