/*
 * Identifies a folder by a kind enum, written as a camel-case name. It also has an optional name
 * capped at 1000 characters and omitted from the JSON when null.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;

public class FolderDto
{
	[JsonProperty("folderKind")]
	[JsonConverter(typeof(StringEnumConverter), true)]
	public FolderKindDto FolderKind { get; set; }

	[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
	[MaxLength(1000)]
	public string? Name { get; set; }
}
