/*
 * Describes one attachment on an issue as a flat data contract. It holds a string Type plus path,
 * id, URL, display name, result type code and parameter settings. Every one of these members is
 * nullable or a reference type, and none has a default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueAttachmentDto {
		
		public IssueAttachmentDto() {
		}
		
		/// <summary>
		/// These are the known values for Type. Type is still a plain string, so this class does
		/// not reject other values.
		/// </summary>
		public static class IssueAttachmentTypes {
			public const string CatalogItem = "CatalogItem";
			public const string File = "File";
			public const string Folder = "Folder";
			public const string WebLink = "WebLink";
			public const string ServerTask = "ServerTask";
		}
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "path")]
		public string Path { get; set; }
		[DataMember(Name = "id")]
		public Guid? Id { get; set; }
		[DataMember(Name = "url")]
		public string Url { get; set; }
		[DataMember(Name = "displayName")]
		public string DisplayName { get; set; }
		[DataMember(Name = "resultTypeCode")]
		public string ResultTypeCode { get; set; }
		[DataMember(Name = "useNonDefaultParameters")]
		public bool? UseNonDefaultParameters { get; set; }
		[DataMember(Name = "promptForParameters")]
		public bool? PromptForParameters { get; set; }
		/// <summary>
		/// This list stays null unless assigned, unlike the lists on IssueDto.
		/// </summary>
		[DataMember(Name = "parameterValues")]
		public List<IssueAttachmentParameterValueDto> ParameterValues { get; set; }
	}
}
