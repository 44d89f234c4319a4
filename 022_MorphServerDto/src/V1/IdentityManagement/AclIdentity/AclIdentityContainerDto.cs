/*
 * Base for ACL identity wrappers. Each subclass passes its kind to the constructor, which sets the
 * serialized "type" tag.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.AclIdentity;

public abstract class AclIdentityContainerDto
{
    [JsonProperty("type")]
    public AclIdentityTypeDto Type { get; private set; }

    protected AclIdentityContainerDto(AclIdentityTypeDto type)
    {
        Type = type;
    }
}
