/*
 * Wraps a user group as an ACL identity. The constructor always sets the base type tag to Group,
 * and the group is serialized under "userGroup".
 */
using Morph.Server.Dto.V1.IdentityManagement.Groups;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity;

public sealed class AclGroupIdentityContainerDto : AclIdentityContainerDto
{
    [JsonProperty("userGroup")]
    public UserGroupDto UserGroup { get; }

    public AclGroupIdentityContainerDto(UserGroupDto userGroupDto) : base(AclIdentityTypeDto.Group)
    {
        UserGroup = userGroupDto;
    }
}
