/*
 * Task run modes, serialized by name: MorphProject or Python.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks;

[JsonConverter(typeof(StringEnumConverter))]
public enum TaskModeDto
{
	MorphProject = 0,
	Python = 1
}
