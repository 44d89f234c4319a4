/*
 * Settings for running a task in project mode: the project file, serialized parameter values and
 * whether to prompt for parameters.
 */
using System.Collections.Generic;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using Morph.Server.Dto.V1.Tasks.Parameters;

namespace Morph.Server.Dto.V1.Tasks;

public class MorphProjectModeConfigDto
{
	[JsonProperty("projectFile")]
	public string ProjectFile { get; set; } = string.Empty;

	/// <summary>
	/// No initializer, so this stays null until set, unlike ProjectFile.
	/// </summary>
	[JsonProperty("parameters")]
	public List<SerializedParameterDto> Parameters { get; set; }

	[JsonProperty("promptParameters")]
	public bool PromptParameters { get; set; }
}
