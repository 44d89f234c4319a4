/*
 * Reference to an owner as user id, display name and user state; the state serializes as a name
 * through the enum's converter.
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.V1.Owners;

public sealed class OwnerRefDto
{	
	[JsonProperty("userId")]
	public string UserId { get; set; }
	
	[JsonProperty("displayName")]
	public string DisplayName { get; set; }
	
	[JsonProperty("userState")]
	public OwnerUserStateDto UserState { get; set; }
}
