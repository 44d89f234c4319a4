/*
 * Python environment choice, written to JSON by name: Default or Venv.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.Python;

[JsonConverter(typeof(StringEnumConverter))]
public enum PythonEnvironmentTypeDto
{
	Default = 0,
	Venv = 1
}
