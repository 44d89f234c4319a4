using System;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>A file as a remote storage lists it.</summary>
public class CloudFileInfo
{
	/// <summary>The storage's own key of the entry (a path for path-based storages).</summary>
	public string Id { get; set; }

	public string Name { get; set; }

	/// <summary>The extension without its leading dot.</summary>
	public string Extension { get; set; }

	public string NameWithoutExtension { get; set; }

	public string Path { get; set; }

	public string Url { get; set; }

	public string MimeType { get; set; }

	public long FileSizeBytes { get; set; }

	public DateTime Created { get; set; }

	public string CreatedBy { get; set; }

	public DateTime LastModified { get; set; }

	public bool IsHidden { get; set; }
}
