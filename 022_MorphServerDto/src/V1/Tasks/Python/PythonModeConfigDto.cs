/*
 * Settings for running a task as a Python script: script file, execution settings, parameters and
 * a prompt-for-parameters flag.
 */
using System.Collections.Generic;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.V1.Tasks.Python;

public class PythonModeConfigDto
{
	[JsonProperty("scriptFile")]
	public string ScriptFile { get; set; } = string.Empty;

	/// <summary>
	/// Each new instance gets its own settings object, while Parameters stays null until set.
	/// </summary>
	[JsonProperty("executionSettings")]
	public PythonExecutionSettingsDto ExecutionSettings { get; set; } = new PythonExecutionSettingsDto();

	[JsonProperty("parameters")]
	public List<PythonParameterDto> Parameters { get; set; }

	[JsonProperty("promptParameters")]
	public bool PromptParameters { get; set; }
}
