/*
 * Holds the per-mode task settings, one property per TaskModeDto value; members left null are
 * omitted from the JSON entirely.
 */
using NullValueHandling = Newtonsoft.Json.NullValueHandling;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using Morph.Server.Dto.V1.Tasks.Python;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskModeConfigurationsDto
{
	[JsonProperty("morphProject", NullValueHandling = NullValueHandling.Ignore)]
	public MorphProjectModeConfigDto MorphProject { get; set; }

	[JsonProperty("python", NullValueHandling = NullValueHandling.Ignore)]
	public PythonModeConfigDto Python { get; set; }
}
