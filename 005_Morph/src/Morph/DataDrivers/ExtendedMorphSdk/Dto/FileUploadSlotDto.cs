/*
 * Describes one file upload slot as a data contract: its identity, the files it holds, and its
 * limits on file count, file size and extensions. This type does not enforce any of those limits.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class FileUploadSlotDto {
		public FileUploadSlotDto() {}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "parameterName")]
		public string ParameterName { get; set; }
		/// <summary>
		/// An instance made in code starts with an empty, non-null list.
		/// </summary>
		[DataMember(Name = "files")]
		public List<UploadedFileDto> Files { get; set; } = new List<UploadedFileDto>();
		[DataMember(Name = "minFileCount")]
		public int MinFileCount { get; set; }
		[DataMember(Name = "maxFileCount")]
		public int MaxFileCount { get; set; }
		[DataMember(Name = "maxFileSizeKB")]
		public int MaxFileSizeKB { get; set; }
		[DataMember(Name = "allowedExtensions")]
		public List<string> AllowedExtensions { get; set; }
	}
}
