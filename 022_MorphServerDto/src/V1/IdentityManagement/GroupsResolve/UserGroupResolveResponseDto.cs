/*
 * Resolve result with an optional group and an optional external identity. Each one is left out of
 * the JSON entirely when it is null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.GroupsResolve;

public class UserGroupResolveResponseDto
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ResolvedUserGroupDto? ResolvedUserGroup { get; set; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ResolvedExtIdentityDto? ResolvedExtIdentity { get; set; }
}
