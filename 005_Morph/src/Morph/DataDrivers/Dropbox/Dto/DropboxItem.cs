/*
 * Maps one Dropbox item from JSON through Newtonsoft attributes. Tag holds the ".tag" kind, which
 * DropboxFileBrowser compares with "folder", and Path is read from path_display.
 */
using System;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Dropbox.Dto
{
	public class DropboxItem
	{
		[JsonProperty(".tag")]
		public string Tag { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		// Number of bytes for files, null for folders.
		[JsonProperty("size")]
		public long? Size { get; set; }

		[JsonProperty("path_display")]
		public string Path { get; set; }

		[JsonProperty("server_modified")]
		public DateTime? LastModified { get; set; }

		[JsonProperty("client_modified")]
		public DateTime? ClientModified { get; set; }
	}
}
