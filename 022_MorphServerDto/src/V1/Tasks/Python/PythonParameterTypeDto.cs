/*
 * Kinds of Python task parameter, written to JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.Python;

[JsonConverter(typeof(StringEnumConverter))]
public enum PythonParameterTypeDto
{
	Text = 0,
	FilePath = 1,
	FolderPath = 2,
	Date = 3
}
