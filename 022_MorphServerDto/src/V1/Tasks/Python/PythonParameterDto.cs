using NullValueHandling = Newtonsoft.Json.NullValueHandling;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.V1.Tasks.Python;

/// <summary>
/// One script parameter; Name has no default and may be null.
/// </summary>
public class PythonParameterDto
{
	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("displayName")]
	public string DisplayName { get; set; } = string.Empty;

	[JsonProperty("note")]
	public string Note { get; set; } = string.Empty;

	[JsonProperty("value")]
	public string Value { get; set; } = string.Empty;

	/// <summary>
	/// An absent type deserializes to Text, value 0.
	/// </summary>
	[JsonProperty("type")]
	public PythonParameterTypeDto Type { get; set; }

	/// <summary>
	/// Meaningful only for <see cref="PythonParameterTypeDto.Text"/>; other parameter
	/// types ignore it. Null means multiline=false (persisted definitions predating this field).
	/// </summary>
	[JsonProperty("multiline", NullValueHandling = NullValueHandling.Ignore)]
	public bool? Multiline { get; set; }
}
