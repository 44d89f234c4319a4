/*
 * Pairs a space name with role references, which default to an empty array.
 */
namespace Morph.Server.Dto.V1.IdentityManagement
{
    public class SpaceAccessItemDto
    {
        public string SpaceName { get; set; }

        public RoleRefDto[] RoleRefs { get; set; } = new RoleRefDto[] { };
    }
}
