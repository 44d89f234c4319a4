/*
 * How a Python task runs: environment type and venv path, working directory mode and path,
 * arguments, and whether stdout lines become status messages.
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.V1.Tasks.Python;

public class PythonExecutionSettingsDto
{
	[JsonProperty("environmentType")]
	public PythonEnvironmentTypeDto EnvironmentType { get; set; }

	/// <summary>
	/// The string members start empty, and both enums default to their zero values, Default and
	/// PythonScript.
	/// </summary>
	[JsonProperty("virtualEnvPath")]
	public string VirtualEnvPath { get; set; } = string.Empty;

	[JsonProperty("workingDirectoryMode")]
	public PythonWorkingDirectoryModeDto WorkingDirectoryMode { get; set; }

	[JsonProperty("workingDirectory")]
	public string WorkingDirectory { get; set; } = string.Empty;

	[JsonProperty("arguments")]
	public string Arguments { get; set; } = string.Empty;

	[JsonProperty("convertStdoutIntoStatusMessages")]
	public bool ConvertStdoutIntoStatusMessages { get; set; }
}
