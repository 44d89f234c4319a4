/*
 * One entry in a space listing: name, public flag, access restriction, and the authentication
 * provider types offered for it.
 */
using System.Collections.Generic;

using Morph.Server.Dto.V1.IdentityManagement;

namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceEnumerationItemDto
    {
        public string SpaceName { get; set; } = "";
        public bool IsPublic { get; set; }
        public SpaceAccessRestrictionDto SpaceAccessRestriction { get; set; }
        public IEnumerable<IdPTypeDto> AuthenticationProviders { get; set; }
    }
}
