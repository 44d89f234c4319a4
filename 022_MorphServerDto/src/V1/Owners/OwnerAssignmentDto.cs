/*
 * Owner assignment carrying only a user id, serialized as "userId".
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.V1.Owners;

public sealed class OwnerAssignmentDto
{	
	[JsonProperty("userId")]
	public string UserId { get; set; }
}
