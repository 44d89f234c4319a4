/*
 * Working directory choice for Python tasks, serialized by name: PythonScript or Other.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.Python;

[JsonConverter(typeof(StringEnumConverter))]
public enum PythonWorkingDirectoryModeDto
{
	PythonScript = 0,
	Other = 1
}
