/*
 * One matched group: its id and display name, both non-null by annotation, under camel-case JSON
 * names.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.UserGroupsDirectory;

public sealed class UserGroupsDirectorySearchResultItemDto
{
    [JsonProperty("groupId")]
    public string GroupId { get; set; } = null!;

    [JsonProperty("displayName")]
    public string DisplayName { get; set; } = null!;
}
