/*
 * Carries a real user's identity under camel-case JSON names; id, user name and display name are
 * non-null by annotation only, since null! sets no runtime value, while full name, email and
 * external identity may be null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UserMe;

public sealed class RealAuthenticatedUserDto
{
    [JsonProperty("userId")]
    public string UserId { get; set; } = null!;

    [JsonProperty("userName")]
    public string UserName { get; set; } = null!;

    [JsonProperty("displayName")]
    public string DisplayName { get; set; } = null!;

    [JsonProperty("fullName")]
    public string? FullName { get; set; }

    [JsonProperty("email")]
    public string? Email { get; set; }

    [JsonProperty("externalIdentity")]
    public string? ExternalIdentity { get; set; }
}
