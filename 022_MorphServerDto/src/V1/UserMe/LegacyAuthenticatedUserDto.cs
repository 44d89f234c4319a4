/*
 * A legacy caller identified only by a non-null space name.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UserMe;

public sealed class LegacyAuthenticatedUserDto
{
    [JsonProperty("spaceName")]
    public string SpaceName { get; set; } = null!;
}
