/*
 * One matched user under camel-case JSON names; UserId is non-null by annotation, while user name,
 * full name and email may be null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UsersDirectory;

public sealed class UsersDirectorySearchResultItemDto
{
    [JsonProperty("userId")]
    public string UserId { get; set; } = null!;

    [JsonProperty("userName")]
    public string? UserName { get; set; }

    [JsonProperty("fullName")]
    public string? FullName { get; set; }

    [JsonProperty("email")]
    public string? Email { get; set; }
}
