/*
 * Describes the caller through three nullable shapes (real, legacy or anonymous), each under its
 * own camel-case JSON name.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UserMe;

public sealed class AuthenticatedUserDto
{
    [JsonProperty("realUser")]
    public RealAuthenticatedUserDto? RealUser { get; set; }

    [JsonProperty("legacyUser")]
    public LegacyAuthenticatedUserDto? LegacyUser { get; set; }

    [JsonProperty("anonymous")]
    public AnonymousAuthenticatedUserDto? Anonymous { get; set; }
}
