using System;
using Morph.CSContracts.Util;
using Newtonsoft.Json;

namespace Morph.DataDrivers.OneDrive.Dto
{
	/// <summary>
	/// One item of a OneDrive folder listing (a Graph driveItem); a file carries the file facet,
	/// a folder the folder facet.
	/// </summary>
	public class OneDriveItem
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		// Number of bytes; for a folder the size of its content.
		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("webUrl")]
		public string WebUrl { get; set; }

		[JsonProperty("createdDateTime")]
		public DateTime? Created { get; set; }

		[JsonProperty("lastModifiedDateTime")]
		public DateTime? LastModified { get; set; }

		[JsonProperty("file")]
		public FileFacet File { get; set; }

		[JsonProperty("folder")]
		public FolderFacet Folder { get; set; }

		[JsonProperty("createdBy")]
		public IdentitySet CreatedBy { get; set; }

		[JsonProperty("parentReference")]
		public ItemReference ParentReference { get; set; }

		public bool IsFile => File != null;

		public bool IsFolder => Folder != null;

		/// <summary>
		/// The extension of the name with its leading "." ("b.txt" gives ".txt").
		/// </summary>
		public string Extension => NixBasedPathUtil.GetFileExtension(Name ?? string.Empty);

		/// <summary>
		/// The item's path in the drive, "/Folder/name": the parent path after "root:" (percent-encoded
		/// by the service, as in "/drive/root:/My%20Folder") joined with the name.
		/// </summary>
		public string FullPath
		{
			get
			{
				var path = ParentReference?.Path;
				var root = path?.IndexOf("root:", StringComparison.Ordinal) ?? -1;
				var parent = root < 0 ? string.Empty : Uri.UnescapeDataString(path.Substring(root + "root:".Length));
				return parent.TrimEnd('/') + "/" + Name;
			}
		}

		public class FileFacet
		{
			[JsonProperty("mimeType")]
			public string MimeType { get; set; }
		}

		public class FolderFacet
		{
			[JsonProperty("childCount")]
			public int? ChildCount { get; set; }
		}

		public class IdentitySet
		{
			[JsonProperty("user")]
			public Identity User { get; set; }
		}

		public class Identity
		{
			[JsonProperty("displayName")]
			public string DisplayName { get; set; }
		}

		public class ItemReference
		{
			[JsonProperty("path")]
			public string Path { get; set; }
		}
	}
}
