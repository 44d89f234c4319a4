/*
 * A group returned by a resolve request: its id, display name and identity provider definition,
 * under camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.GroupsResolve;

public sealed class ResolvedUserGroupDto
{
    [JsonProperty("groupId")]
    public string GroupId { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("idPDefinition")]
    public IdPDefinitionDto IdPDefinition { get; set; }
}
